CREATE TABLE MessagesSent (idMessage int IDENTITY(1,1) PRIMARY KEY, idService int NOT NULL, sentDate datetime NOT NULL, message ntext);
CREATE TABLE RecipientsForMessagesSent (idRecipient int IDENTITY(1,1) PRIMARY KEY, idMessageSent int NOT NULL, label nvarchar(255), value nvarchar(255) NOT NULL);
CREATE TABLE LastMessageSent (idService int NOT NULL PRIMARY KEY, idMessage int NULL, saved bit NOT NULL);
INSERT INTO LastMessageSent (idService, saved) SELECT id, 0 FROM Service;
INSERT INTO Config (ckey, cvalue) VALUES ('_build_of_', '2.0')
