/*
 * Drives approval actions and the hiring flow that follows them. HandleStartApprovalAction reads
 * three voter fields from the action's record, resolves macros in them and writes them back
 * through the records manager as a field=value list with two fixed pairs, logging instead or as
 * well according to the execute mode. HandleApprovalUpdated marks a closed action successful; for
 * a hiring approval it then asks AllHiringApprovalActionsAreComplete whether every hiring approval
 * of the same employee has succeeded, and if so queues provisioning actions and sets the employee
 * active. GetDataStore and GetObjectFromArray pick an item from a data store collection by key.
 */
using System;
using System.Data;
using MqCenCore;
using MqDBTools404;
using MqUtilsNET;
using VNDBUtils;
using MqCenX20;

namespace MqHRITActionExec
{
    /// <summary>
    /// Summary description for MqApproval.
    /// </summary>
    ///
    internal partial class MqApproval
    {
        #region Data Members

        /// <summary>
        /// Same values as Constants.REC_MGR_FLD_DELIM and Constants.REC_MGR_FLD_VAL_DELIM.
        /// </summary>
        protected string delimiter = ";";
        protected string equalOp = "=";

        #endregion

        /// <summary>
        /// Returns false unless a Save runs. LogOnly saves Successful with an end time, while
        /// ExecuteOnly and AllLogging save ActionCompleted only when Update returns true; a failed
        /// Update leaves the action unsaved and returns false.
        /// </summary>
        public bool HandleStartApprovalAction(IMqCenApp cenApp, VNAction actTemp, CMqDataStore actionsDB, CMqProject actionsProject, ExecutableActions.ExecuteMode execMode)
        {
            try
            {
                bool res = false;
                bool bSuccess = true;
                int recordId = actTemp.ID;
                // The code below reads rsVoters.Fields[0], [1] and [2] as these three fields, in
                // this order.
                string votersFieldList = "Voters_ID1;Voters_ID2;Voters_ID3";
                actTemp.ExecStart = DateTime.Now;
                
                // Get the voters of the approval record
                IMqRecordsMgr oManager = (IMqRecordsMgr)actionsProject.Record;
                // Voter pairs 836 to 838 are appended to these starting pairs only when the record
                // read succeeds; with voters a, b and c that need no encoding, the string becomes
                // "21=14;835=1;836=a;837=b;838=c".
                var entryString = "21=14;835=1";
                string votersInfo = oManager.GetInfo(ref recordId, ref votersFieldList, null, Type.Missing);
                // An empty info string or an empty recordset leaves only the starting pairs, and
                // the update below still runs with them.
                if (votersInfo != "")
                {
                    var xmlHelper = new MqXMLHelper();
                    ADODB.Recordset rsVoters = xmlHelper.XMLStringToRecordset(votersInfo);
                    // Only the first record of the recordset is read.
                    if (rsVoters.EOF == false)
                    {
                        var macroResolver = new MqMacroHelper();
                        entryString = entryString
                            + ";836=" + MqCenUtils.URLEncode(macroResolver.ResolveMacros(MqCenUtils.IfNull(rsVoters.Fields[0]), false, actTemp.ID, actionsProject, cenApp))
                            + ";837=" + MqCenUtils.URLEncode(macroResolver.ResolveMacros(MqCenUtils.IfNull(rsVoters.Fields[1]), false, actTemp.ID, actionsProject, cenApp))
                            + ";838=" + MqCenUtils.URLEncode(macroResolver.ResolveMacros(MqCenUtils.IfNull(rsVoters.Fields[2]), false, actTemp.ID, actionsProject, cenApp));
                    }
                }

                bool bDoTrigger = false;
                
                if ((execMode == ExecutableActions.ExecuteMode.AllLogging) || (execMode == ExecutableActions.ExecuteMode.LogOnly))
                {
                    var logFile = new MqLogToFile(cenApp);
                    logFile.LogAction("Running Action " + actTemp.ID + " in log mode - Approval action would have been updated with " + entryString);
                    // In AllLogging the log line is written but nothing is saved here; the save
                    // comes from the Update branch below.
                    if (execMode == ExecutableActions.ExecuteMode.LogOnly)
                    {
                        actTemp.ExecStatus = VNAction.ExecutionStatus.Successful;
                        actTemp.ExecEnd = DateTime.Now;
                        res = actTemp.Save(actionsDB);
                    }
                }
                
                if ((execMode ==ExecutableActions.ExecuteMode.AllLogging) || (execMode == ExecutableActions.ExecuteMode.ExecuteOnly))
                {
                    // recordId, entryString and bDoTrigger are passed by reference, as the records
                    // manager's Update signature takes them.
                    if (oManager.Update(ref entryString, ref recordId, ref bSuccess, false, false, ref bDoTrigger))
                    {
                        actTemp.ExecStatus = VNAction.ExecutionStatus.ActionCompleted;
                        res = actTemp.Save(actionsDB);
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }
        

        /// <summary>
        /// Handle approval completed and referenced. 
        /// </summary>
        public bool HandleApprovalUpdated(VNAction actTemp, VNDataStore actionsDB, ref VNProject project, MqCensusSessionCore session)
        {
            try
            {
                int actionID = actTemp.ID;
                bool checkApprovalStatus = false;

                // State is read from the project's record for this action, not from actTemp.
                int state = MqCenUtils.IfNullL(project.Records.GetRecord(actionID).GetFieldValue(VNAction.DtsFields.State));
                if (state == (int) VNAction.ActionState.Closed)
                {
                    actTemp.ExecStatus = VNAction.ExecutionStatus.Successful;
                    actTemp.ExecEnd = DateTime.Now;
                    
                    checkApprovalStatus = actTemp.EventType == (int) actionEventType.hiringApproval;
                }
                // The action is saved on every call, even when it is not closed; the save comes
                // before the check so that, when both use the same store, the tblActionExec query
                // in AllHiringApprovalActionsAreComplete sees this action's new status.
                bool toReturn = actTemp.Save(actionsDB.MQDataStore);
                if (checkApprovalStatus)
                {
                    CheckHiringApprovalStatus(project, actTemp.EmployeeID, session);
                }
                return toReturn;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Determines if all the hiring approval actions are complete => all approvals have been entered
        /// if yes, start provisioning actions.  These aren't related by an ID, therefore, use emp ID.  
        /// </summary>
        private bool CheckHiringApprovalStatus(VNProject objProject, int employeeID, MqCensusSessionCore session)
        {
            try
            {
                // Returns true whether or not actions were queued and false only when an exception
                // is caught; HandleApprovalUpdated ignores the result.
                if (AllHiringApprovalActionsAreComplete(employeeID, objProject.DataStore(VNDataStore.DataStoreType.Dts)))
                {
                    MqEventLog.LogInformation("Adding provisioning actions for " + employeeID +
                                              " because all the hiring approval actions are complete");
                    MqHRITActionExec objActionMgr = new MqHRITActionExec();
                    // Provisioning actions are added for the employee using the project's CMGroups
                    // and Dts stores.
                    objActionMgr.AddActionsToBeExecuted(objProject.DataStore(VNDataStore.DataStoreType.CMGroups).MQDataStore,
                        objProject.DataStore(VNDataStore.DataStoreType.Dts).MQDataStore, employeeID,
                        actionEventType.provisioning, session.CenSessionApp);
                    // The employee is set active only after the provisioning actions were added; a
                    // failure there is logged inside SetEmployeeActive and does not change the
                    // return value.
                    SetEmployeeActive(employeeID, session.CenSessionApp);
                    
                }
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }
        
        /// <summary>
        /// Sets the employee's Employment_Status to active.
        /// </summary>
        private void SetEmployeeActive(int employeeID, IMqCenApp cenApp)
        {
            try
            {
                // A new session is built from the app to reach the users project, and the record
                // updated is the one whose ID is employeeID.
                VNProject usersProject = new MqCensusSessionCore(cenApp).Projects.GetUsersProject();
                FieldValueCollection values = new FieldValueCollection(usersProject);
                values.Add(UserAccount.DtsFields.EmploymentStatus, (int)TerminationStatus.Active);
                usersProject.Records.Update(employeeID, values);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Ensures all the hiring approval actions are complete.
        /// </summary>
        public bool AllHiringApprovalActionsAreComplete(int employeeID, VNDataStore actionsDat)
        {
            // Starts false, so a caught exception or a null first table reports not complete,
            // while an employee with no hiring approval actions counts as complete.
            bool retVal = false;
            try
            {
                string hiringApprovalActions = GetHiringApprovalActionsForEmp(employeeID, actionsDat.MQDataStore, ",");

                if (hiringApprovalActions != "")
                {
                    // For ids "12,15", any tblActionExec row for action 12 or 15 whose nStatus is
                    // not Successful makes the result false.
                    var query = "SELECT [nActionID] FROM [tblActionExec] WHERE nActionID IN (" + hiringApprovalActions +
                                ") AND [nStatus]<>" + (int) VNAction.ExecutionStatus.Successful;
                    DataSet ds = actionsDat.ExecuteQuery(query);

                    if (ds.Tables[0] != null)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            retVal = false;
                        }
                        else
                        {
                            retVal = true;
                        }
                    }
                }
                else
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
            return retVal;
        }

        /// <summary>
        /// Gets hiring approval actions for emp.
        /// </summary>
        private string GetHiringApprovalActionsForEmp(int employeeID, CMqDataStore actionsDat, string delim)
        {
            try
            {
                var tmpstr = "";

                // Selects this employee's action definitions whose usage type is action and whose
                // event type is hiring approval.
                var sSQL = "SELECT [nID] FROM [tblDts] WHERE [Employee_ID]=" + employeeID + " AND [nUsageType]=" + (int) usageType_Const.ACTION_OBJ_TYPE_ACTION + " AND [Event_Type]=" + (int) actionEventType.hiringApproval;

                object obRecordsAffected = null;
                cenDSConnectionReturnEnum connMode = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
                var oConn = actionsDat.GetConnection(ref connMode);
                ADODB.Recordset obRs = oConn.Execute(sSQL, out obRecordsAffected, 0);
                if (obRs.EOF == false)
                {
                    // All rows (-1) are read, rows are joined with delim and columns with an empty
                    // string; with ids 12 and 15 this gives "12,15,", and the trailing delimiter
                    // is cut below, giving "12,15".
                    tmpstr = obRs.GetString(ADODB.StringFormatEnum.adClipString, -1, "" , delim, "");
                    if (tmpstr != "" && tmpstr.EndsWith(delim))
                    {
                        tmpstr = tmpstr.Substring(0, tmpstr.LastIndexOf(delim));
                    }
                }
                return tmpstr;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                // AllHiringApprovalActionsAreComplete reads an empty string as no hiring approval
                // actions and then returns true.
                return "";
            }
        }

        #region Auxiliary Method
        /// <summary>
        /// Gets data store.
        /// </summary>
        private static CMqDataStore GetDataStore(CMqDataStoreCollection dataStoreCollection, int dataStoreType)
        {
            try
            {
                // ItemsArray and Keys are read as parallel arrays, so the position of the matching
                // key picks the data store.
                Array arrDataStores = (Array)dataStoreCollection.ItemsArray();
                Array arrDataStoreTypes = (Array)dataStoreCollection.Keys();
                return (CMqDataStore)GetObjectFromArray(arrDataStores, arrDataStoreTypes, dataStoreType);
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return null;
            }
        }
        
        /// <summary>
        /// Gets the object from the array.
        /// </summary>
        private static object GetObjectFromArray(Array list, Array keys, int key)
        {
            try
            {
                int i = 0;
                // Each key is cast to int and the first match wins; for keys 1, 3, 4 and key 3 the
                // item at index 1 is returned, and no match gives null.
                foreach (int itemKey in keys)
                {
                    if (itemKey == key)
                    {
                        return list.GetValue(i);
                    }
                    i++;
                }
                return null;
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return null;
            }
        }
        #endregion
    }
}
