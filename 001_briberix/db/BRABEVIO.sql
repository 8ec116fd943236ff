-- BRABEVIO reporting database: the tables the site reads, sample rows, the usage/cost rows and
-- the stored procedures of the sample report definitions. GO-separated T-SQL.
CREATE TABLE BRABEVIOUser (UserID varchar(50) NOT NULL, SessionID varchar(50) NULL)
GO
CREATE TABLE BRABEVIOUserGroup (GroupID varchar(50) NOT NULL, AccountStructureName varchar(50) NOT NULL)
GO
CREATE TABLE BRABEVIOUserToUserGroup (UserID varchar(50) NOT NULL, GroupID varchar(50) NOT NULL)
GO
CREATE TABLE BRABEVIOConfigAccountLevel (AccountStructureName varchar(50) NOT NULL, AccountDescription varchar(50) NOT NULL, AccountLength int NOT NULL, StartPosition int NOT NULL)
GO
CREATE TABLE BRABEVIOClient (AccountCode varchar(20) NOT NULL, AccountName varchar(60) NOT NULL)
GO
CREATE TABLE BRABEVIOUserGroupAccountCode (GroupID varchar(50) NOT NULL, AccountCode varchar(20) NOT NULL)
GO
CREATE TABLE BRABEVIORate (RateCode varchar(20) NOT NULL, Description varchar(60) NOT NULL, RateTable varchar(20) NOT NULL, RateGroup varchar(20) NOT NULL)
GO
CREATE TABLE BRABEVIORateGroup (RateGroup varchar(20) NOT NULL, GroupTitleLong varchar(60) NOT NULL)
GO
CREATE TABLE BRABEVIOUsage (AccountCode varchar(20) NOT NULL, RateCode varchar(20) NOT NULL, UsageDate datetime NOT NULL, Units float NOT NULL, Cost money NOT NULL)
GO
INSERT INTO BRABEVIOUser (UserID, SessionID) VALUES ('admin', 'S-ADMIN-1');
INSERT INTO BRABEVIOUser (UserID, SessionID) VALUES ('jsmith', 'S-JSMITH-1');
INSERT INTO BRABEVIOUserGroup (GroupID, AccountStructureName) VALUES ('ALLACCTS', 'Standard');
INSERT INTO BRABEVIOUserGroup (GroupID, AccountStructureName) VALUES ('EASTONLY', 'Standard');
INSERT INTO BRABEVIOUserToUserGroup (UserID, GroupID) VALUES ('admin', 'ALLACCTS');
INSERT INTO BRABEVIOUserToUserGroup (UserID, GroupID) VALUES ('jsmith', 'EASTONLY');
INSERT INTO BRABEVIOConfigAccountLevel (AccountStructureName, AccountDescription, AccountLength, StartPosition) VALUES ('Standard', 'Division', 4, 1);
INSERT INTO BRABEVIOConfigAccountLevel (AccountStructureName, AccountDescription, AccountLength, StartPosition) VALUES ('Standard', 'Department', 6, 1);
INSERT INTO BRABEVIOClient (AccountCode, AccountName) VALUES ('EAST', 'East Division');
INSERT INTO BRABEVIOClient (AccountCode, AccountName) VALUES ('EAST01', 'East Sales');
INSERT INTO BRABEVIOClient (AccountCode, AccountName) VALUES ('EAST02', 'East Support');
INSERT INTO BRABEVIOClient (AccountCode, AccountName) VALUES ('WEST', 'West Division');
INSERT INTO BRABEVIOClient (AccountCode, AccountName) VALUES ('WEST01', 'West Sales');
INSERT INTO BRABEVIOClient (AccountCode, AccountName) VALUES ('WEST02', 'West Engineering');
INSERT INTO BRABEVIOUserGroupAccountCode (GroupID, AccountCode) VALUES ('ALLACCTS', 'EAST');
INSERT INTO BRABEVIOUserGroupAccountCode (GroupID, AccountCode) VALUES ('ALLACCTS', 'WEST');
INSERT INTO BRABEVIOUserGroupAccountCode (GroupID, AccountCode) VALUES ('EASTONLY', 'EAST');
INSERT INTO BRABEVIORate (RateCode, Description, RateTable, RateGroup) VALUES ('DISKSIZE', 'Disk space, MB', 'STANDARD', 'STORAGE');
INSERT INTO BRABEVIORate (RateCode, Description, RateTable, RateGroup) VALUES ('WPRTPRPC', 'Pages printed', 'STANDARD', 'PRINT');
INSERT INTO BRABEVIORate (RateCode, Description, RateTable, RateGroup) VALUES ('EVTUPSBT', 'UPS outage, seconds', 'STANDARD', 'POWER');
INSERT INTO BRABEVIORate (RateCode, Description, RateTable, RateGroup) VALUES ('SPECIAL', 'Special handling', 'CUSTOM', 'PRINT');
INSERT INTO BRABEVIORateGroup (RateGroup, GroupTitleLong) VALUES ('STORAGE', 'Storage');
INSERT INTO BRABEVIORateGroup (RateGroup, GroupTitleLong) VALUES ('PRINT', 'Printing');
INSERT INTO BRABEVIORateGroup (RateGroup, GroupTitleLong) VALUES ('POWER', 'Power');
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'DISKSIZE', '2024-01-15 00:00:00', 1200, 24.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'WPRTPRPC', '2024-01-15 00:00:00', 340, 17.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'EVTUPSBT', '2024-01-15 00:00:00', 60, 0.60);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST02', 'DISKSIZE', '2024-01-15 00:00:00', 800, 16.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST02', 'WPRTPRPC', '2024-01-15 00:00:00', 120, 6.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'DISKSIZE', '2024-01-15 00:00:00', 450, 9.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'WPRTPRPC', '2024-01-15 00:00:00', 610, 30.50);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'EVTUPSBT', '2024-01-15 00:00:00', 300, 3.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'DISKSIZE', '2024-01-15 00:00:00', 2300, 46.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'WPRTPRPC', '2024-01-15 00:00:00', 75, 3.75);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'EVTUPSBT', '2024-01-15 00:00:00', 30, 0.30);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'DISKSIZE', '2024-02-15 00:00:00', 2400, 48.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'WPRTPRPC', '2024-02-15 00:00:00', 680, 34.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'EVTUPSBT', '2024-02-15 00:00:00', 120, 1.20);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST02', 'DISKSIZE', '2024-02-15 00:00:00', 1600, 32.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST02', 'WPRTPRPC', '2024-02-15 00:00:00', 240, 12.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'DISKSIZE', '2024-02-15 00:00:00', 900, 18.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'WPRTPRPC', '2024-02-15 00:00:00', 1220, 61.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'EVTUPSBT', '2024-02-15 00:00:00', 600, 6.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'DISKSIZE', '2024-02-15 00:00:00', 4600, 92.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'WPRTPRPC', '2024-02-15 00:00:00', 150, 7.50);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'EVTUPSBT', '2024-02-15 00:00:00', 60, 0.60);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'DISKSIZE', '2024-03-15 00:00:00', 3600, 72.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'WPRTPRPC', '2024-03-15 00:00:00', 1020, 51.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST01', 'EVTUPSBT', '2024-03-15 00:00:00', 180, 1.80);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST02', 'DISKSIZE', '2024-03-15 00:00:00', 2400, 48.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('EAST02', 'WPRTPRPC', '2024-03-15 00:00:00', 360, 18.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'DISKSIZE', '2024-03-15 00:00:00', 1350, 27.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'WPRTPRPC', '2024-03-15 00:00:00', 1830, 91.50);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST01', 'EVTUPSBT', '2024-03-15 00:00:00', 900, 9.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'DISKSIZE', '2024-03-15 00:00:00', 6900, 138.00);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'WPRTPRPC', '2024-03-15 00:00:00', 225, 11.25);
INSERT INTO BRABEVIOUsage (AccountCode, RateCode, UsageDate, Units, Cost) VALUES ('WEST02', 'EVTUPSBT', '2024-03-15 00:00:00', 90, 0.90);
GO
CREATE VIEW BRABEVIOVw_Usage AS
SELECT u.AccountCode, c.AccountName, u.RateCode, r.Description, u.UsageDate, u.Units, u.Cost
FROM BRABEVIOUsage u INNER JOIN BRABEVIOClient c ON c.AccountCode = u.AccountCode INNER JOIN BRABEVIORate r ON r.RateCode = u.RateCode
GO
-- Cost by account code at an account level (the first @AccountLength characters from @AccountStart),
-- in a date range and account code range, for one rate code or all, limited to the user's accounts.
CREATE PROCEDURE BRABEVIOSp_CostByAccount @DateStart datetime, @DateEnd datetime, @AccountStart int, @AccountLength int, @AccountCodeStart varchar(20), @AccountCodeEnd varchar(20), @RateCode varchar(20), @UserID varchar(50)
AS
SELECT substring(u.AccountCode, @AccountStart, @AccountLength) AS AccountCode, c.AccountName, u.RateCode, r.Description, u.UsageDate, u.Units, u.Cost
FROM BRABEVIOUsage u INNER JOIN BRABEVIOClient c ON c.AccountCode = u.AccountCode INNER JOIN BRABEVIORate r ON r.RateCode = u.RateCode
WHERE u.UsageDate BETWEEN @DateStart AND @DateEnd
AND u.AccountCode BETWEEN COALESCE(@AccountCodeStart, '') AND COALESCE(@AccountCodeEnd, 'zzzz')
AND (@RateCode IS NULL OR @RateCode = '' OR u.RateCode = @RateCode)
AND EXISTS (SELECT 1 FROM BRABEVIOUserToUserGroup ug INNER JOIN BRABEVIOUserGroupAccountCode ga ON ga.GroupID = ug.GroupID
	WHERE ug.UserID = @UserID AND substring(u.AccountCode, 1, len(ga.AccountCode)) = ga.AccountCode)
ORDER BY u.AccountCode, u.UsageDate
GO
-- Cost by rate group for a year (@DateStart .. @DateEnd), limited to the group's accounts.
CREATE PROCEDURE BRABEVIOSp_CostByRateGroup @DateStart datetime, @DateEnd datetime, @RateGroup varchar(20), @GroupID varchar(50)
AS
SELECT g.GroupTitleLong AS RateGroup, u.RateCode, u.AccountCode, u.UsageDate, u.Units, u.Cost
FROM BRABEVIOUsage u INNER JOIN BRABEVIORate r ON r.RateCode = u.RateCode INNER JOIN BRABEVIORateGroup g ON g.RateGroup = r.RateGroup
WHERE u.UsageDate BETWEEN @DateStart AND @DateEnd
AND (@RateGroup IS NULL OR @RateGroup = '' OR r.RateGroup = @RateGroup)
AND EXISTS (SELECT 1 FROM BRABEVIOUserGroupAccountCode ga WHERE ga.GroupID = @GroupID AND substring(u.AccountCode, 1, len(ga.AccountCode)) = ga.AccountCode)
ORDER BY u.AccountCode, u.UsageDate
GO
