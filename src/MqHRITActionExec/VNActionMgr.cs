using System;
using System.Linq.Expressions;
using System.Net.Mime;
using System.Runtime.InteropServices;
using ADODB;
using MqCenCore;
using MqDBTools404;
using MqUtilsNET;
using MqWebAdapter;
using VNDBUtils;
using Activator = System.Activator;
using CmqDataStore = MqDBTools404.CMqDataStore;
using CmqDataStoreCollection = MqDBTools404.CMqDataStoreCollection;
using CmqProject = MqCenX20.CMqProject;
using CmqRecordsMgr = MqCenX20.CMqRecordsMgr;
using IMqCenApp = MqCenX20.IMqCenApp;
using IMqRecordsMgr = MqCenX20.IMqRecordsMgr;

namespace MqHRITActionExec
{
    /// <summary>
    /// Triggers the execution of actions for assets.
    /// </summary>
    [ComVisible(true)]
    
    public class VNActionMgr
    {
        /// <summary>
        /// Execute particular Action on an Asset
        /// </summary>
        [ComVisible(true)]
        public bool TriggerExecuteByAsset(MqDBTools404.CMqDataStore dsAssetsDat, MqDBTools404.CMqDataStore dsActionsDat, int iAssetID, actionEventType iEventType, MqCenX20.IMqCenApp oCenApp)
        {
            try
            {
                MqEventLog.LogInformation("TriggerExecuteByAsset "+iAssetID+" "+iEventType);
                ExecutableActions execActions = new ExecutableActions(new MqCensusSessionCore(oCenApp));
                execActions.AddToBeExecuted(iAssetID, iEventType);
                return true;
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }

    }
}
