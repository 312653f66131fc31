/*
 * Turns an action's Active Directory task into a command line for
 * DirectoryServicesAdapter.Launcher.exe, which is looked up in the same folder as this assembly,
 * then logs the line, runs it, or both. HandleADTask stamps the start time, asks GetCommandLine
 * for the line, resolves macros in it, acts according to the execute mode and saves the action as
 * successful. GetCommandLine picks the launcher verb and arguments from ActionTask and quotes each
 * value through Escape; for a password change it first sets or clears the password on the action's
 * asset.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using MqCenCore;
using MqDBTools404;
using MqUtilsNET;
using MqCenX20;

namespace MqHRITActionExec
{
    internal class MqActiveDirectory
    {
        /// <summary>
        /// Returns what Save returns; an exception from any step, including the one GetCommandLine
        /// rethrows, is logged and gives false without this method saving the action.
        /// </summary>
        public bool HandleADTask(IMqCenApp cenApp, CMqProject actionsProject,
            VNAction actTemp, CMqDataStore actionsDB, ExecutableActions.ExecuteMode execMode)
        {
            try
            {
                actTemp.ExecStart = DateTime.Now;

                string fileName = GetCommandLine(actTemp, actionsProject);

                // A task code with no case yields an empty line; then nothing is logged or run,
                // yet the action is still saved as successful below.
                if (fileName != "")
                {
                    var macroResolver = new MqMacroHelper();
                    // Macros are resolved after the values were escaped, so text that a macro
                    // inserts does not pass through Escape.
                    fileName = macroResolver.ResolveMacros(fileName, false, actTemp.ID, actionsProject, cenApp);

                    // AllLogging both logs and runs, LogOnly only logs, and ExecuteOnly only runs;
                    // any other mode does neither but still reaches the save.
                    if ((execMode == ExecutableActions.ExecuteMode.AllLogging) || (execMode == ExecutableActions.ExecuteMode.LogOnly))
                    {
                        var logFile = new MqLogToFile(cenApp);
                        logFile.LogAction("Running Action " + actTemp.ID + " in log mode - Active Directory action would have been run with " + fileName);
                    }

                    if ((execMode == ExecutableActions.ExecuteMode.AllLogging) || (execMode == ExecutableActions.ExecuteMode.ExecuteOnly))
                    {
                        MqCommand command = new MqCommand();
                        MqEventLog.LogInformation("In HandleADTask, command line="+ fileName + " for Action:"+actTemp.ID);
                        command.RunCommand(fileName);

                    }
                }

                // Status becomes Successful once RunCommand returns without throwing; no result
                // from the command is checked here.
                actTemp.ExecStatus = VNAction.ExecutionStatus.Successful;
                actTemp.ExecEnd = DateTime.Now;
                return actTemp.Save(actionsDB);

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Gets the command line.
        /// </summary>
        private string GetCommandLine(VNAction actTemp, CMqProject project)
        {
            try
            {
                string toReturn = "";
                // The path is quoted and followed by a space, so a folder name with spaces stays
                // one token and the arguments can be appended directly.
                string starter = "\"" + Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DirectoryServicesAdapter.Launcher.exe") + "\" ";
                // Every case has the same shape: a verb switch, /d domain, /u user, task-specific
                // values, /a and /ap for the privileged account, then the fixed tail /l="eventlog"
                // /p="encrypted" /s="ad"; disabling user1 in dom gives "...Launcher.exe" /disable
                // /d="dom" /u="user1" /a="..." /ap="..." followed by that tail.
                switch (actTemp.ActionTask)
                {
                    case Constants.ACTION_TASK_CREATE_ACCOUNT:
                        // The user's password goes through Encrypt() before Escape, while the
                        // privileged password is passed as ADActionInfo holds it.
                        toReturn = starter + "/new " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/ou=\"" + Escape(actTemp.ADActionInfo.OU) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/up=\"" + Escape(actTemp.ADActionInfo.Password.Encrypt()) + "\" " + "/fn=\"" + Escape(actTemp.ADActionInfo.FirstName) + "\" " + "/ln=\"" + Escape(actTemp.ADActionInfo.LastName) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" " + "/hd=\"" + Escape(actTemp.ADActionInfo.HomeDirectory) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_DISABLE_ACCOUNT:
                        toReturn = starter + "/disable " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_DELETE_ACCOUNT:
                        toReturn = starter + "/delete " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_ENABLE_ACCOUNT:
                        toReturn = starter + "/enable " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_ASSIGN_TO_OU:
                        toReturn = starter + "/changeOU " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/ou=\"" + Escape(actTemp.ADActionInfo.OU) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_ADD_TO_GROUP:
                        toReturn = starter + "/addGroup " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/grp=\"" + Escape(actTemp.ADActionInfo.GroupName) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_REMOVE_FROM_GROUP:
                        toReturn = starter + "/remGroup " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/grp=\"" + Escape(actTemp.ADActionInfo.GroupName) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_CHANGE_PWD:
                        // This runs while the line is built, before HandleADTask checks the mode,
                        // so in LogOnly mode the asset's password is still changed or cleared.
                        // Provision sets a new alphanumeric password and saves its encrypted form
                        // on the asset; Deprovision empties it and clears the asset's copy; any
                        // other event type keeps the loaded password.
                        if (actTemp.EventType == (int)ProvActionEvType.Provision)
                        {
                            actTemp.ADActionInfo.Password = PasswordGenerator.GenerateAlphanumeric();
                            // The asset field is set before SavePassword so that the new value is
                            // the one saved.
                            actTemp.Asset.Password = actTemp.ADActionInfo.Password.Encrypt();
                            actTemp.Asset.SavePassword();
                        }
                        else if (actTemp.EventType == (int)ProvActionEvType.Deprovision)
                        {
                            actTemp.ADActionInfo.Password = string.Empty;
                            actTemp.Asset.ClearPassword();
                        }
                        MqEventLog.LogInformation("MqActiveDirectory.GetCommandLine On: ACTION_TASK_CHANGE_PWD", MqEventLog.EventLogLevel.DetailedDebug);
                        // /up carries Encrypt() of whatever password the branch above left, which
                        // for Deprovision is the empty string.
                        toReturn = starter + "/changePass " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/up=\"" + Escape(actTemp.ADActionInfo.Password.Encrypt()) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";

                        break;
                    case Constants.ACTION_TASK_RESET_PWD:
                        toReturn = starter + "/resetPass " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_SET_HOME_DIR:
                        toReturn = starter + "/sethomedirectory " + "/d=\"" + Escape(actTemp.ADActionInfo.Domain) + "\" " + "/u=\"" + Escape(actTemp.ADActionInfo.UserName) + "\" " + "/a=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserName) + "\" " + "/ap=\"" + Escape(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" " + "/hd=\"" + Escape(actTemp.ADActionInfo.HomeDirectory) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                }
                return toReturn;
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown wrapped, so the catch in HandleADTask handles
                // them and returns false.
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Escapes a value for its quoted argument: a quote gets a backslash, and the backslashes before a quote or at the end are doubled.
        /// </summary>
        private static string Escape(string value)
        {
            // Worked cases: a"b becomes a\"b; x\" becomes x\\\" because the backslash before the
            // quote is doubled and the quote is escaped; C:\dir\ becomes C:\dir\\ so the trailing
            // backslash cannot swallow the closing quote; null becomes an empty string. Under the
            // usual Windows argument parsing, each result reads back as the original value.
            return Regex.Replace(Regex.Replace(value ?? "", "(\\\\*)\"", "$1$1\\\""), "(\\\\+)$", "$1$1");
        }
    }
}
