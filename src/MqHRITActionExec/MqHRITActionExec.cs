/*
 * Runs scheduled on- and off-boarding actions in one ordered pass, and lets outside callers queue
 * actions for an employee or an asset. ExecuteActions first reads connection settings, marks
 * employees whose end date has passed as terminated and queues deprovisioning for them, handles
 * expired assets and pending asset requests, and then loads the action collection. It then
 * refreshes executing actions, starts waiting actions whose predecessor has completed, and finally
 * moves assets to provisioned or inactive once their actions are done. The instance field of
 * terminated employee IDs carries state between SetStatusForTerminatedEmployeeJobs and
 * GetRecentlyTerminatedEmployees, so the first must run before the second.
 */
#pragma warning disable 1591

using MqCenCore;
using MqCenX20;
using MqDBTools404;
using MqUtilsNET;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VNDBUtils;

namespace MqHRITActionExec
{
    /// <summary>
    /// Handles the starting of actions which were scheduled by census. 
    /// Types of actions that this module handles: Shell Command, HelpDesk Tickets, Change Management Tickets, Approvals
    /// </summary>
	[ComVisible(true)]
    public class MqHRITActionExec : IMqHRITActionExec
    {
        private const string ACTIONS_PROJECT_NAME = "Actions";
        private const int USERS_PROJECT_ID = 8;
        /// <summary>
        /// Project ID that must exist in the session before SetResourceProvisionedStatus changes
        /// any asset status.
        /// </summary>
        private const int RESOURCE_PROJECT_ID = 15;

        /// <summary>
        /// The employees that this run marked terminated.
        /// </summary>
        private int[] _terminatedEmpIds = new int[0];

        /// <summary>
        /// Constructor
        /// </summary>
        public MqHRITActionExec()
        {
        }
        #region IMqHRITActionExec Members

        /// <summary>
        /// COM entry point: wraps the Census app in a session object and runs the full
        /// ExecuteActions pass.
        /// </summary>
        public void PerformActions(CMqProject actionsMqProject, IMqCenApp cenApp)
        {
            ExecuteActions(new MqCensusSessionCore(cenApp));
        }

        /// <summary>
        /// Executes actions from census. HRIT calls this method in order to process actions and their state.
        /// </summary>
        /// <param name="session">the Census Session object</param>
        [ComVisible(false)]
        public void ExecuteActions(MqCensusSessionCore session)
        {
            // One try covers the whole pass, so an exception that escapes a step is logged and
            // every later step is skipped until the next run. Most steps catch their own errors,
            // but GetConnectionSettings rethrows, so a settings failure ends the run here.
            try
            {
                MqEventLog.LogInformation("ExecuteActions, Start");

                // Every data store used below comes from the Actions project, except the users
                // store taken from the session itself.
                VNProject actionsMqProject = session.Projects.Get(VNProject.ProjTemplate.Actions);
                MqActionCol actions = new MqActionCol();

                string userName = "";
                string password = "";
                string sessionInfo = "";
                string hdProject = "";
                string cmProject = "";

                MqEventLog.LogInformation("Call Get Connection Settings");
                // Fills the five locals through ref parameters; if a setting is missing, its value
                // is whatever the configuration manager returns for it, and the ticket and command
                // handlers receive that value.
                GetConnectionSettings(session, ref sessionInfo, ref hdProject, ref cmProject, ref userName, ref password);

                // The password is left out of this log line on purpose, while the other settings
                // are logged for diagnosis.
                MqEventLog.LogInformation("GetConnectionSettings: " + sessionInfo + ", " + hdProject + ", " + userName);

                //check actions project
                CheckForNewlyTerminatedEmployees(actionsMqProject.DataStore(VNDataStore.DataStoreType.Action), actionsMqProject.DataStore(VNDataStore.DataStoreType.Work), session.DataStore(VNDataStore.DataStoreType.users), session);
                //Check on expired assets
                ExpiredAssets ea = new ExpiredAssets();
                // Runs after the termination check, so assets of employees terminated in this pass
                // are already queued before expired assets are handled.
                ea.TriggerActions( session );

                //Check asset requests in progress
                MqEventLog.LogInformation("Call Handle Action Request Assets");
                VNAssetMgr assetMgr = new VNAssetMgr();
                // Handled before the action collection is loaded, so actions created from asset
                // requests here can be part of the load below.
                assetMgr.HandlePendingRequests(session);

                //handles pending actions
                MqEventLog.LogInformation("Call Load of Actions");
                // Loaded once and shared by the update and start steps, so both steps work from
                // the same snapshot of action states.
                actions.Load("", actionsMqProject.DataStore(VNDataStore.DataStoreType.Work), actionsMqProject.DataStore(VNDataStore.DataStoreType.users));

                //check status of actions that are active
                MqEventLog.LogInformation("Call Update Active Actions");
                // Runs before StartNextActions so ticket and approval updates are applied first,
                // and actions whose predecessor finishes can be picked up by the start step.
                UpdateActiveActions(actions, actionsMqProject.DataStore(VNDataStore.DataStoreType.Work), actionsMqProject, userName, password, sessionInfo, hdProject, cmProject, session);

                //start actions waiting to be executed that no longer have previous actions
                MqEventLog.LogInformation("Call Start Next Actions");
                // Runs after UpdateActiveActions so that actions waiting on a predecessor are
                // judged after the refresh step.
                StartNextActions(session, actions, actionsMqProject.DataStore(VNDataStore.DataStoreType.Work), actionsMqProject, userName, password, sessionInfo, hdProject, cmProject);

                //Set System Assets to provisioned if all action statuses are terminated and there are no pending statuses
                MqEventLog.LogInformation("Call Set Assets Provisioned Status");
                // An employee ID of 0 means no per-employee filter, so every qualifying asset is
                // checked, not only those of one employee.
                SetResourceProvisionedStatus(session, actionsMqProject.DataStore(VNDataStore.DataStoreType.Action), actionsMqProject.DataStore(VNDataStore.DataStoreType.Work), actionEventType.provisioning, 0);

                //Set System Assets to deprovisioned if all action statuses are terminated and there are no pending statuses
                MqEventLog.LogInformation("Call Set Assets De-provisioned Status");
                // Same sweep in deprovisioning mode; it covers assets whose actions finished on
                // earlier runs, and not only employees terminated in this pass.
                SetResourceProvisionedStatus(session, actionsMqProject.DataStore(VNDataStore.DataStoreType.Action), actionsMqProject.DataStore(VNDataStore.DataStoreType.Work), actionEventType.deprovisioning, 0);
                    
                MqEventLog.LogInformation("ExecuteActions End");
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
            }
        }

