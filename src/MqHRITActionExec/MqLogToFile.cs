/*
 * Appends a timestamped message to a per-day log file in an ActionExecLogs folder, under the
 * Census server location or the assembly folder when the location is empty.
 */
using MqCenCore;
using System;
using System.IO;
using System.Reflection;
using MqUtilsNET;
using MqCenX20;

namespace MqHRITActionExec
{
    class MqLogToFile
    {
        private string mInstallPath = "";

        public MqLogToFile(IMqCenApp cenApp)
        {
            mInstallPath = cenApp.ServerLocation;
        }

        public void LogAction(string msg)
        {
            // Day, month and year are joined with underscores without zero padding, so one file
            // collects each day's messages.
            string fileName = DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + ".log";
            string logFileContent = "";
            string LogFolderPath = mInstallPath;
            if(LogFolderPath=="")
            {
                LogFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            LogFolderPath = Path.Combine( LogFolderPath, "ActionExecLogs" );
            // Creates the log folder on first use so the write below has a directory.
            if ( !Directory.Exists( LogFolderPath ) )
            {
                Directory.CreateDirectory( LogFolderPath );
            }

            LogFolderPath = Path.Combine(LogFolderPath, fileName);
            MqEventLog.LogInformation("Logging to file:" + fileName);
            if (File.Exists(LogFolderPath))
            {
                // Reads the whole file and rewrites it with the new line added, so each call costs
                // time in proportion to the day's log size.
                StreamReader sr = new StreamReader(LogFolderPath);
                logFileContent = sr.ReadToEnd();
                sr.Close();
            }

            logFileContent = logFileContent + Environment.NewLine + DateTime.Now + "   -   " + msg;
            File.WriteAllText(LogFolderPath, logFileContent);
        }
    }
}
