-- Sample rows for the DA and AE host: the sites and channels whose .lgr and .dat files are in
-- this folder, readings and alarm texts for Cloud mode; the request tables start empty.
DELETE FROM Sites; DELETE FROM Channels; DELETE FROM ChannelData; DELETE FROM Alarms; DELETE FROM Requests; DELETE FROM RequestItems;
INSERT INTO Sites (SiteId, SiteName) VALUES (12, 'North Reservoir'), (14, 'East Meter'), (15, 'West Tank');
INSERT INTO Channels (SiteId, Channel) VALUES (12, 1), (14, 1), (15, 1);
INSERT INTO ChannelData (SiteId, Channel, Line, ReadTime, Reading) VALUES
 (12, 1, 'Mean', '2024-01-05 10:00:00', 1.50), (12, 1, 'Mean', '2024-01-05 10:15:00', 1.75),
 (14, 1, 'Mean', '2024-01-05 10:00:00', 12.0), (15, 1, 'Mean', '2024-01-05 10:00:00', 6.2);
INSERT INTO Alarms (SiteId, Channel, AlarmTime, Description) VALUES
 (12, 1, '2024-01-05 10:05:00', 'Channel 1 high alarm'), (15, 1, '2024-01-05 10:10:00', 'Channel 1 low alarm');
