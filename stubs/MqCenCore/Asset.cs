// Stand-in for Census's MqCenCore library: assets and asset types (records of the Assets project), their allocation, and user accounts.
using System;
using System.Collections.Generic;
using System.Linq;
using MqCenX20;
using MqUtilsNET;
using VNDBUtils;

namespace MqCenCore
{
    public enum TerminationStatus
    {
        Active = 1,
        Terminated = MqHRITActionExec.Constants.EMP_STATUS_TERMINATED
    }

    public enum SubState
    {
        Active = 1
    }

    public enum ProvActionEvType
    {
        Provision = MqHRITActionExec.actionEventType.provisioning,
        Deprovision = MqHRITActionExec.actionEventType.deprovisioning
    }

    public enum usageType_Const
    {
        ACTION_OBJ_TYPE_ACTION = 1
    }

    public class Asset
    {
        public const string FLD_ID = "nID";
        internal const int STATUS_WAITING_FOR_DEPROVISIONING = 9;

        public enum AssetStatus
        {
            inStock = 1,
            allocated = 2,
            inactive = 5
        }

        public static class DtsFields
        {
            public static readonly DeclaredDtsField Name = new DeclaredDtsField(101, "tName");
            public static readonly DeclaredDtsField Status = new DeclaredDtsField(102, "Status");
            public static readonly DeclaredDtsField Asset_Type = new DeclaredDtsField(103, "Asset_Type");
            public static readonly DeclaredDtsField ExpiryDate = new DeclaredDtsField(104, "Expiry_Date");
            public static readonly DeclaredDtsField Allocated_To_Person = new DeclaredDtsField(105, "Allocated_To_Person");
            public static readonly DeclaredDtsField Submitter = new DeclaredDtsField(106, "Submitter");
            public static readonly DeclaredDtsField Password = new DeclaredDtsField(107, "Password");
            public static readonly DeclaredDtsField Number_Requested = new DeclaredDtsField(108, "Number_Requested");
            public static readonly DeclaredDtsField Quantity = new DeclaredDtsField(109, "Quantity");
            public static readonly DeclaredDtsField Related_Bulk_Asset = new DeclaredDtsField(110, "Related_Bulk_Asset");
            public static readonly DeclaredDtsField Current_Quantity = new DeclaredDtsField(111, "Current_Quantity");
            public static readonly DeclaredDtsField Total_Allocated = new DeclaredDtsField(112, "Total_Allocated");
            public static readonly DeclaredDtsField Total_Purchased = new DeclaredDtsField(113, "Total_Purchased");
            public static readonly DeclaredDtsField Total_Costs_Over_Time = new DeclaredDtsField(114, "Total_Costs_Over_Time");
            public static readonly DeclaredDtsField Average_Total_Cost_Per_Unit = new DeclaredDtsField(115, "Average_Total_Cost_Per_Unit");
            public static readonly DeclaredDtsField Amount_to_Order = new DeclaredDtsField(116, "Amount_to_Order");
            public static readonly DeclaredDtsField Maximum_Quantity = new DeclaredDtsField(117, "Maximum_Quantity");
            public static readonly DeclaredDtsField Asset_Request_Owner = new DeclaredDtsField(120, "Asset_Request_Owner");
            public static readonly DeclaredDtsField Asset_Request_Level_1_Approvers = new DeclaredDtsField(121, "Asset_Request_Level_1_Approvers");
            public static readonly DeclaredDtsField No_Approval_Needed_Level_1 = new DeclaredDtsField(122, "No_Approval_Needed_Level_1");
            public static readonly DeclaredDtsField Asset_Request_Level_2_Approvers = new DeclaredDtsField(123, "Asset_Request_Level_2_Approvers");
            public static readonly DeclaredDtsField No_Approval_Needed_Level_2 = new DeclaredDtsField(124, "No_Approval_Needed_Level_2");
            public static readonly DeclaredDtsField Asset_Request_Level_3_Approvers = new DeclaredDtsField(125, "Asset_Request_Level_3_Approvers");
            public static readonly DeclaredDtsField No_Approval_Needed_Level_3 = new DeclaredDtsField(126, "No_Approval_Needed_Level_3");
            public static readonly DeclaredDtsField Asset_Request_Priority = new DeclaredDtsField(127, "Asset_Request_Priority");
            public static readonly DeclaredDtsField Approval_Needed_For = new DeclaredDtsField(128, "Approval_Needed_For");
            public static readonly DeclaredDtsField Minimum_Approvers_Required = new DeclaredDtsField(129, "Minimum_Approvers_Required");
            public static readonly DeclaredDtsField Allocation_Rule = new DeclaredDtsField(130, "Allocation_Rule");
        }

        private readonly VNProject _project;

        public Asset(VNProject assetProject, int assetID)
        {
            _project = assetProject;
            ID = assetID;
        }

        public int ID { get; private set; }

        /// <summary>The password to store (encrypted) on the asset.</summary>
        public string Password { get; set; }

        private void Update(DeclaredDtsField field, object value)
        {
            FieldValueCollection values = new FieldValueCollection(_project);
            values.Add(field, value);
            _project.Records.Update(ID, values);
        }

        public void SavePassword()
        {
            Update(DtsFields.Password, Password);
        }

        public void ClearPassword()
        {
            Password = "";
            SavePassword();
        }

        public void SetProvisioningStatus(int status)
        {
            Update(DtsFields.Status, status);
        }

