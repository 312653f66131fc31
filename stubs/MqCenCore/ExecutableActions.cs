// Stand-in for Census's MqCenCore library: queues actions in tblActionExec of the Actions project.
using System.Linq;
using MqHRITActionExec;
using MqUtilsNET;
using VNDBUtils;

namespace MqCenCore
{
    public class ExecutableActions
    {
        public enum ExecuteMode
        {
            NotSpecified = 0,
            Execute = 1,
            RealExecution = Execute,
            ExecuteOnly = Execute,
            cenExecuteModeNormal = Execute,
            Log = 2,
            LogOnly = Log,
            cenExecuteModeTestExecution = Log,
            LogAndExecute = 3,
            AllLogging = LogAndExecute,
            cenExecuteModeLogExecPaths = LogAndExecute
        }

        private readonly MqCensusSessionCore _session;

        public ExecutableActions(MqCensusSessionCore session)
        {
            _session = session;
        }

        private VNDataStore Actions
        {
            get { return _session.Projects.Get(VNProject.ProjTemplate.Actions).DataStore(VNDataStore.DataStoreType.Dts); }
        }

        /// <summary>Adds a Waiting row for each action that has none yet.</summary>
        public void AddToBeExecuted(int[] actionIDs)
        {
            foreach (int actionID in actionIDs)
            {
                if (MqCenUtils.IfNullL(Actions.ExecuteScalar("SELECT COUNT(*) FROM [tblActionExec] WHERE [nActionID]=" + actionID)) == 0)
                {
                    Actions.ExecuteScalar("INSERT INTO [tblActionExec] ([nActionID], [nStatus]) VALUES (" + actionID + ", " + (int)VNAction.ExecutionStatus.Waiting + ")");
                }
            }
        }

        /// <summary>Queues the resource's actions (tblActRes) for that status (0 = all) and event type; a deprovisioning marks the resource 9.</summary>
        public void AddToBeExecuted(int resourceID, int resourceStatus, VNAction.EventTypeEnum type)
        {
            Asset asset = new Asset(_session.Projects.Get(VNProject.ProjTemplate.Assets), resourceID);
            int[] defined = asset.GetDefinedActionIDs(resourceStatus);
            int[] actionIDs = defined.Length == 0 ? defined : Actions.Execute_GetIDs("SELECT [nID] FROM [tblDts] WHERE [nID] IN (" + string.Join(",", defined) + ") AND [" + VNAction.DtsFields.EventType.Name + "]=" + (int)type);
            AddToBeExecuted(actionIDs);
            if (type == VNAction.EventTypeEnum.Deprovision)
            {
                asset.SetProvisioningStatus(Asset.STATUS_WAITING_FOR_DEPROVISIONING);
            }
        }

        public void AddToBeExecuted(int resourceID, int resourceStatus, MqHRITActionExec.actionEventType type)
        {
            AddToBeExecuted(resourceID, resourceStatus, (VNAction.EventTypeEnum)type);
        }

        public void AddToBeExecuted(int assetID, MqHRITActionExec.actionEventType type)
        {
            AddToBeExecuted(assetID, 0, type);
        }
    }
}
