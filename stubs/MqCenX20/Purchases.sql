-- Stand-in installation: Purchases.db, the Purchases project (ID 17): purchase line items.
CREATE TABLE tblFields (nID INTEGER PRIMARY KEY, tName TEXT);
INSERT INTO tblFields VALUES (200, 'nID'), (201, 'Quantity'), (202, 'Total');
CREATE TABLE tblDts (nID INTEGER PRIMARY KEY, tName TEXT, Quantity INTEGER, Total NUMERIC);
