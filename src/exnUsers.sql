CREATE TABLE alcAMUsers (UserGID varchar(36) NOT NULL PRIMARY KEY, UserId varchar(100) NOT NULL, Name varchar(200), Password varchar(200));
CREATE TABLE alcGroups (Id varchar(36) NOT NULL PRIMARY KEY, Code varchar(100) NOT NULL, Description varchar(200));
CREATE TABLE alcUserGroups (Id varchar(36) NOT NULL PRIMARY KEY, UserId varchar(36) NOT NULL, GroupId varchar(36) NOT NULL);
