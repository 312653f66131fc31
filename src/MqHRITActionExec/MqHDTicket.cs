/*
 * Creates help-desk tickets for an action through a record manager, and polls existing ones to
 * copy their state and owner back onto the action. Creation resolves macros in the action's
 * default ticket values and, by execution mode, logs the would-be ticket, adds it, or both. A
 * successful add stores the ticket ID and leaves the action Running. The update step reads that
 * stored ID, saves only when state or owner changed, and marks the action Success once the state
 * equals the help-desk closed-state constant. The update takes a VNDataStore and saves through its
 * MQDataStore.
 */
using System;
using MqCenCore;
using VNDBUtils;
using MqCenX20;
using MqDBTools404;
using MqWebAdapter;
using IMqRecordsMgr = MqWebAdapter.IMqRecordsMgr;
using MqUtilsNET;

namespace MqHRITActionExec
{
    public class MqHDTicket
    {
        /// <summary>
        /// Returns true only if the action was saved. LogAndExecute saves only after the add, so if
        /// the add fails the logged run is neither marked nor saved.
        /// </summary>
        public Boolean HandleCreateHelpDeskTicket(IMqCenApp cenApp, VNAction actTemp, CMqDataStore actionsDB, CMqProject actionsProject, string userName, string password, string sessionInfo, string project, ExecutableActions.ExecuteMode execMode)
        {
            try
            {
                IMqRecordsMgr oRecordManager = new MqRecordsMgr();

                var ticketParams = actTemp.TicketDefaultValues;
                bool blnReturn = false;

                actTemp.ExecStart = DateTime.Now;

                // All three settings must be non-empty; sessionInfo is checked here and not used
                // further.
                if (userName != "" && sessionInfo != "" && project != "")
                {
                    MqMacroHelper oMacroHelper = new MqMacroHelper();

                    // Macros are resolved first so the log line and the add use the same
                    // parameters.
                    ticketParams = oMacroHelper.ResolveMacros(ticketParams, false, actTemp.ID, actionsProject, cenApp);

                    if (execMode == ExecutableActions.ExecuteMode.Log || execMode == ExecutableActions.ExecuteMode.LogAndExecute)
                    {
                        var log = new MqLogToFile(cenApp);
                        log.LogAction("Running Action " + actTemp.ID + " in log mode - Ticket would have been created in " + project + " with " + ticketParams);

                        // Pure Log mode finishes here with Success, since no ticket is created for
                        // the update step to poll.
                        if (execMode == ExecutableActions.ExecuteMode.Log)
                        {
                            actTemp.ExecStatus = VNAction.ExecutionStatus.Success;
                            actTemp.ExecEnd = DateTime.Now;

                            blnReturn = actTemp.Save(actionsDB);
                        }
                    }

                    if (execMode == ExecutableActions.ExecuteMode.Execute || execMode == ExecutableActions.ExecuteMode.LogAndExecute)
                    {
                        int htID = oRecordManager.Add(ticketParams, project, userName, password);

                        // An ID of 0 or below means the add failed, and the method then returns
                        // false with the action unsaved.
                        if (htID > 0)
                        {
                            MqEventLog.LogInformation("New HelpDesk ticket created with ID #" + htID);

                            // The action stays Running until the update method sees the ticket
                            // reach the closed state.
                            actTemp.ExecStatus = VNAction.ExecutionStatus.Running;
                            actTemp.TicketID = htID;

                            blnReturn = actTemp.Save(actionsDB);
                        }
                        else
                        {
                            MqEventLog.LogWarning("Unable to create HelpDesk ticket with " + ticketParams);
                        }
                    }

                }
                else
                {
                    MqEventLog.LogWarning("Unable to create the HelpDesk ticket, either the session, project or user setting isn't set");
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
        /// Returns true when nothing changed or the save succeeded. Returns false if the settings
        /// are incomplete, if GetInfo returns an empty string, or if anything throws.
        /// </summary>
        public Boolean HandleUpdateHelpDeskTicket(VNAction actTemp, VNDataStore actionsDB, string userName, string password, string sessionInfo, string project)
        {
            try
            {
                IMqRecordsMgr oRecordManager = new MqRecordsMgr();

                int htID = actTemp.TicketID;
                // Only the first two fields are read, by position, so their order here fixes which
                // column is the state and which is the owner.
                var ticketInfoParams = "nStateID;nUserID;dLastUpdateDate;dUpdateTime";
                bool blnTicketChange = false;
                bool blnReturn = false;

                if (userName != "" && sessionInfo != "" && project != "")
                {
                    var htInfo = oRecordManager.GetInfo(htID, ticketInfoParams, project, userName, password);

                    if (htInfo != "")
                    {
                        MqXMLHelper oXMLHelper = new MqXMLHelper();

                        var htInfoRSO = oXMLHelper.XMLStringToRecordset(htInfo);

                        // With no row, nothing is compared and the method reports success without
                        // saving.
                        if (!htInfoRSO.EOF)
                        {
                            // Both values are checked independently, so a change of owner alone
                            // still triggers a save.
                            if (actTemp.TicketState != MqCenUtils.IfNull(htInfoRSO.Fields[0]))
                            {
                                actTemp.TicketState = MqCenUtils.IfNull(htInfoRSO.Fields[0]);
                                blnTicketChange = true;
                            }

                            if (actTemp.TicketOwner != MqCenUtils.IfNull(htInfoRSO.Fields[1]))
                            {
                                actTemp.TicketOwner = MqCenUtils.IfNull(htInfoRSO.Fields[1]);
                                blnTicketChange = true;
                            }
                        }

                        MqCenUtils.CloseRecordsetADO(htInfoRSO);

                        if (blnTicketChange)
                        {
                            // Checked only after a change, so a ticket already seen closed is not
                            // re-saved on later polls while it stays unchanged.
                            if (actTemp.TicketState == Constants.HD_CLOSED_STATE_VALUE)
                            {
                                actTemp.ExecStatus = VNAction.ExecutionStatus.Success;
                                actTemp.ExecEnd = DateTime.Now;
                            }

                            blnReturn = actTemp.Save(actionsDB.MQDataStore);
                        }
                        else
                        {
                            // An unchanged ticket counts as success without touching the store.
                            blnReturn = true;
                        }
                    }
                }
                else
                {
                    MqEventLog.LogWarning("Unable to update the HelpDesk ticket, either the session, project or user setting isn't set");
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
