using System;
using System.IO;
using System.Reflection;
using ADODB;
using MqCenCore;
using MqDBTools404;
using MqUtilsNET;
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
    internal class MqActiveDirectory
    {
        public bool HandleADTask(IMqCenApp cenApp, CmqProject actionsProject,
            VNAction actTemp, CMqDataStore actionsDB, ExecutableActions.ExecuteMode execMode)
        {
            try
            {
                actTemp.ExecStart = DateTime.Now;

                string fileName = GetCommandLine(actTemp, actionsProject);

                if (fileName != "")
                {
                    var macroResolver = new MqMacroHelper();
                    fileName = macroResolver.ResolveMacros(fileName, false, actTemp.ID, actionsProject, cenApp);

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
        private string GetCommandLine(VNAction actTemp, CmqProject project)
        {
            try
            {
                string toReturn = "";
                string starter = "\"" + Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DirectoryServicesAdapter.Launcher.exe") + "\" ";
                switch (actTemp.ActionTask)
                {
                    case Constants.ACTION_TASK_CREATE_ACCOUNT:
                        toReturn = starter + "/new " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/ou=\"" + actTemp.ADActionInfo.OU + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/up=\"" + actTemp.ADActionInfo.Password.Encrypt() + "\" " + "/fn=\"" + actTemp.ADActionInfo.FirstName + "\" " + "/ln=\"" + actTemp.ADActionInfo.LastName + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" " + "/hd=\"" + actTemp.ADActionInfo.HomeDirectory + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_DISABLE_ACCOUNT:
                        toReturn = starter + "/disable " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_DELETE_ACCOUNT:
                        toReturn = starter + "/delete " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_ENABLE_ACCOUNT:
                        toReturn = starter + "/enable " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_ASSIGN_TO_OU:
                        toReturn = starter + "/changeOU " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/ou=\"" + actTemp.ADActionInfo.OU + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_ADD_TO_GROUP:
                        toReturn = starter + "/addGroup " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/grp=\"" + actTemp.ADActionInfo.GroupName + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_REMOVE_FROM_GROUP:
                        toReturn = starter + "/remGroup " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/grp=\"" + actTemp.ADActionInfo.GroupName + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_CHANGE_PWD:
                        if (actTemp.EventType == (int)ProvActionEvType.Provision)
                        {
                            actTemp.ADActionInfo.Password = PasswordGenerator.GenerateAlphanumeric();
                            actTemp.Asset.Password = (actTemp.ADActionInfo.Password).Encrypt();
                            actTemp.Asset.SavePassword();
                        }
                        else if (actTemp.EventType == (int)ProvActionEvType.Deprovision)
                        {
                            actTemp.ADActionInfo.Password = string.Empty;
                            actTemp.Asset.ClearPassword();
                        }
                        MqEventLog.LogInformation("MqActiveDirectory.GetCommandLine On: ACTION_TASK_CHANGE_PWD", MqEventLog.EventLogLevel.DetailedDebug, "GetCommandLine", "C:\\V_319\\Main\\Dlls\\MqHRITActionExec\\MqActiveDirectory.cs");
                        toReturn = starter + "/changePass " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/up=\"" + actTemp.ADActionInfo.Password.Encrypt() + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";

                        break;
                    case Constants.ACTION_TASK_RESET_PWD:
                        toReturn = starter + "/resetPass " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                    case Constants.ACTION_TASK_SET_HOME_DIR:
                        toReturn = starter + "/sethomedirectory " + "/d=\"" + actTemp.ADActionInfo.Domain + "\" " + "/u=\"" + actTemp.ADActionInfo.UserName + "\" " + "/a=\"" + actTemp.ADActionInfo.PrivilegedUserName + "\" " + "/ap=\"" + actTemp.ADActionInfo.PrivilegedUserPwd + "\" " + "/hd=\"" + actTemp.ADActionInfo.HomeDirectory + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                }
                return toReturn;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return "";
            }
        }
    }
}
