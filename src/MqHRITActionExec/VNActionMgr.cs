/*
 * Exposes to COM a single call that queues the actions of a given event type for one asset. It
 * builds an ExecutableActions object over a new session made from the given application and passes
 * it the asset ID and event type.
 */
using System;
using System.Runtime.InteropServices;
using MqCenCore;
using MqUtilsNET;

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
                // True means AddToBeExecuted returned without throwing; any exception is logged
                // and reported as false.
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
