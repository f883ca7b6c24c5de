-- Sample rows for the HDA host: two sites, three channels, quarter-hour readings with no data
-- from 10:30 to 11:00.
DELETE FROM Sites; DELETE FROM Channels; DELETE FROM ChannelLines; DELETE FROM ChannelData; DELETE FROM ChannelAttributes;
INSERT INTO Sites (SiteId, SiteName) VALUES (12, 'North Reservoir'), (13, 'South Pump');
INSERT INTO Channels (SiteId, Channel) VALUES (12, 1), (12, 2), (13, 1);
INSERT INTO ChannelLines (SiteId, Channel, Line) VALUES (12, 1, 'Level-Mean'), (12, 1, 'Level-Max'), (12, 2, 'Flow-Mean'), (13, 1, 'Pressure-Mean');
INSERT INTO ChannelData (SiteId, Channel, Line, ReadTime, Reading) VALUES
 (12, 1, 'Level-Mean', '2024-01-05 10:00:00', 2.10), (12, 1, 'Level-Mean', '2024-01-05 10:15:00', 2.30),
 (12, 1, 'Level-Mean', '2024-01-05 11:00:00', 2.20), (12, 1, 'Level-Mean', '2024-01-05 11:15:00', 2.00),
 (12, 1, 'Level-Max', '2024-01-05 10:00:00', 2.90), (12, 2, 'Flow-Mean', '2024-01-05 10:00:00', 14.5),
 (13, 1, 'Pressure-Mean', '2024-01-05 10:00:00', 3.2);
INSERT INTO ChannelAttributes (SiteId, Channel, Attribute, AttributeTime, AttributeId, AttributeValue) VALUES
 (12, 1, 'Mean', '2024-01-05 00:00:00', 2, 'Reservoir level'), (12, 1, 'Mean', '2024-01-05 00:00:00', 3, 'm'),
 (12, 1, 'Mean', '2024-01-05 00:00:00', 4, 'False'), (12, 1, 'Mean', '2024-01-05 00:00:00', 11, '5'),
 (12, 1, 'Mean', '2024-01-05 00:00:00', 12, '0');
