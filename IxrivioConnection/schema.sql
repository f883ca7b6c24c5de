-- The Ixrivio database as the plug-ins use it. Plain SQL that SQL Server and MariaDB both accept
-- (FLOAT(53) is a double in both).
CREATE TABLE Sites (
    SiteId INT NOT NULL PRIMARY KEY,
    SiteName VARCHAR(50) NOT NULL
);

CREATE TABLE Channels (
    SiteId INT NOT NULL,
    Channel INT NOT NULL,
    PRIMARY KEY (SiteId, Channel)
);

-- Lines of a channel, such as Mean, Min and Max.
CREATE TABLE ChannelLines (
    SiteId INT NOT NULL,
    Channel INT NOT NULL,
    Line VARCHAR(50) NOT NULL,
    PRIMARY KEY (SiteId, Channel, Line)
);

CREATE TABLE ChannelData (
    SiteId INT NOT NULL,
    Channel INT NOT NULL,
    Line VARCHAR(50) NOT NULL,
    ReadTime DATETIME NOT NULL,
    Reading FLOAT(53) NOT NULL,
    PRIMARY KEY (SiteId, Channel, Line, ReadTime)
);

-- HDA item attributes by id (2 description, 3 engineering units, 4 stepped, 9 source name,
-- 11 normal maximum, 12 normal minimum); Attribute is the text after the last '-' of a line.
CREATE TABLE ChannelAttributes (
    SiteId INT NOT NULL,
    Channel INT NOT NULL,
    Attribute VARCHAR(50) NOT NULL,
    AttributeTime DATETIME NOT NULL,
    AttributeId INT NOT NULL,
    AttributeValue VARCHAR(255) NOT NULL,
    PRIMARY KEY (SiteId, Channel, Attribute, AttributeTime, AttributeId)
);

CREATE TABLE Alarms (
    SiteId INT NOT NULL,
    Channel INT NOT NULL,
    AlarmTime DATETIME NOT NULL,
    Description VARCHAR(255) NOT NULL
);

-- Device requests queued by threshold and alarm-enable writes; Status 1 once written.
CREATE TABLE Requests (
    RequestId INT NOT NULL PRIMARY KEY,
    SiteId INT NOT NULL,
    Channel INT NOT NULL,
    RequestDate DATETIME NOT NULL,
    DeviceType VARCHAR(50) NOT NULL,
    Status INT NOT NULL
);

CREATE TABLE RequestItems (
    RequestId INT NOT NULL,
    Channel VARCHAR(10) NOT NULL,
    ItemType VARCHAR(50) NOT NULL,
    ItemValue INT NOT NULL
);

-- The output table that OPCDAOutput_Table names (WriteToDatabase).
CREATE TABLE OutputData (
    SiteId INT NOT NULL,
    Channel INT NOT NULL,
    SiteName VARCHAR(50) NOT NULL,
    ReadTime DATETIME NOT NULL,
    Reading FLOAT(53) NOT NULL
);
