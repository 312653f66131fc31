-- Stand-in installation: Census.db, the installation's projects, settings and Users project (ID 8).
CREATE TABLE tblProjects (nID INTEGER PRIMARY KEY, tName TEXT);
INSERT INTO tblProjects VALUES (8, 'Users'), (15, 'Assets'), (16, 'Actions'), (17, 'Purchases'), (18, 'HelpDesk'), (19, 'ChangeMgmt');
CREATE TABLE tblSettings (tName TEXT PRIMARY KEY, tValue TEXT);
CREATE TABLE tblFields (nID INTEGER PRIMARY KEY, tName TEXT);
INSERT INTO tblFields VALUES (300, 'Employment_Status'), (301, 'bLoginDisabled');
CREATE TABLE tblUser (nID INTEGER PRIMARY KEY, tName TEXT, bLoginDisabled INTEGER, Employment_Status INTEGER, Job_Position INTEGER, Job_Title INTEGER, Department INTEGER, Unit INTEGER, End_Date TEXT, End_Time TEXT);
CREATE VIEW tblUser_Employment AS SELECT * FROM tblUser;
CREATE TABLE tblGroupMembers (nGroupID INTEGER, nUserID INTEGER);
