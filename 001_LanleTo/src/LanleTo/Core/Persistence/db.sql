CREATE TABLE Service (id int IDENTITY(1,1) PRIMARY KEY, name nvarchar(100) NOT NULL, url nvarchar(255) NOT NULL, needs int NOT NULL, maxRecipiens int NOT NULL, maxChars int NOT NULL, type int NOT NULL, maxMessages int NOT NULL, mmType int NOT NULL, charsToReplace nvarchar(1000), charsToCount nvarchar(1000), welcome ntext);
CREATE TABLE ServiceStat (idService int NOT NULL PRIMARY KEY, date datetime NOT NULL, mexSent int NOT NULL);
CREATE TABLE ServiceConfig (idService int NOT NULL PRIMARY KEY, username nvarchar(100), password nvarchar(100), nickname nvarchar(100));
CREATE TABLE MessagesSent (idMessage int IDENTITY(1,1) PRIMARY KEY, idService int NOT NULL, sentDate datetime NOT NULL, message ntext);
CREATE TABLE RecipientsForMessagesSent (idRecipient int IDENTITY(1,1) PRIMARY KEY, idMessageSent int NOT NULL, label nvarchar(255), value nvarchar(255) NOT NULL);
CREATE TABLE LastMessageSent (idService int NOT NULL PRIMARY KEY, idMessage int NULL, saved bit NOT NULL);
CREATE TABLE Config (ckey nvarchar(50) NOT NULL PRIMARY KEY, cvalue nvarchar(255));
INSERT INTO Config (ckey, cvalue) VALUES ('_build_of_', '2.0')