        /// <summary>
        /// Called by external system (HRIS) to create actions for a newly provisioned resource
        /// </summary>
        /// <param name="resourcesDat"></param>
        /// <param name="actionsDat"></param>
		/// <param name="employeeID"></param>
		/// <param name="type"></param>
        /// <param name="cenApp"></param>
        [ComVisible(true)]
        public void AddActionsToBeExecuted(CMqDataStore resourcesDat, CMqDataStore actionsDat, int employeeID, actionEventType type, IMqCenApp cenApp)
        {
            // The caller's exceptions are never rethrown; any failure is only logged.
            try
            {
                MqEventLog.LogInformation("In AddActionsToBeExecuted");
                // With either store null, the call quietly does nothing.
                if (resourcesDat != null && actionsDat != null)
                {
                    VNDataStore resDB = new VNDataStore(resourcesDat);
                    VNDataStore actDB = new VNDataStore(actionsDat);
                    MqCensusSessionCore session = new MqCensusSessionCore(cenApp);
                    // Wraps the COM data stores and app in the .NET types and hands off to the
                    // private overload, which looks up the employee's actions of this event type
                    // and queues them.
                    AddActionsToBeExecuted(resDB, actDB, employeeID, type, session);

                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Called by an external system to create perform on-/off-boarding actions for a user's asset
        /// </summary>
        /// <param name="resourcesDat"></param>
        /// <param name="actionsDat"></param>
        /// <param name="resourceID"></param>
        /// <param name="resourceStatus"></param>
        /// <param name="type"></param>
        /// <param name="cenApp"></param>
        [ComVisible(true)]
        public void AddActionsToBeExecutedByResource(CMqDataStore resourcesDat, CMqDataStore actionsDat, int resourceID, int resourceStatus, actionEventType type, IMqCenApp cenApp)
        {
            // Queues the actions defined for one asset and status through ExecutableActions; the
            // two data store arguments are not read on this path.
            try
            {
                MqCensusSessionCore session = new MqCensusSessionCore(cenApp);
                ExecutableActions execActions = new ExecutableActions(session);
                execActions.AddToBeExecuted(resourceID, resourceStatus, type);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }
        #endregion

        /// <summary>
        /// Shared by the public overload and the termination check: finds every action row for the
        /// employee and event type and queues them as one batch.
        /// </summary>
        private void AddActionsToBeExecuted(VNDataStore resourcesDat, VNDataStore actionsDat, int employeeID, actionEventType type, MqCensusSessionCore session)
        {
            try
            {
                MqEventLog.LogInformation("In AddActionsToBeExecuted");
                if (resourcesDat != null && actionsDat != null)
                {
                    // Null here means the lookup failed and was logged in GetActionIDs; an empty
                    // array means the employee simply has no actions of this type.
                    int[] actionIDs = GetActionIDs(employeeID, type, actionsDat);
                    // The null-coalescing keeps the log line from throwing when the lookup failed.
                    MqEventLog.LogInformation("actionIDs=" + string.Join(",", actionIDs ?? new int[0]));
                    if (actionIDs != null)
                    {
                        ExecutableActions execActions = new ExecutableActions(session);
                        execActions.AddToBeExecuted(actionIDs);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Receives the Action store as resourcesDat and the Work store as actionsDat from
        /// ExecuteActions. The users store is used for all job and employee queries.
        /// </summary>
        private void CheckForNewlyTerminatedEmployees(VNDataStore resourcesDat, VNDataStore actionsDat, VNDataStore usersDB, MqCensusSessionCore session)
        {
            try
            {
                MqEventLog.LogInformation("In CheckForNewlyTerminatedEmployees");

                // Must run first: it marks overdue rows as terminated and fills the ID field that
                // the next query reads.
                SetStatusForTerminatedEmployeeJobs(session, usersDB);

                // Reads back only the rows marked in this pass, so employees terminated on earlier
                // runs are not deprovisioned again.
                DataSet ds = GetRecentlyTerminatedEmployees(usersDB, session);
                if (ds != null)
                {
                    foreach (DataRow empRow in ds.Tables[0].Rows)
                    {
                        // End date and end time are stored in separate columns and merged into one
                        // moment before comparing with now.
                        DateTime terminationDate = MqCenUtils.MergeDateAndTime(VNDataRow.GetD(empRow, "End_Date"), VNDataRow.GetD(empRow, "End_Time"));
                        // A positive span means the end moment lies in the past, e.g. an end time
                        // 90 minutes ago gives 5400 seconds and the employee is handled. An end
                        // moment still ahead gives a negative span and the row is skipped.
                        TimeSpan ts = DateTime.Now.Subtract(terminationDate);
                        //Only trigger assets where the termination date has already passed.
                        if (ts.TotalSeconds > 0)
                        {
                            int empID = VNDataRow.GetL(empRow, "nID");
                            // If the same employee still has a non-terminated row, only this job's
                            // resources are removed. Otherwise the whole employee is
                            // deprovisioned.
                            if (EmployeeHasActiveJobs(empID, usersDB, session))
                            {
                                int jobPosition = VNDataRow.GetL(empRow, "Job_Position");
                                // Resources linked through the ended job position are always
                                // dropped, even if another active row has the same position.
                                TerminateJobResources(resourcesDat, actionsDat, empID, jobPosition, session);

                                string[] fieldNames = new string[] { "Job_Title", "Department", "Unit" };

                                // Each of the three role columns is checked separately. A role
                                // value shared with a remaining active row keeps its resources,
                                // and a role unique to the ended job loses them.
                                for (int i = fieldNames.GetLowerBound(0); i <= fieldNames.GetUpperBound(0); i++)
                                {
                                    int fieldRoleID = VNDataRow.GetL(empRow, fieldNames[i]);
                                    if (!EmployeeHasOtherJobsSameRole(empID, fieldRoleID, fieldNames[i], usersDB, session))
                                    {
                                        TerminateJobResources(resourcesDat, actionsDat, empID, fieldRoleID, session);
                                    }
                                }
                            }
                            else
                            {
                                // No active jobs remain: every deprovisioning action for the
                                // employee is queued, and then the user account is terminated.
                                AddActionsToBeExecuted(resourcesDat, actionsDat, empID, actionEventType.deprovisioning, session);
                                UserAccount usrAccount = new UserAccount(session, empID);
                                usrAccount.Terminate();
                            }

                            // Restricted to this employee, so their assets whose deprovisioning
                            // actions are already complete become inactive without waiting for the
                            // global sweep.
                            SetResourceProvisionedStatus(session, resourcesDat, actionsDat, actionEventType.deprovisioning, empID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Marks each job row whose end moment has passed and that is not yet terminated. The IDs
        /// it marks are kept in the instance field for GetRecentlyTerminatedEmployees.
        /// </summary>
        private bool SetStatusForTerminatedEmployeeJobs(MqCensusSessionCore session, VNDataStore usersDB)
        {
            try
            {
                MqEventLog.LogInformation("In SetStatusForTerminatedEmployeeJobs");
                MqCenInt.IMqSQLWhereHelper objSQLWhereHelper = new MqSQL10.CMqSQLWhereHelper();

                // Date and time are formatted separately, with different format codes, to match
                // the provider's SQL syntax for the End_Date and End_Time columns.
                string dateStr = objSQLWhereHelper.FormatValue(DateTime.Now.ToString(), 8, usersDB.ProviderType, false);
                string timeStr = objSQLWhereHelper.FormatValue(DateTime.Now.ToString(), 101, usersDB.ProviderType, false);
                string tableName = GetJobTable(session);

                // If the date can't be formatted, nothing is marked and the field keeps the IDs it
                // already held.
                if (dateStr != "")
                {
                    // A row qualifies if it ended on an earlier day, or earlier today at a time
                    // before now. A null status counts as not terminated, since a plain <>
                    // comparison would skip nulls.
                    string sql = "SELECT [nID] FROM [" + tableName + "] WHERE ([End_Date] < " + dateStr + " OR ([End_Date] = " + dateStr +
                        " AND [End_Time] < " + timeStr + ")) AND ([Employment_Status] <> " + (int)TerminationStatus.Terminated + " OR [Employment_Status] IS NULL)";

                    MqEventLog.LogInformation("sql=" + sql);
                    int[] empIds = usersDB.Execute_GetIDs(sql);
                    // Stored before the update, so the follow-up query sees the same set that is
                    // being marked here.
                    _terminatedEmpIds = empIds;

                    FieldValueCollection fvColl = new FieldValueCollection(session.Projects.GetUsersProject());
                    fvColl.Add(UserAccount.DtsFields.EmploymentStatus, (int)TerminationStatus.Terminated);
                    // The status change goes through the users project records rather than a
                    // direct SQL update, and it applies to the IDs selected above.
                    session.Projects.GetUsersProject().Records.Update(empIds, fvColl);
                }

                // Returns true even when no rows matched or the date string was empty; false only
                // after an exception.
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Returns the job details of the rows marked in this pass, or null after logging if the
        /// query or list building fails.
        /// </summary>
        private DataSet GetRecentlyTerminatedEmployees(VNDataStore usersDB, MqCensusSessionCore session)
        {
            try
            {
                string tableName = GetJobTable(session);
                // DefaultIfEmpty(0) turns an empty list into "IN (0)", so the SQL stays valid and
                // matches only a row whose nID is 0. A null field makes the join throw, and the
                // method then returns null.
                string sql = "SELECT [nID], [Job_Position], [Job_Title], [Department], [Unit], [End_Date], [End_Time] " +
                    "FROM [" + tableName + "] WHERE [Employment_Status]=" + (int)TerminationStatus.Terminated + " AND [nID] IN (" + string.Join(",", _terminatedEmpIds.DefaultIfEmpty(0)) + ")";
                DataSet ds = usersDB.ExecuteQuery(sql);
                return ds;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return null;
            }
        }

        /// <summary>
        /// Returns the IDs of action rows for the employee and event type, an empty array if there
        /// are none, or null if the query failed.
        /// </summary>
        private int[] GetActionIDs(int employeeID, actionEventType type, VNDataStore actionsDat)
        {
            int[] actionIDs = null;
            try
            {
                MqEventLog.LogInformation("In GetActionIDs for " + employeeID);
                // The event type enum is compared as its integer value in the Event_Type column.
                string sqlActions = "SELECT [nID] FROM [tblDts] WHERE [Event_Type]=" + (int)type + " AND [Employee_ID] = " + employeeID;
                MqEventLog.LogInformation("sql=" + sqlActions);
                actionIDs = actionsDat.Execute_GetIDs(sqlActions);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
            return actionIDs;
        }

        /// <summary>
        /// Called by actions needing updating (those in the process of being started or who were started already) 
        /// </summary>
        /// <param name="actions">Actions to be updated</param>
        /// <param name="actionsDB">Datastore accessible actions table</param>
        /// <param name="project">the actions project in census</param>
        /// <param name="userName">The census user name for executing system requests/actions</param>
        /// <param name="password">The census password for the user</param>
        /// <param name="sessionInfo">The census session information</param>
        /// <param name="hdProject">the help desk project in census</param>
        /// <param name="cmProject">the change management project in census</param>
        /// <param name="session">the census session</param>
        private void UpdateActiveActions(MqActionCol actions, VNDataStore actionsDB, VNProject project, string userName, string password, string sessionInfo, string hdProject, string cmProject, MqCensusSessionCore session)
        {
            // A single try surrounds the loop, so an exception from one action's handler stops
            // updates for all actions after it in the collection.
            try
            {
                MqEventLog.LogInformation("In UpdateActiveActions");

                foreach (VNAction actTemp in actions)
                {
                    // Only actions already executing are refreshed; waiting and completed actions
                    // are left to StartNextActions or ignored.
                    if (actTemp.ExecStatus == VNAction.ExecutionStatus.Executing)
                    {
                        switch (actTemp.ActionType)
                        {
                            case (int)VNAction.ActionTypeConstants.HelpDesk:
                                // A ticket ID of 0 or less means no ticket was created yet, so
                                // there is nothing to poll.
                                if (actTemp.TicketID > 0)
                                {
                                    MqHDTicket ticket = new MqHDTicket();
                                    ticket.HandleUpdateHelpDeskTicket(actTemp, actionsDB, userName, password, sessionInfo, hdProject);
                                }
                                break;

                            case (int)VNAction.ActionTypeConstants.ChangeManagement:
                                if (actTemp.TicketID > 0)
                                {
                                    MqCMTicket cmTicket = new MqCMTicket();
                                    // The change-management handler takes the raw data store,
                                    // while the help-desk handler above gets the wrapper.
                                    cmTicket.HandleUpdateChangeMgmtTicket(actTemp, actionsDB.MQDataStore, userName, password, sessionInfo, cmProject);
                                }
                                break;

                            // Action types without a case here, such as commands, e-mail and
                            // Active Directory tasks, get no update step.
                            case (int)VNAction.ActionTypeConstants.ManualActivity:
                                {
                                    MqManual manAction = new MqManual();
                                    manAction.HandleActionUpdated(actTemp, actionsDB, project);
                                    break;
                                }

                            case (int)VNAction.ActionTypeConstants.Approval:
                                {
                                    MqApproval approval = new MqApproval();
                                    // The project is passed by ref, so the approval handler may
                                    // replace the project reference for the rest of this loop.
                                    approval.HandleApprovalUpdated(actTemp, actionsDB, ref project, session);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Starts actions in the waiting state
        /// </summary>
        /// <param name="session">the Census Session object</param>
        /// <param name="actions">the actions to starting in the waiting state</param>
        /// <param name="actionsDB">Datastore accessible actions table</param>
        /// <param name="project">Actions project in census</param>
        /// <param name="userName">The census user name for executing system requests/actions</param>
        /// <param name="password">The census password for the user</param>
        /// <param name="sessionInfo">The census session information</param>
        /// <param name="hdProject">the help desk project in census</param>
        /// <param name="cmProject">the change management project in census</param>
        private bool StartNextActions(MqCensusSessionCore session, MqActionCol actions, VNDataStore actionsDB, VNProject project, string userName, string password, string sessionInfo, string hdProject, string cmProject)
        {
            try
            {
                // The execution mode comes from the system settings as an integer and is cast
                // straight to the enum.
                ExecutableActions.ExecuteMode execMode = (ExecutableActions.ExecuteMode)session.Settings.GetSettingValueL(ConfigurationItemManager.Setting.ActionEventExeLocEnum);
                if (execMode == ExecutableActions.ExecuteMode.NotSpecified)
                {
                    //not specified, default to real execution
                    execMode = ExecutableActions.ExecuteMode.RealExecution;
                }

                foreach (VNAction actTemp in actions)
                {
                    // Also skips null entries, since "is" is false for null.
                    if (actTemp is VNAction)
                    {
                        // First case: an action with no predecessor (PrevAction 0) starts once it
                        // is waiting and its earliest start time has passed.
                        if (actTemp.PrevAction == 0 && actTemp.ExecStatus == VNAction.ExecutionStatus.Waiting && actTemp.EarliestStartDate <= DateTime.Now)
                        {
                            StartAction(session.CenSessionApp, actTemp, actionsDB.MQDataStore, project.MqProject, userName, password, sessionInfo, hdProject, cmProject, execMode);
                        }
                        else if ((actTemp.ExecStatus == VNAction.ExecutionStatus.Waiting) && actions.Exists(actTemp.PrevAction)
                            && actions.Item(actTemp.PrevAction).ExecStatus == VNAction.ExecutionStatus.Completed && actTemp.EarliestStartDate <= DateTime.Now)
                        {
                            StartAction(session.CenSessionApp, actTemp, actionsDB.MQDataStore, project.MqProject, userName, password, sessionInfo, hdProject, cmProject, execMode);
                        }
                    }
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
        /// Handles starting of an individual action in the waiting state
        /// </summary>
        /// <param name="cenApp">the Census app object</param>
        /// <param name="actTemp">the individual action to start</param>
        /// <param name="actionsDB">Datastore accessible actions table</param>
        /// <param name="project">Actions project in census</param>
        /// <param name="userName">The census user name for executing system requests/actions</param>
        /// <param name="password">The census password for the user</param>
        /// <param name="sessionInfo">The census session information</param>
        /// <param name="hdProject">the help desk project in census</param>
        /// <param name="cmProject">the change management project in census</param>
        /// <param name="execMode">the execution mode (defined in Census System Settings page)</param>
        private bool StartAction(IMqCenApp cenApp, VNAction actTemp, CMqDataStore actionsDB, CMqProject project, string userName, string password, string sessionInfo, string hdProject, string cmProject, ExecutableActions.ExecuteMode execMode)
        {
            // Returns the handler's result, or false for an unknown action type, an existing
            // ticket, or an exception.
            try
            {
                bool retVal = false;

                MqEventLog.LogInformation("Action #" + actTemp.ID + " (Type " + actTemp.ActionType + ")");

                switch (actTemp.ActionType)
                {
                    case (int)VNAction.ActionTypeConstants.HelpDesk:
                        // Only creates a ticket if none exists yet, so a run that reaches a
                        // help-desk action a second time does not open a duplicate.
                        if (actTemp.TicketID <= 0)
                        {
                            MqHDTicket ticket = new MqHDTicket();
                            retVal = ticket.HandleCreateHelpDeskTicket(cenApp, actTemp, actionsDB, project, userName, password, sessionInfo, hdProject, execMode);
                        }
                        break;

                    case (int)VNAction.ActionTypeConstants.ChangeManagement:
                        // Same check for change-management tickets.
                        if (actTemp.TicketID <= 0)
                        {
                            MqCMTicket cmTicket = new MqCMTicket();
                            retVal = cmTicket.HandleCreateChangeMgmtTicket(cenApp, actTemp, actionsDB, project, userName, password, sessionInfo, cmProject, execMode);
                        }
                        break;

                    case (int)VNAction.ActionTypeConstants.RunCommand:
                        {
                            MqCommand cmd = new MqCommand();
                            retVal = cmd.HandleRunCommand(cenApp, project, actTemp, actionsDB, execMode);
                            break;
                        }
                    case (int)VNAction.ActionTypeConstants.SendEmail:
                        {
                            MqEmail email = new MqEmail();
                            retVal = email.HandleSendEmail(cenApp, project, actTemp, actionsDB, execMode);
                            break;
                        }
                    case (int)VNAction.ActionTypeConstants.ManualActivity:
                        {
                            MqManual manAction = new MqManual();
                            retVal = manAction.HandleStartManualAction(cenApp, actTemp, actionsDB, project, execMode);
                            break;
                        }
                    case (int)VNAction.ActionTypeConstants.Approval:
                        {
                            MqApproval approval = new MqApproval();
                            retVal = approval.HandleStartApprovalAction(cenApp, actTemp, actionsDB, project, execMode);
                            break;
                        }
                    case (int)VNAction.ActionTypeConstants.ActiveDirectory:
                        {
                            MqActiveDirectory ad = new MqActiveDirectory();
                            retVal = ad.HandleADTask(cenApp, project, actTemp, actionsDB, execMode);
                            break;
                        }
                }

                return retVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }
        /// <summary>
        /// Reads connection details from the configuration and fails hard: unlike the other
        /// helpers, it rethrows after logging.
        /// </summary>
        private void GetConnectionSettings(MqCensusSessionCore session, ref string sessionInfo, ref string hdProject, ref string cmProject, ref string userName, ref string password)
        {
            try
            {
                ConfigurationItemManager cim = new ConfigurationItemManager(session);
                sessionInfo = cim.GetSettingValue(ConfigurationItemManager.Setting.CensusSessionFolder);
                // The session file name is only appended to a configured folder. An empty folder
                // stays empty instead of becoming a bare file name.
                if (sessionInfo != "")
                {
                    sessionInfo = Path.Combine(sessionInfo, "censession.xml");
                }
                hdProject = cim.GetSettingValue(ConfigurationItemManager.Setting.HelpDeskProject);
                cmProject = cim.GetSettingValue(ConfigurationItemManager.Setting.ChangeMgmtProject);
                userName = cim.GetSettingValue(ConfigurationItemManager.Setting.UserNameForExecutingSystemRequests);
                password = cim.GetSettingValue(ConfigurationItemManager.Setting.PasswordForUser);
            }
            catch (Exception Ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(Ex));
            }
        }

        /// <summary>
        /// Sets assets to provisioned (4) or inactive once their actions are done. empID 0 covers
        /// every employee; a positive value limits the query to that employee's assets.
        /// </summary>
        private bool SetResourceProvisionedStatus(MqCensusSessionCore session, VNDataStore resDatDB, VNDataStore actDatDB, actionEventType type, int empID)
        {
            const int STATUS_PROVISIONED = 4;
            try
            {
                MqEventLog.LogInformation("In SetResourceProvisionedStatus, type=" + type);

                int newStatus = STATUS_PROVISIONED;

                // Provisioning candidates are assets not already provisioned, inactive or in
                // status 9, including those with no status at all.
                string statusWhereClause = "(([Status] NOT IN (" + newStatus + ", " + (int)Asset.AssetStatus.inactive + ", 9)) OR [Status] IS NULL)";
                if (type == actionEventType.deprovisioning)
                {
                    //try to deprovision
                    newStatus = (int)Asset.AssetStatus.inactive;
                    // Deprovisioning only moves assets whose status is 9 to inactive.
                    statusWhereClause = "([Status]=9)";
                }
                //only set status on assets that are to be shown in Summary
                string sql = "SELECT [tblDts].[nID], [tblActRes].[nActID], [tblEmpRes].[nEmpID] " +
                    "FROM (([tblDts] LEFT JOIN [tblActRes] ON [tblDts].[nID] = [tblActRes].[nResID]) LEFT JOIN [tblEmpRes] ON [tblDts].[nID] = [tblEmpRes].[nResID]) " +
                    "WHERE ((" + statusWhereClause + ") AND [nUsageType] = 1 AND [tShowInSummary]='-1')";
                if (empID > 0)
                {
                    sql += " AND [tblEmpRes].[nEmpID]=" + empID;
                }

                MqEventLog.LogInformation("sql=" + sql);

                DataSet ds = resDatDB.ExecuteQuery(sql);
                // Does nothing unless at least one row came back and the resource project exists.
                if (ds != null && ds.Tables[0].Rows.Count > 0 && session.Projects.Exists(RESOURCE_PROJECT_ID))
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        int resourceID = VNDataRow.GetL(dr, "nID");
                        int employeeID = VNDataRow.GetL(dr, "nEmpID");

                        MqApproval appr = new MqApproval();
                        // Deprovisioning skips the approval check. Provisioning waits until all
                        // hiring approvals for the asset's employee are complete.
                        if (type != actionEventType.provisioning || appr.AllHiringApprovalActionsAreComplete(employeeID, actDatDB))
                        {
                            Asset asset = new Asset(session.Projects.Get(VNProject.ProjTemplate.Assets), resourceID);

                            // Assets with no linked action change status at once.
                            if (dr["nActID"] == null || dr["nActID"] == DBNull.Value)
                            {
                                MqEventLog.LogInformation("No actions for asset id:" + resourceID);
                                asset.SetProvisioningStatus(newStatus);
                            }
                            else
                            {
                                MqEventLog.LogInformation("There are actions for asset id:" + resourceID);
                                // Status 0 is passed as the resource status for the defined-action
                                // lookup in both modes.
                                if (ActionsAreTerminatedForResource(resourceID, actDatDB, 0, session))
                                {
                                    MqEventLog.LogInformation("All actions for " + resourceID + " are terminated");
                                    asset.SetProvisioningStatus(newStatus);
                                }
                            }
                        }
                    }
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
        /// Returns true when the asset has no defined actions or none of its defined actions has an
        /// unfinished execution row. Returns false if the ID lookup returns null or the query
        /// fails.
        /// </summary>
        private bool ActionsAreTerminatedForResource(int resourceID, VNDataStore actionsDat, int resourceStatus, MqCensusSessionCore session)
        {
            string sql = "";
            try
            {
                bool retVal = false;
                Asset asset = new Asset(session.Projects.Get(VNProject.ProjTemplate.Assets), resourceID);

                int[] actionIDs = asset.GetDefinedActionIDs(resourceStatus);
                if (actionIDs != null)
                {
                    string actionIDsStr = string.Join(",", actionIDs);
                    MqEventLog.LogInformation("actionIDs for " + resourceID + "=" + actionIDsStr);
                    if (actionIDsStr != "")
                    {
                        // Counts execution rows of those actions that are not completed. E.g.
                        // actions 12 and 15, with 15 still executing, give a count of 1 and the
                        // result is false.
                        sql = "SELECT Count([nActionID]) FROM [tblActionExec] WHERE [nActionID] IN(" + actionIDsStr + ")" +
                            " AND [nStatus]<>" + (int)VNAction.ExecutionStatus.Completed;
                        retVal = MqCenUtils.IfNullL(actionsDat.ExecuteScalar(sql)) == 0;
                    }
                    else
                    {
                        // An empty ID list means there is nothing to wait for, so the asset counts
                        // as done.
                        retVal = true; //no actions to be executed
                    }
                }

                return retVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError("SQL:" + sql);
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// True if at least one row with this nID has a null or non-terminated status; errors
        /// return false, which sends the caller down the full-termination path.
        /// </summary>
        private bool EmployeeHasActiveJobs(int employeeID, VNDataStore usersDB, MqCensusSessionCore session)
        {
            try
            {
                bool retVal = false;
                string tableName = GetJobTable(session);

                // Rows marked terminated earlier in this pass no longer count as active.
                string sql = "SELECT * FROM [" + tableName + "] WHERE [nID]=" + employeeID + " AND ([Employment_Status] IS NULL OR [Employment_Status] <> " + (int)TerminationStatus.Terminated + ")";

                DataSet ds = usersDB.ExecuteQuery(sql);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    retVal = true;
                }

                return retVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Queues deprovisioning for each asset linked to the employee through this role or job ID,
        /// with inactive as the target status.
        /// </summary>
        private bool TerminateJobResources(VNDataStore resourcesDat, VNDataStore actionsDat, int empID, int jobID, MqCensusSessionCore session)
        {
            try
            {
                string sql = "SELECT [nResID] FROM [tblEmpRes] WHERE [nEmpID]=" + empID + " AND nRoleID = " + jobID;
                int[] assetIDs = resourcesDat.Execute_GetIDs(sql);
                // A null ID list from a failed query is skipped, and the method still returns
                // true.
                if (assetIDs != null)
                {
                    foreach (int assetID in assetIDs)
                    {
                        ExecutableActions execActions = new ExecutableActions(session);
                        execActions.AddToBeExecuted(assetID, (int)Asset.AssetStatus.inactive, VNAction.EventTypeEnum.Deprovision);
                    }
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
        /// The role column name is put into the SQL as given, so callers pass one of the fixed job
        /// column names.
        /// </summary>
        private bool EmployeeHasOtherJobsSameRole(int employeeID, int roleID, string roleFieldName, VNDataStore usersDB, MqCensusSessionCore session)
        {
            try
            {
                bool retVal = false;
                string tableName = GetJobTable(session);

                // Matches only non-terminated rows of the same employee that hold the same role
                // value in that column.
                string sql = "SELECT * FROM [" + tableName + "] WHERE [" + roleFieldName + "]=" + roleID + " AND [nID]=" + employeeID + " AND ([Employment_Status] IS NULL OR [Employment_Status]<>" + (int)TerminationStatus.Terminated + ")";

                DataSet ds = usersDB.ExecuteQuery(sql);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    retVal = true;
                }

                return retVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Gets the job table name by checking the app setting, AssignmentBasedSecurityEnforced. 
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private string GetJobTable(MqCensusSessionCore session)
        {
            // The setting decides whether job data is read from the user table or the employment
            // table, and every job query above builds its SQL from this name.
            string assignmentBasedSecuritySetting = new ConfigurationItemManager( session )
                .GetSettingValue( ConfigurationItemManager.Setting.AssignmentBasedSecurityEnforced );

            string tableName = "";
            // Only the exact string "1" selects tblUser; any other value, including empty, selects
            // the employment table.
            if (assignmentBasedSecuritySetting == "1")
            {
                // Employee Assignment is in use
                tableName = "tblUser";
            }
            else
            {
                tableName = "tblUser_Employment";
            }

            return tableName;
        }
    }
}
