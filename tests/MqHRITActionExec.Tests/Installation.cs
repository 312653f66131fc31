/*
 * Creates a throwaway installation for each test and wraps the host calls the tests make into the
 * module. The constructor points CENSUS_SERVER_LOCATION at a new temporary folder and creates the
 * app there. Store, Sql and Text open the named database in that folder on every call, while
 * Action, Setting, AddActions and Run seed records and drive the module. Because the environment
 * variable is shared by the whole process, the assembly attribute turns off parallel test runs so
 * one installation cannot redirect another. Dispose deletes the folder and everything in it.
 */
using System;
using System.IO;
using MqCenX20;
using MqDBTools404;
using MqHRITActionExec;
using VNDBUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActionExecTests
{
    /// <summary>
    /// A new installation in a temporary folder, named by CENSUS_SERVER_LOCATION, and the host's calls into the module.
    /// </summary>
    public sealed class Installation : IDisposable
    {
        /// <summary>
        /// Employee id that every Action record is written under and that the tests queue actions
        /// for.
        /// </summary>
        public const int Employee = 7;

        public Installation()
        {
            // The "N" format gives 32 hex digits without dashes, so each installation gets a new
            // folder.
            Folder = Path.Combine(Path.GetTempPath(), "census-" + Guid.NewGuid().ToString("N"));
            // Set before the app is built, so code that reads the variable, such as
            // GetServiceLogonInfoFile, sees this folder.
            Environment.SetEnvironmentVariable("CENSUS_SERVER_LOCATION", Folder);
            App = new MqCenApp(Folder);
        }

        public string Folder { get; private set; }

        public MqCenApp App { get; private set; }

        /// <summary>
        /// Opens a new store on every call; nothing is cached between calls.
        /// </summary>
        public CMqDataStore Store(string database)
        {
            return CMqDataStoreClass.Open(Folder, database);
        }

        /// <summary>
        /// Status relies on this yielding null when no row matches; integer results compare as
        /// long, hence the 1L values in the tests.
        /// </summary>
        public object Sql(string database, string sql)
        {
            return new VNDataStore(Store(database)).ExecuteScalar(sql);
        }

        public string Text(string database, string sql)
        {
            // A NULL result becomes "", which is what the assertions on empty columns expect.
            return MqUtilsNET.MqCenUtils.IfNull(Sql(database, sql));
        }

        public void Setting(string name, object value)
        {
            // INSERT OR REPLACE lets a later call with the same name override an earlier one, as
            // the test that blanks the service user does.
            Sql("Census", "INSERT OR REPLACE INTO tblSettings VALUES ('" + name + "', '" + value + "')");
        }

        /// <summary>Adds an action record of the employee, provisioning unless the columns say otherwise.</summary>
        public void Action(int id, string columns, params object[] values)
        {
            // Example: Action(1, "Action_Type", 5) builds "INSERT INTO tblDts (nID, Employee_ID,
            // Event_Type, Action_Type) VALUES (1, 7, 1, 5)". When the caller names Event_Type, no
            // default is added.
            string provisioning = columns.Contains("Event_Type") ? "" : "1, ";
            Sql("Actions", "INSERT INTO tblDts (nID, Employee_ID, " + (provisioning == "" ? "" : "Event_Type, ") + columns + ") VALUES (" + id + ", " + Employee + ", " + provisioning
                + string.Join(", ", Array.ConvertAll(values, v => v is string ? MqUtilsNET.MqCenUtils.Quote(v) : Convert.ToString(v))) + ")");
        }

        public int Status(int actionID)
        {
            // Gives -1 when the action has no tblActionExec row, that is, when it was never
            // queued.
            return Convert.ToInt32(Sql("Actions", "SELECT nStatus FROM tblActionExec WHERE nActionID=" + actionID) ?? -1);
        }

        public CMqProject Project(object id)
        {
            // OpenProject takes both arguments by ref, so they must be locals.
            bool serverFiles = false;
            return App.OpenProject(ref id, ref serverFiles);
        }

        public void AddActions(int employeeID, actionEventType type)
        {
            new MqHRITActionExec.MqHRITActionExec().AddActionsToBeExecuted(Store("Assets"), Store("Actions"), employeeID, type, App);
        }

        /// <summary>One scheduled pass, which must log no error but the one expected; returns what it logged.</summary>
        public string Run(string expectedError = null)
        {
            // The pass reports to Console.Error, so redirecting it captures the log the assertions
            // check.
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                new MqHRITActionExec.MqHRITActionExec().PerformActions(Project(16), App);
            }
            finally
            {
                // Restored in finally, so a pass that throws does not leave later tests writing
                // into this log.
                Console.SetError(error);
            }
            // With no expected error, any "Error:" fails the test; with one given, that text must
            // appear and other errors are allowed.
            if (expectedError == null)
            {
                Assert.DoesNotContain("Error:", log.ToString());
            }
            else
            {
                Assert.Contains(expectedError, log.ToString());
            }
            return log.ToString();
        }

        public string LogFile()
        {
            // Day, month and year are not zero-padded, so day 5 of month 3 gives a name starting
            // with "5_3_". The method returns "" when that day's log was never written.
            string file = Path.Combine(Folder, "ActionExecLogs", DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public void Dispose()
        {
            // Recursive, so the databases and files the tests create go with the folder.
            Directory.Delete(Folder, true);
        }
    }
}
