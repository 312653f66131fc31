/*
 * Creates change-management tickets for an action through a record manager, and later polls them
 * to copy state and owner back onto the action. The create method resolves macros in the action's
 * default ticket values. Then, by execution mode, it logs what it would create, adds the ticket,
 * or both, and a successful add stores the new ticket ID with a Running status. The update method
 * reads the ticket by that stored TicketID and marks the action Success once its state equals the
 * change-management closed-state constant. Both methods save the action to the given data store
 * and return false on any exception.
 */
using System;
using MqCenCore;
using MqCenX20;
using MqDBTools404;
using MqUtilsNET;
using MqWebAdapter;
using IMqRecordsMgr = MqWebAdapter.IMqRecordsMgr;
using VNDBUtils;

namespace MqHRITActionExec
{
    public class MqCMTicket
    {
        /// <summary>
        /// Returns true only when the action was saved. In Log mode that happens after marking it
        /// Success; otherwise it happens after a ticket was added with a positive ID. In
        /// LogAndExecute the logged run is not saved until the add succeeds, so a failed add
        /// returns false with the status unsaved.
        /// </summary>
        public Boolean HandleCreateChangeMgmtTicket(IMqCenApp cenApp, VNAction actTemp, CMqDataStore actionsDB, CMqProject actionsProject, string userName, string password, string sessionInfo, string project, ExecutableActions.ExecuteMode execMode)
        {
            try
            {
                IMqRecordsMgr oRecordManager = new MqRecordsMgr();

                var ticketParams = actTemp.TicketDefaultValues;
                bool blnReturn = false;

                actTemp.ExecStart = DateTime.Now;

                // sessionInfo is only checked for being non-empty, while the user name and
                // password go to the record manager. Any empty value skips both logging and
                // creation and returns false.
                if (userName != "" && sessionInfo != "" && project != "")
                {
                    MqMacroHelper oMacroHelper = new MqMacroHelper();

                    // Macros are resolved before logging, so the log line shows the exact
                    // parameters the add would send.
                    ticketParams = oMacroHelper.ResolveMacros(ticketParams, false, actTemp.ID, actionsProject, cenApp);

                    if (execMode == ExecutableActions.ExecuteMode.Log || execMode == ExecutableActions.ExecuteMode.LogAndExecute)
                    {
                        var log = new MqLogToFile(cenApp);
                        log.LogAction("Running Action " + actTemp.ID + " in log mode - Change Requests would have been created in " + project + " with " + ticketParams);

                        if (execMode == ExecutableActions.ExecuteMode.Log)
                        {
                            actTemp.ExecStatus = VNAction.ExecutionStatus.Success;
                            actTemp.ExecEnd = DateTime.Now;

                            blnReturn = actTemp.Save(actionsDB);
                        }
                    }

                    if (execMode == ExecutableActions.ExecuteMode.Execute || execMode == ExecutableActions.ExecuteMode.LogAndExecute)
                    {
                        int cmID = oRecordManager.Add(ticketParams, project, userName, password);

                        // A non-positive ID counts as a failed add: a warning is logged, nothing
                        // is saved, and the method returns false.
                        if (cmID > 0)
                        {
                            MqEventLog.LogInformation("New Change Management ticket created with ID #" + cmID);
                            // The status is Running, not Success, so the action stays open until
                            // the update method sees the ticket reach the closed state.
                            actTemp.ExecStatus = VNAction.ExecutionStatus.Running;
                            actTemp.TicketID = cmID;

                            blnReturn = actTemp.Save(actionsDB);
                        }
                        else
                        {
                            MqEventLog.LogWarning("Unable to create Change Management ticket with " + ticketParams);
                        }
                    }

                }
                else
                {
                    MqEventLog.LogWarning("Unable to create the Change Management ticket, either the session, project or user setting isn't set");
                }

                return blnReturn;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Returns true when nothing changed or the changed action was saved. Returns false when
        /// the settings are incomplete, when GetInfo returns an empty string (with no warning
        /// logged), or when anything throws.
        /// </summary>
        public Boolean HandleUpdateChangeMgmtTicket(VNAction actTemp, CMqDataStore actionsDB, string userName, string password, string sessionInfo, string project)
        {
            try
            {
                IMqRecordsMgr oRecordManager = new MqRecordsMgr();

                int cmID = actTemp.TicketID;
                // Only the first two requested fields are read below, by position: index 0 as the
                // state and index 1 as the owner. Their order in this list decides which is which.
                var ticketInfoParams = "nStateID;nUserID;dLastUpdateDate;dUpdateTime";
                bool blnTicketChange = false;
                bool blnReturn = false;

                if (userName != "" && sessionInfo != "" && project != "")
                {
                    var cmInfo = oRecordManager.GetInfo(cmID, ticketInfoParams, project, userName, password);

                    if (cmInfo != "")
                    {
                        MqXMLHelper oXMLHelper = new MqXMLHelper();

                        var cmInfoRSO = oXMLHelper.XMLStringToRecordset(cmInfo);

                        // An empty recordset leaves blnTicketChange false, so the method returns
                        // true without saving.
                        if (!cmInfoRSO.EOF)
                        {
                            // Each differing value is copied onto the action and flags a change,
                            // so a new owner alone is enough to trigger a save.
                            if (actTemp.TicketState != MqCenUtils.IfNull(cmInfoRSO.Fields[0]))
                            {
                                actTemp.TicketState = MqCenUtils.IfNull(cmInfoRSO.Fields[0]);
                                blnTicketChange = true;
                            }

                            if (actTemp.TicketOwner != MqCenUtils.IfNull(cmInfoRSO.Fields[1]))
                            {
                                actTemp.TicketOwner = MqCenUtils.IfNull(cmInfoRSO.Fields[1]);
                                blnTicketChange = true;
                            }
                        }

                        MqCenUtils.CloseRecordsetADO(cmInfoRSO);

                        if (blnTicketChange)
                        {
                            // The closed state is tested only after a change, so an action already
                            // seen closed is not re-marked or re-saved on later unchanged polls.
                            if (actTemp.TicketState == Constants.CM_CLOSED_STATE_VALUE)
                            {
                                actTemp.ExecStatus = VNAction.ExecutionStatus.Success;
                                actTemp.ExecEnd = DateTime.Now;
                            }

                            blnReturn = actTemp.Save(actionsDB);
                        }
                        else
                        {
                            // No change still returns true, which the caller cannot tell apart
                            // from a successful save.
                            blnReturn = true;
                        }
                    }
                }
                else
                {
                    MqEventLog.LogWarning("Unable to update the Change Management ticket, either the session, project or user setting isn't set");
                }

                return blnReturn;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }
    }
}
