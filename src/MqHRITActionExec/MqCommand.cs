/*
 * Runs a command line configured on an action. Macros in the command are resolved first; then,
 * according to the execution mode, the command is logged to file, executed, or both, and the
 * action is saved as Success. The launch only starts the process and returns, so Success means the
 * process was started, not that it finished or exited cleanly.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using MqCenCore;
using MqCenX20;
using VNDBUtils;
using MqUtilsNET;
using MqDBTools404;

namespace MqHRITActionExec
{
    class MqCommand
    {
        /// <summary>
        /// Returns the result of saving the action, or false if macro resolution, the launch or the
        /// save threw. In Log mode the action is still marked Success and saved.
        /// </summary>
        public Boolean HandleRunCommand(IMqCenApp cenApp, CMqProject actionsProject, VNAction actTemp, CMqDataStore actionsDB, ExecutableActions.ExecuteMode execMode)
        {
            try
            {
                actTemp.ExecStart = DateTime.Now;

                var commandLine = actTemp.Command;
                MqMacroHelper oMacroHelper = new MqMacroHelper();

                commandLine = oMacroHelper.ResolveMacros(commandLine, false, actTemp.ID, actionsProject, cenApp);

                MqEventLog.LogInformation("Running Action ID:" + actTemp.ID + " with Command: " + commandLine);

                if (execMode == ExecutableActions.ExecuteMode.Log || execMode == ExecutableActions.ExecuteMode.LogAndExecute)
                {
                    var log = new MqLogToFile(cenApp);
                    log.LogAction("Running Action " + actTemp.ID + " in log mode - Command would have been executed: " + commandLine);
                }

                if (execMode == ExecutableActions.ExecuteMode.Execute || execMode == ExecutableActions.ExecuteMode.LogAndExecute)
                {
                    RunCommand(commandLine);
                }

                actTemp.ExecStatus = VNAction.ExecutionStatus.Success;
                actTemp.ExecEnd = DateTime.Now;

                return actTemp.Save(actionsDB);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        public void RunCommand(string commandLine)
        {
            try
            {
                //Reference: http://stackoverflow.com/questions/1082532/split-a-command-line-string

                string quotesRegex = "\".*?\"";

                // The lazy pattern matches the shortest span between a pair of double quotes, so
                // only the first quoted segment is found.
                Regex commandArgsSpliter = new Regex(quotesRegex, RegexOptions.IgnoreCase | RegexOptions.Multiline);

                var parts = commandArgsSpliter.Match(commandLine);

                string fileName;
                string arguments;

                // A quoted span is taken as the executable only when it starts the line. For
                // example, "C:\Tools\my app.exe" -v gives fileName C:\Tools\my app.exe and
                // arguments " -v", keeping the leading space.
                if (parts.Success && parts.Index == 0)
                {
                    fileName = parts.Value;
                    arguments = commandLine.Substring(fileName.Length);
                    fileName = fileName.Trim('"');
                }
                else
                {
                    // Otherwise the line is split at the first space only: notepad a.txt b.txt
                    // gives notepad and "a.txt b.txt". A line with no space gives empty arguments.
                    char[] spliter = { ' ' };

                    string[] hold = commandLine.Split(spliter, 2);

                    fileName = hold[0];

                    if (hold.Length > 1)
                    {
                        arguments = hold[1];
                    }
                    else
                    {
                        arguments = string.Empty;
                    }
                }

                MqEventLog.LogInformation("Calling exec on file " + fileName + " with args " + arguments);

                Process p = new Process();

                p.StartInfo.FileName = fileName;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.CreateNoWindow = true;
                // UseShellExecute must be false for RedirectStandardOutput to be allowed.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                p.Start();
                // Output is read asynchronously, and the method returns without waiting for the
                // process to exit.
                p.BeginOutputReadLine();
            }
            catch (Exception ex)
            {
                // The wrapped exception is logged and rethrown, so HandleRunCommand logs it a
                // second time and returns false.
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }
    }
}
