/*
 * Runs the manual-action steps on action records. HandleStartManualAction reads the record's
 * Comments and Summary, resolves their macros and, depending on the execution mode, logs the
 * planned update, writes it, or both, then saves the action's execution status.
 * HandleActionUpdated marks an action finished once its stored state says so. Both methods log any
 * error and return false rather than throwing.
 */
using System;
using MqCenCore;
using MqUtilsNET;
using MqDBTools404;
using System.IO;
using ADODB;
using VNDBUtils;
using MqCenX20;
using MqRulesNET;

namespace MqHRITActionExec
{
    public class MqManual
    {
        protected string delimiter = ";";
        protected string equalOp = "=";

        public bool HandleStartManualAction(IMqCenApp cenApp, VNAction actTemp, CMqDataStore actionsDB, CMqProject actionsProject, MqCenCore.ExecutableActions.ExecuteMode execMode)
        {
            try
            {
                bool result = false;
                // Passed in the blnUrlDecode position of Update, matching the URL encoding applied
                // to the appended values.
                bool bSaved = true;
                int lngRecordId = actTemp.ID;
                string strFields = "Comments;Summary";
                actTemp.ExecStart = DateTime.Now;
                IMqRecordsMgr recManager = (IMqRecordsMgr)actionsProject.Record;
                // Semicolon-separated id=value pairs; the resolved texts are appended as further
                // pairs under 627 and 862.
                string strSaveInfo = "21=5;835=1";
                string strResult = recManager.GetInfo(ref lngRecordId, ref strFields);

                // An empty result skips macro resolution, and only the two fixed pairs are
                // written.
                if (strResult != "")
                {
                    MqXMLHelper xmlhelper = new MqXMLHelper();
                    Recordset rec = xmlhelper.XMLStringToRecordset(strResult);
                    if (!rec.EOF)
                    {
                        MqMacroHelper macroHelper = new MqMacroHelper();
                        // The first and second columns are resolved with the action ID as the
                        // record ID, then URL-encoded before being appended.
                        strSaveInfo += ";627=" + MqCenUtils.URLEncode(macroHelper.ResolveMacros(MqCenUtils.IfNull(rec.Fields[0]), false, actTemp.ID, actionsProject, cenApp))
                            + ";862=" + MqCenUtils.URLEncode(macroHelper.ResolveMacros(MqCenUtils.IfNull(rec.Fields[1]), false, actTemp.ID, actionsProject, cenApp));
                    }
                    MqCenUtils.CloseRecordsetADO(rec);
                }

                bool bRecordSaved = false;
                // Test mode only logs the would-be update and marks the action logged with an end
                // time; LogExecPaths logs and then also runs the update below. Normal mode skips
                // the log, and any other mode saves nothing and returns false.
                if (execMode == MqCenCore.ExecutableActions.ExecuteMode.cenExecuteModeTestExecution || execMode == MqCenCore.ExecutableActions.ExecuteMode.cenExecuteModeLogExecPaths)
                {
                    MqEventLog.LogInformation("Calling log to file" + Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\ActionExecLogs\");
                    MqLogToFile logger = new MqLogToFile(cenApp);
                    logger.LogAction("Running Action " + actTemp.ID + " in log mode - Connect Action would have been updated with " + strSaveInfo);
                    if (execMode == MqCenCore.ExecutableActions.ExecuteMode.cenExecuteModeTestExecution)
                    {
                        actTemp.ExecStatus = VNAction.ExecutionStatus.actExecLogged;
                        actTemp.ExecEnd = DateTime.Now;
                        result = actTemp.Save(actionsDB);
                    }
                }

                if (execMode == MqCenCore.ExecutableActions.ExecuteMode.cenExecuteModeNormal || execMode == MqCenCore.ExecutableActions.ExecuteMode.cenExecuteModeLogExecPaths)
                {
                    // The action is marked ready for processing only when Update reports success;
                    // otherwise the method returns false.
                    if (recManager.Update(ref strSaveInfo, ref lngRecordId, ref bSaved, false, false, ref bRecordSaved))
                    {
                        actTemp.ExecStatus = VNAction.ExecutionStatus.actReadyForProcessing;
                        result = actTemp.Save(actionsDB);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Errors, including those rethrown by MqMacroHelper, end here as a logged false
                // return.
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        public bool HandleActionUpdated(VNAction actTemp, VNDataStore actionsDB, VNProject project)
        {
            try
            {
                MqEventLog.LogInformation("In HandleActionUpdated for " + actTemp.ID, MqEventLog.EventLogLevel.cenEventLogLevelDetailed);

                int iActionId = actTemp.ID;
                bool bSave = false;
                DtsRecord rAction = new DtsRecord(project.Session, project, iActionId);
                // The state is read from the stored record, not from actTemp.
                int iStatus = rAction.GetFieldValueL(VNAction.DtsFields.State);

                MqEventLog.LogInformation("state=" + iStatus, MqEventLog.EventLogLevel.cenEventLogLevelDebug);

                if (iStatus == (int)VNAction.ActionState.actStateFinished)
                {
                    MqEventLog.LogInformation(" HandleActionUpdated Status Finished=" + iStatus, MqEventLog.EventLogLevel.cenEventLogLevelDebug);
                    actTemp.ExecStatus = VNAction.ExecutionStatus.actExecFinished;
                    actTemp.ExecEnd = DateTime.Now;
                    bSave = actTemp.Save(actionsDB.MQDataStore);
                }
                else
                {
                    // A state other than finished is not an error: nothing is saved and true is
                    // returned.
                    bSave = true;
                }

                return bSave;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }
    }
}