        /// <summary>The asset's actions (tblActRes) for the resource status; 0 gives all.</summary>
        public int[] GetDefinedActionIDs(int resourceStatus)
        {
            return _project.DataStore(VNDataStore.DataStoreType.MainDB).Execute_GetIDs("SELECT [nActID] FROM [tblActRes] WHERE [nResID]=" + ID + (resourceStatus == 0 ? "" : " AND [nResStatus]=" + resourceStatus));
        }
    }

    public static class AssetType
    {
        public enum ApprovalNeededFor
        {
            assetRequests = 1,
            requestsForRoles = 2,
            all = 3
        }

        public enum RequestAllocationRuleType
        {
            none = 0,
            onRequest = 1,
            whenApproved = 2,
            whenApprouvedManually = 3
        }
    }

    public class AssetAllocator
    {
        private readonly VNProject _assetProject;

        public AssetAllocator()
        {
        }

        public AssetAllocator(VNProject assetProject)
        {
            _assetProject = assetProject;
        }

        /// <summary>Allocates the asset to the person: Allocated_To_Person, the allocated status and a tblEmpRes row.</summary>
        public bool AllocateToPerson(int personID, int assetID, CMqProject assetProject, IMqCenApp cenApp)
        {
            return Allocate(new MqCensusSessionCore(cenApp).Projects.Get((VNProject.ProjTemplate)assetProject.ProjectID), personID, assetID);
        }

        private static bool Allocate(VNProject assets, int personID, int assetID)
        {
            FieldValueCollection values = new FieldValueCollection(assets);
            values.Add(Asset.DtsFields.Allocated_To_Person, personID);
            values.Add(Asset.DtsFields.Status, (int)Asset.AssetStatus.allocated);
            assets.Records.Update(assetID, values);
            assets.DataStore(VNDataStore.DataStoreType.MainDB).ExecuteScalar("INSERT INTO [tblEmpRes] ([nEmpID], [nResID], [nRoleID]) VALUES (" + personID + ", " + assetID + ", 0)");
            return true;
        }

        /// <summary>Allocates an in-stock asset of the request's type to the requested-for person; returns its ID, or 0 where none is in stock.</summary>
        public int ProcessRequestedAsset(Asset requestAsset)
        {
            DtsRecord request = _assetProject.Records.GetRecord(requestAsset.ID);
            int assetID = MqCenUtils.IfNullL(_assetProject.DataStore(VNDataStore.DataStoreType.Dts).ExecuteScalar("SELECT [nID] FROM [tblDts] WHERE [" + Asset.DtsFields.Asset_Type.Name + "]=" + request.GetFieldValueL(Asset.DtsFields.Asset_Type) + " AND [" + Asset.DtsFields.Status.Name + "]=" + (int)Asset.AssetStatus.inStock + " AND [nID]<>" + requestAsset.ID + " ORDER BY [nID] LIMIT 1"));
            if (assetID > 0)
            {
                Allocate(_assetProject, request.GetFieldValueL(Asset.DtsFields.Allocated_To_Person), assetID);
            }
            return assetID;
        }
    }

    public class AssetCreator
    {
        public AssetCreator(VNProject assetProject)
        {
        }
    }

    public class UserAccount
    {
        public static class DtsFields
        {
            public static readonly DeclaredDtsField EmploymentStatus = new DeclaredDtsField(300, "Employment_Status");
            public static readonly DeclaredDtsField LoginDisabled = new DeclaredDtsField(301, "bLoginDisabled");
        }

        private readonly MqCensusSessionCore _session;
        private readonly int _userID;

        public UserAccount(MqCensusSessionCore session, int userID)
        {
            _session = session;
            _userID = userID;
        }

        /// <summary>Disables the user's login.</summary>
        public void Terminate()
        {
            VNProject users = _session.Projects.GetUsersProject();
            FieldValueCollection values = new FieldValueCollection(users);
            values.Add(DtsFields.LoginDisabled, 1);
            users.Records.Update(_userID, values);
        }
    }

    public static class PurchaseLineItem
    {
        public static class DtsFields
        {
            public static readonly DeclaredDtsField ID = new DeclaredDtsField(200, "nID");
            public static readonly DeclaredDtsField Quantity = new DeclaredDtsField(201, "Quantity");
            public static readonly DeclaredDtsField Total = new DeclaredDtsField(202, "Total");
        }
    }

    /// <summary>A ';'-separated multi-choice value whose items may be &lt;MqField:Name&gt; macros.</summary>
    public class MultiChoiceValues
    {
        private List<string> _items;

        public MultiChoiceValues(string value)
        {
            _items = value.Split(';').ToList();
        }

        /// <summary>Replaces each &lt;MqField:Name&gt; item with the record's value of that field.</summary>
        public void ResolveMacros(DtsRecord record, bool removeEmpty)
        {
            _items = _items.Select(i => i.StartsWith(MqHRITActionExec.Constants.MQ_FIELD_MACRO_PREFIX) && i.EndsWith(">") ? MqCenUtils.IfNull(record.Value(i.Substring(MqHRITActionExec.Constants.MQ_FIELD_MACRO_PREFIX.Length).TrimEnd('>'))) : i)
                .Where(i => !removeEmpty || i != "").ToList();
        }

        public string GetValue()
        {
            return string.Join(";", _items);
        }
    }
}
