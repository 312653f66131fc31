-- Stand-in installation: a ticket project (HelpDesk, ChangeMgmt); its state is kept as its label.
CREATE TABLE tblFields (nID INTEGER PRIMARY KEY, tName TEXT);
INSERT INTO tblFields VALUES (1, 'tName'), (2, 'nUserID'), (3, 'mDescription'), (21, 'nStateID');
CREATE TABLE tblFieldMacroTransf (nID INTEGER PRIMARY KEY, tFieldType TEXT, mTextToReplace TEXT, mTransformation TEXT, nTranfType INTEGER);
CREATE TABLE tblMacros (tName TEXT PRIMARY KEY, mExpression TEXT);
CREATE TABLE tblDts (nID INTEGER PRIMARY KEY, tName TEXT, mDescription TEXT, nStateID TEXT DEFAULT 'Open', nUserID TEXT, dLastUpdateDate TEXT, dUpdateTime TEXT);
