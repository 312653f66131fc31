// Stand-in for Census's MqCenCore library: asset request actions (records of the Actions project).
using System.Collections.Generic;
using System.Linq;
using MqHRITActionExec;
using VNDBUtils;

namespace MqCenCore
{
    public class RequestAction
    {
        private readonly VNProject _actionsProject;
        private DtsRecord _record;

        public RequestAction(VNProject assetProject, VNProject actionsProject, int actionID)
        {
            _actionsProject = actionsProject;
            ID = actionID;
        }

        public int ID { get; private set; }

        public int AssetRequestID { get; private set; }

        public int RequestedAssetTypeID { get; private set; }

        public int Status { get; private set; }

        public void Load()
        {
            _record = new DtsRecord(_actionsProject.Session, _actionsProject, ID);
            AssetRequestID = _record.GetFieldValueL(VNAction.DtsFields.Asset_Request_ID);
            RequestedAssetTypeID = _record.GetFieldValueL(VNAction.DtsFields.RequestedAssetType);
            Status = _record.GetFieldValueL(VNAction.DtsFields.Status);
        }

        public int GetNumFulfilled()
        {
            return _record.GetFieldValueL(VNAction.DtsFields.Number_Fulfilled);
        }

        /// <summary>Records the number fulfilled, of the number requested, and the asset last allocated.</summary>
        public void UpdateFulfillment(int numFulfilled, int numRequested, int allocatedAssetID)
        {
            FieldValueCollection values = new FieldValueCollection(_actionsProject);
            values.Add(VNAction.DtsFields.Number_Fulfilled, numFulfilled);
            values.Add(VNAction.DtsFields.Number_Requested, numRequested);
            values.Add(VNAction.DtsFields.Allocated_Asset_ID, allocatedAssetID);
            _actionsProject.Records.Update(ID, values);
        }

        /// <summary>A request waiting on its approval (eNotApproved_*) whose approval record is closed moves to the status of its asset type's allocation rule.</summary>
        public void ChangeStatusIfWaiting(VNProject assetProject)
        {
            VNAction.StdActionStatus[] waiting = { VNAction.StdActionStatus.eNotApproved_2A, VNAction.StdActionStatus.eNotApproved_3A, VNAction.StdActionStatus.eNotApproved_4A };
            if (waiting.Contains((VNAction.StdActionStatus)Status) && _record.GetFieldValueL(VNAction.DtsFields.State) == (int)VNAction.ActionState.Closed)
            {
                AssetType.RequestAllocationRuleType rule = (AssetType.RequestAllocationRuleType)new DtsRecord(assetProject.Session, assetProject, RequestedAssetTypeID).GetFieldValueL(Asset.DtsFields.Allocation_Rule);
                Status = (int)(rule == AssetType.RequestAllocationRuleType.onRequest ? VNAction.StdActionStatus.eApproved_3B : rule == AssetType.RequestAllocationRuleType.whenApproved ? VNAction.StdActionStatus.eApproved_2B : VNAction.StdActionStatus.eApproved_1A);
                FieldValueCollection values = new FieldValueCollection(_actionsProject);
                values.Add(VNAction.DtsFields.Status, Status);
                _actionsProject.Records.Update(ID, values);
            }
        }
    }

    public class RequestActions
    {
        private readonly VNProject _assetProject;
        private readonly VNProject _actionsProject;

        public RequestActions(VNProject assetProject, VNProject actionsProject)
        {
            _assetProject = assetProject;
            _actionsProject = actionsProject;
        }

        /// <summary>The request actions not yet fulfilled.</summary>
        public List<RequestAction> GetPendingFulfillment()
        {
            string fulfilled = VNAction.DtsFields.Number_Fulfilled.Name;
            int[] ids = _actionsProject.DataStore(VNDataStore.DataStoreType.Dts).Execute_GetIDs("SELECT [nID] FROM [tblDts] WHERE [" + VNAction.DtsFields.Asset_Request_ID.Name + "]>0 AND ([" + fulfilled + "] IS NULL OR [" + fulfilled + "]<[" + VNAction.DtsFields.Number_Requested.Name + "])");
            return ids.Select(id =>
            {
                RequestAction action = new RequestAction(_assetProject, _actionsProject, id);
                action.Load();
                return action;
            }).ToList();
        }
    }
}
