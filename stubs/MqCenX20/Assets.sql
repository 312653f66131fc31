-- Stand-in installation: Assets.db, the Assets project (ID 15): assets and asset types, their actions, employees and purchases.
CREATE TABLE tblFields (nID INTEGER PRIMARY KEY, tName TEXT);
INSERT INTO tblFields VALUES (101, 'tName'), (102, 'Status'), (103, 'Asset_Type'), (104, 'Expiry_Date'), (105, 'Allocated_To_Person'), (106, 'Submitter'),
    (107, 'Password'), (108, 'Number_Requested'), (109, 'Quantity'), (110, 'Related_Bulk_Asset'), (111, 'Current_Quantity'), (112, 'Total_Allocated'),
    (113, 'Total_Purchased'), (114, 'Total_Costs_Over_Time'), (115, 'Average_Total_Cost_Per_Unit'), (116, 'Amount_to_Order'), (117, 'Maximum_Quantity'),
    (120, 'Asset_Request_Owner'), (121, 'Asset_Request_Level_1_Approvers'), (122, 'No_Approval_Needed_Level_1'), (123, 'Asset_Request_Level_2_Approvers'),
    (124, 'No_Approval_Needed_Level_2'), (125, 'Asset_Request_Level_3_Approvers'), (126, 'No_Approval_Needed_Level_3'), (127, 'Asset_Request_Priority'),
    (128, 'Approval_Needed_For'), (129, 'Minimum_Approvers_Required'), (130, 'Allocation_Rule');
CREATE TABLE tblFieldMacroTransf (nID INTEGER PRIMARY KEY, tFieldType TEXT, mTextToReplace TEXT, mTransformation TEXT, nTranfType INTEGER);
CREATE TABLE tblMacros (tName TEXT PRIMARY KEY, mExpression TEXT);
CREATE TABLE tblDts (nID INTEGER PRIMARY KEY, tName TEXT, Status INTEGER, Asset_Sub_status INTEGER, nUsageType INTEGER, tShowInSummary TEXT,
    Asset_Type INTEGER, Expiry_Date TEXT, Allocated_To_Person INTEGER, Submitter INTEGER, Password TEXT, Number_Requested INTEGER, Quantity INTEGER,
    Related_Bulk_Asset INTEGER, Current_Quantity INTEGER, Total_Allocated INTEGER, Total_Purchased INTEGER, Total_Costs_Over_Time NUMERIC,
    Average_Total_Cost_Per_Unit NUMERIC, Amount_to_Order INTEGER, Maximum_Quantity INTEGER, Asset_Request_Owner INTEGER,
    Asset_Request_Level_1_Approvers TEXT, No_Approval_Needed_Level_1 TEXT, Asset_Request_Level_2_Approvers TEXT, No_Approval_Needed_Level_2 TEXT,
    Asset_Request_Level_3_Approvers TEXT, No_Approval_Needed_Level_3 TEXT, Asset_Request_Priority INTEGER, Approval_Needed_For INTEGER,
    Minimum_Approvers_Required INTEGER, Allocation_Rule INTEGER);
CREATE TABLE tblActRes (nResID INTEGER, nActID INTEGER, nResStatus INTEGER);
CREATE TABLE tblEmpRes (nEmpID INTEGER, nResID INTEGER, nRoleID INTEGER);
CREATE TABLE tblAssetPurch (nID INTEGER, nRelID INTEGER);
