/*
 * Finds asset records whose expiry date field is at or before the current time and whose
 * Asset_Sub_status equals SubState.Active, then queues deprovisioning actions for each one through
 * VNActionMgr.TriggerExecuteByAsset. TriggerActions gets the Assets and Actions projects from the
 * session. GetExpiredIDs runs the query against the Assets Dts store and returns the matching nID
 * values, or null when there is no expiry field or the query fails.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using MqCenCore;
using MqUtilsNET;
using VNDBUtils;

namespace MqHRITActionExec
{
    /// <summary>
    /// Triggers deprovisioning actions for assets that are expired.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]

    [ComVisible(false)]
    
    public class ExpiredAssets
    {
        ///
        /// Indicate Actions to assets that are expired
        ///
        public void TriggerActions(MqCensusSessionCore cenSession)
        {
            //Get the handler of ActionMgr
            VNActionMgr objActMgr = new VNActionMgr();
            VNProject projAssets = cenSession.Projects.Get(VNProject.ProjTemplate.Assets);
            VNProject projActions = cenSession.Projects.Get(VNProject.ProjTemplate.Actions);
            // A null DataSet, from a missing expiry field or a logged error, skips the loop, so
            // nothing is queued.
            System.Data.DataSet ds = GetExpiredIDs(projAssets);
            // Check if the list is not empty
            if (ds != null && ds.Tables.Count > 0)
            {
                // Each row holds one nID, converted with IfNullL and queued one asset at a time
                // with the deprovisioning event type.
                foreach (DataRow row in ds.Tables[0].Rows)
                    objActMgr.TriggerExecuteByAsset(projAssets.DataStore(VNDataStore.DataStoreType.Dts).MQDataStore, projActions.DataStore(VNDataStore.DataStoreType.Dts).MQDataStore, MqCenUtils.IfNullL(row[Asset.FLD_ID]), actionEventType.deprovisioning, cenSession.CenSessionApp);
            }
        }

        private System.Data.DataSet GetExpiredIDs(VNProject projAssets)
        {
            try
            {
                System.Data.DataSet ds = null;
                VNDataStore assetsDB = projAssets.DataStore(VNDataStore.DataStoreType.Dts);
                Field expiryDateField = projAssets.Fields.GetField(Asset.DtsFields.ExpiryDate);
                if (expiryDateField != null)
                {
                    // The comparison is <=, so an asset whose expiry equals the current moment
                    // counts as expired; the date goes through FormatValue for the store's
                    // provider type before it is placed in the SQL.
                    string sql = "SELECT [" + Asset.FLD_ID + "] FROM [tblDts] WHERE [" + ((DtsFieldDef)expiryDateField).Name + "] <=" + MqCenUtils.FormatValue(System.DateTime.Now.ToString(MqUtilsNET.CenUtilsNETConstants.DATETIME_OUTPUT_FORMAT), 109, assetsDB.ProviderType, false) + " AND [Asset_Sub_status] = " + (int)SubState.Active;
                    ds = assetsDB.ExecuteQuery(sql);
                }
                return ds;
            }
            catch (Exception e)
            {
                MqEventLog.LogError(MqException.Wrap(e));
                return null;
            }
        }
    }
}
