-- Stand-in installation: Actions.db, the Actions project (ID 16), its execution queue and mail queue.
CREATE TABLE tblFields (nID INTEGER PRIMARY KEY, tName TEXT);
INSERT INTO tblFields VALUES (1, 'tName'), (2, 'Event_Type'), (3, 'Action_Type'), (4, 'Employee_ID'), (5, 'nUsageType'), (6, 'Approval_Question'),
    (7, 'Asset_Request_ID'), (8, 'Requested_Asset_Type'), (9, 'Requested_Asset_Owner'), (10, 'Submitter'), (11, 'Owner'), (12, 'Priority'),
    (13, 'Request_Status'), (14, 'Minimum_Voters'), (15, 'Number_Fulfilled'), (16, 'Number_Requested'), (17, 'Allocated_Asset_ID'),
    (21, 'nStateID'), (627, 'Comments'), (835, 'Action_Started'), (836, 'Voters_ID1'), (837, 'Voters_ID2'), (838, 'Voters_ID3'), (862, 'Summary');
CREATE TABLE tblFieldMacroTransf (nID INTEGER PRIMARY KEY, tFieldType TEXT, mTextToReplace TEXT, mTransformation TEXT, nTranfType INTEGER);
CREATE TABLE tblMacros (tName TEXT PRIMARY KEY, mExpression TEXT);
CREATE TABLE tblDts (nID INTEGER PRIMARY KEY, tName TEXT, tBriefDescription TEXT, nStateID INTEGER, nSubstateID INTEGER, nUsageType INTEGER,
    Action_State INTEGER, Event_Type INTEGER, Action_Type INTEGER, nPrevActID INTEGER, Start_No_Earlier_Than TEXT, Employee_ID INTEGER,
    Ticket_ID INTEGER, Ticket_State TEXT, Ticket_Owner TEXT, Ticket_Status TEXT, Ticket_Default_Values TEXT, Command TEXT,
    E_mail_To TEXT, E_mail_Cc TEXT, E_mail_From TEXT, E_mail_Subject TEXT, E_mail_Body TEXT, E_mail_Body_Is_HTML INTEGER,
    Action_Task INTEGER, AD_Group_Name TEXT, AD_Username TEXT, AD_Password TEXT, AD_OU TEXT, AD_Domain TEXT, AD_First_Name TEXT,
    AD_Last_Name TEXT, AD_Home_Directory TEXT, Action_Started INTEGER, Comments TEXT, Summary TEXT, Voters_ID1 TEXT, Voters_ID2 TEXT,
    Voters_ID3 TEXT, Approval_Question TEXT, Asset_Request_ID INTEGER, Requested_Asset_Type INTEGER, Requested_Asset_Owner INTEGER,
    Submitter INTEGER, Owner INTEGER, Priority INTEGER, Request_Status INTEGER, Minimum_Voters INTEGER, Number_Fulfilled INTEGER,
    Number_Requested INTEGER, Allocated_Asset_ID INTEGER);
INSERT INTO tblDts (nID, tName, Approval_Question, Summary, Action_State) VALUES (366, 'Asset Request', 'Do you approve this asset request?', 'Request for {0}', 2);
CREATE TABLE tblActionExec (nID INTEGER PRIMARY KEY, nCompositeID INTEGER, nActionID INTEGER, nOrder INTEGER, nStatus INTEGER, dTimestampStart TEXT, dTimestampEnd TEXT);
CREATE TABLE tblMailQueue (nID INTEGER PRIMARY KEY, tFrom TEXT, tRecipients TEXT, mCC TEXT, tSubject TEXT, mBodyText TEXT, mAttachments TEXT,
    bHTMLBody INTEGER, tReplyTo TEXT, nMessageID INTEGER, bRequireReceipt INTEGER);
