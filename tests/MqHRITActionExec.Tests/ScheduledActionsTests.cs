/*
 * These tests drive the module through scheduled PerformActions passes, one action type or rule
 * per test: commands, mail, help desk and change tickets, manual activities, approvals, directory
 * tasks, ordering, start dates, log modes and macros. A typical test seeds an action with
 * Installation.Action, queues it at status 0 with AddActions, runs one or more passes, and checks
 * the queue status together with the side effects. Those effects show up in the databases, the
 * day's log file, the captured error output or the file system. Commands finish after the pass
 * returns, so WaitFor polls for the files they create.
 */
using System;
using System.IO;
using System.Threading;
using MqHRITActionExec;
using MqUtilsNET;
using Xunit;

namespace ActionExecTests
{
    public class ScheduledActionsTests
    {
        /// <summary>
        /// Polls at most 100 times, 50 ms apart, about five seconds in all. It returns quietly on
        /// timeout and leaves the failure to the assertion that follows.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void RunOnAnEmptyInstallationCreatesItAndLogsNoError()
        {
            using (Installation inst = new Installation())
            {
                string log = inst.Run();
                Assert.Contains("ExecuteActions End", log);
                // A pass on an empty folder creates the Actions database.
                Assert.True(File.Exists(Path.Combine(inst.Folder, "Actions.db")));
            }
        }

        [Fact]
        public void RunCommandRunsWithItsMacrosResolvedAndCompletes()
        {
            using (Installation inst = new Installation())
            {
                string target = Path.Combine(inst.Folder, "ran-");
                // The macro resolves to the employee id, so the command creates a file ending in
                // "7".
                inst.Action(1, "Action_Type, Command", 1, "touch " + target + "<MqField:Employee_ID>");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                Assert.Equal(0, inst.Status(1));
                inst.Run();
                // The action reads 2 as soon as the pass ends, while the file may appear later,
                // hence the wait.
                Assert.Equal(2, inst.Status(1));
                WaitFor(() => File.Exists(target + "7"));
                Assert.True(File.Exists(target + "7"));
            }
        }

        [Fact]
        public void CommandThatCannotStartWaitsAndOneWithMuchOutputRunsToItsEnd()
        {
            using (Installation inst = new Installation())
            {
                string target = Path.Combine(inst.Folder, "done");
                // Starting a missing program logs a Win32Exception, and the action stays at 0 to
                // be tried again.
                inst.Action(1, "Action_Type, Command", 1, "no-such-program");
                // Prints 100000 lines before touching the file, so the file only appears if that
                // much output does not stop the process.
                inst.Action(2, "Action_Type, Command", 1, "sh -c \"seq 100000 && touch " + target + "\"");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run("Error: Win32Exception");
                Assert.Equal(0, inst.Status(1));
                Assert.Equal(2, inst.Status(2));
                WaitFor(() => File.Exists(target));
                Assert.True(File.Exists(target));
            }
        }

        [Fact]
        public void SendEmailQueuesTheResolvedMailAndCompletes()
        {
            using (Installation inst = new Installation())
            {
                // The To and Subject fields hold macros; the body is marked as HTML with 1.
                inst.Action(1, "Action_Type, E_mail_From, E_mail_To, E_mail_Cc, E_mail_Subject, E_mail_Body, E_mail_Body_Is_HTML",
                    2, "hr@example.com", "emp<MqField:Employee_ID>@example.com", "it@example.com", "Welcome <MqField:Employee_ID>", "<b>Hello</b>", 1);
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                Assert.Equal(2, inst.Status(1));
                Assert.Equal("hr@example.com|emp7@example.com|it@example.com|Welcome 7|<b>Hello</b>|1",
                    inst.Text("Actions", "SELECT tFrom || '|' || tRecipients || '|' || mCC || '|' || tSubject || '|' || mBodyText || '|' || bHTMLBody FROM tblMailQueue"));
            }
        }

        [Fact]
        public void SendEmailWithoutARecipientWarnsAndWaits()
        {
            using (Installation inst = new Installation())
            {
                // A sender but no recipient.
                inst.Action(1, "Action_Type, E_mail_From", 2, "hr@example.com");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                Assert.Contains("Warning: There must be both a recipient and a sender", inst.Run());
                // The action stays at 0 after the warning, so a later pass can try again.
                Assert.Equal(0, inst.Status(1));
            }
        }

        /// <summary>
        /// Writes the project setting plus the service user, password and session folder that
        /// ticket creation needs; the session folder is the installation itself.
        /// </summary>
        private static void TicketSettings(Installation inst, string projectSetting, string project)
        {
            inst.Setting(projectSetting, project);
            inst.Setting("UserNameForExecutingSystemRequests", "svc");
            inst.Setting("PasswordForUser", "secret");
            inst.Setting("CensusSessionFolder", inst.Folder);
        }

        private static void TicketIsCreatedThenClosed(int actionType, string projectSetting, string project)
        {
            using (Installation inst = new Installation())
            {
                TicketSettings(inst, projectSetting, project);
                // Ticket_Default_Values holds "field=value" pairs separated by ';'. The check
                // below shows field 1 filling tName and field 3 filling mDescription.
                inst.Action(1, "Action_Type, Ticket_Default_Values", actionType, "1=Laptop for <MqField:Employee_ID>;3=New hire");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                // While the ticket is open, the action stays at 1.
                Assert.Equal(1, inst.Status(1));
                int ticket = Convert.ToInt32(inst.Sql("Actions", "SELECT Ticket_ID FROM tblDts WHERE nID=1"));
                Assert.Equal("Laptop for 7|New hire|Open", inst.Text(project, "SELECT tName || '|' || mDescription || '|' || nStateID FROM tblDts WHERE nID=" + ticket));

                // A pass with the ticket still open leaves the action at 1.
                inst.Run();
                Assert.Equal(1, inst.Status(1));
                // Closing the ticket and giving it owner 12 is what lets the next pass complete
                // the action.
                inst.Sql(project, "UPDATE tblDts SET nStateID='Closed', nUserID='12' WHERE nID=" + ticket);
                inst.Run();
                Assert.Equal(2, inst.Status(1));
                // The closing state and owner are copied back onto the action record.
                Assert.Equal("Closed|12", inst.Text("Actions", "SELECT Ticket_State || '|' || Ticket_Owner FROM tblDts WHERE nID=1"));
            }
        }

        [Fact]
        public void HelpDeskTicketIsCreatedAndTheActionCompletesWhenItCloses()
        {
            TicketIsCreatedThenClosed(3, "HelpDeskProject", "HelpDesk");
        }

        [Fact]
        public void ChangeManagementTicketIsCreatedAndTheActionCompletesWhenItCloses()
        {
            TicketIsCreatedThenClosed(4, "ChangeMgmtProject", "ChangeMgmt");
        }

        [Fact]
        public void TicketWithoutItsSettingsWarnsAndCreatesNone()
        {
            using (Installation inst = new Installation())
            {
                TicketSettings(inst, "HelpDeskProject", "HelpDesk");
                // Overrides the service user set just above with an empty value.
                inst.Setting("UserNameForExecutingSystemRequests", "");
                inst.Action(1, "Action_Type, Ticket_Default_Values", 3, "1=Laptop");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                Assert.Contains("Warning: Unable to create the HelpDesk ticket", inst.Run());
                Assert.Equal(0, inst.Status(1));
                // No ticket row is created, and the action stays at 0.
                Assert.Equal(0L, inst.Sql("HelpDesk", "SELECT COUNT(*) FROM tblDts"));
            }
        }

        [Fact]
        public void TicketNotCreatedInLogAndExecuteModeWaits()
        {
            using (Installation inst = new Installation())
            {
                // Mode 3 both logs and runs, as LogAndExecuteModeLogsAndRuns shows.
                inst.Setting("ActionEventExeLocEnum", 3);
                TicketSettings(inst, "ChangeMgmtProject", "ChangeMgmt");
                // Field 999 is not a column of the ticket table, so creating the ticket fails with
                // the expected error.
                inst.Action(1, "Action_Type, Ticket_Default_Values", 4, "1=Laptop;999=x");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run("no column named 999");
                // The log-mode line is written even though creating the ticket failed, and the
                // action stays at 0.
                Assert.Contains("Running Action 1 in log mode", inst.LogFile());
                Assert.Equal(0, inst.Status(1));
            }
        }

        [Fact]
        public void ManualActivityStartsItsRecordAndCompletesWhenTheRecordCloses()
        {
            using (Installation inst = new Installation())
            {
                // The Comments contain ';' and '=', and they must come through whole, unlike
                // Ticket_Default_Values pairs.
                inst.Action(1, "Action_Type, Comments, Summary", 5, "Set up desk; chair=yes for <MqField:Employee_ID>", "Desk");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                Assert.Equal(1, inst.Status(1));
                // The pass sets the record's nStateID to 5 and Action_Started to 1, and resolves
                // the macro in Comments.
                Assert.Equal("5|1|Set up desk; chair=yes for 7|Desk", inst.Text("Actions", "SELECT nStateID || '|' || Action_Started || '|' || Comments || '|' || Summary FROM tblDts WHERE nID=1"));
                inst.Run();
                Assert.Equal(1, inst.Status(1));
                // Setting nStateID to 2 closes the record, and the next pass completes the action.
                inst.Sql("Actions", "UPDATE tblDts SET nStateID=2 WHERE nID=1");
                inst.Run();
                Assert.Equal(2, inst.Status(1));
            }
        }

        [Fact]
        public void ApprovalStartsWithItsVotersResolvedAndCompletesWhenClosed()
        {
            using (Installation inst = new Installation())
            {
                // Voters_ID1 mixes a macro and a literal id; Voters_ID2 keeps its space.
                inst.Action(1, "Action_Type, Voters_ID1, Voters_ID2", 6, "<MqField:Employee_ID>;12", "a b");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                Assert.Equal(1, inst.Status(1));
                // The approval record gets nStateID 14, and Voters_ID3 stays empty.
                Assert.Equal("14|1|7;12|a b|", inst.Text("Actions", "SELECT nStateID || '|' || Action_Started || '|' || Voters_ID1 || '|' || Voters_ID2 || '|' || Voters_ID3 FROM tblDts WHERE nID=1"));
                inst.Sql("Actions", "UPDATE tblDts SET nStateID=2 WHERE nID=1");
                inst.Run();
                Assert.Equal(2, inst.Status(1));
            }
        }

        [Fact]
        public void ActiveDirectoryTaskRunsTheLauncher()
        {
            using (Installation inst = new Installation())
            {
                // The launcher writes its log beside the test binaries. Deleting it first keeps an
                // old file from satisfying the wait.
                string launcherLog = Path.Combine(AppContext.BaseDirectory, "DirectoryServicesAdapter.Launcher.log");
                File.Delete(launcherLog);
                // The first name contains quotes, which appear unchanged in the launcher
                // arguments.
                inst.Action(1, "Action_Type, Action_Task, AD_Domain, AD_Username, AD_OU, AD_First_Name, AD_Last_Name, AD_Password, AD_Home_Directory",
                    7, 1, "corp", "jdoe", "Sales", "John \"Jack\"", "Doe", "pw", "/home/jdoe");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                Assert.Equal(2, inst.Status(1));
                WaitFor(() => File.Exists(launcherLog));
                // The password goes out in its Encrypt form with "/p=encrypted", and these
                // arguments are not quoted, unlike the log-mode lines below.
                Assert.Contains("/new /d=corp /ou=Sales /u=jdoe /up=" + "pw".Encrypt() + " /fn=John \"Jack\" /ln=Doe /a= /ap= /hd=/home/jdoe /l=eventlog /p=encrypted /s=ad", File.ReadAllText(launcherLog));
            }
        }

        /// <summary>
        /// In log mode each task number is written to the log as its command line, with the values
        /// quoted.
        /// </summary>
        [Theory]
        [InlineData(2, "/disable /d=\"corp\" /u=\"jdoe\" /a=")]
        [InlineData(3, "/delete /d=\"corp\" /u=\"jdoe\" /a=")]
        [InlineData(5, "/changeOU /d=\"corp\" /u=\"jdoe\" /ou=\"Sales\" /a=")]
        [InlineData(6, "/addGroup /d=\"corp\" /u=\"jdoe\" /grp=\"Staff\" /a=")]
        [InlineData(7, "/remGroup /d=\"corp\" /u=\"jdoe\" /grp=\"Staff\" /a=")]
        [InlineData(10, "/enable /d=\"corp\" /u=\"jdoe\" /a=")]
        [InlineData(11, "/resetPass /d=\"corp\" /u=\"jdoe\" /a=")]
        [InlineData(12, "/sethomedirectory /d=\"corp\" /u=\"jdoe\" /a=\"\" /ap=\"\" /hd=\"/home/jdoe\"")]
        public void ActiveDirectoryTaskInLogModeIsWrittenToTheLog(int task, string expected)
        {
            using (Installation inst = new Installation())
            {
                // Mode 2 only logs, so the action completes without running the launcher.
                inst.Setting("ActionEventExeLocEnum", 2);
                inst.Action(1, "Action_Type, Action_Task, AD_Domain, AD_Username, AD_OU, AD_Group_Name, AD_Home_Directory", 7, task, "corp", "jdoe", "Sales", "Staff", "/home/jdoe");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                Assert.Equal(2, inst.Status(1));
                Assert.Contains(expected, inst.LogFile());
            }
        }

        [Fact]
        public void ChangePasswordStoresAGeneratedPasswordOnProvisioningAndClearsItOnDeprovisioning()
        {
            using (Installation inst = new Installation())
            {
                inst.Setting("ActionEventExeLocEnum", 2);
                // Asset 40 ties action 1 to status 4 and action 2 to status 5.
                inst.Sql("Assets", "INSERT INTO tblDts (nID, tName) VALUES (40, 'Laptop'); INSERT INTO tblActRes VALUES (40, 1, 4), (40, 2, 5)");
                // Task 9 with no AD_Domain, hence "/d=\"\"" in the logged line.
                inst.Action(1, "Action_Type, Action_Task, AD_Username", 7, 9, "jdoe");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                // The generated password is stored on the asset, and the same value appears in the
                // logged command.
                string stored = inst.Text("Assets", "SELECT Password FROM tblDts WHERE nID=40");
                Assert.NotEqual("", stored);
                Assert.Contains("/changePass /d=\"\" /u=\"jdoe\" /up=\"" + stored + "\"", inst.LogFile());

                // A deprovisioning record with the same task, which clears the stored password.
                inst.Sql("Actions", "INSERT INTO tblDts (nID, Employee_ID, Event_Type, Action_Type, Action_Task) VALUES (2, 7, 2, 7, 9)");
                inst.AddActions(Installation.Employee, actionEventType.deprovisioning);
                inst.Run();
                Assert.Equal("", inst.Text("Assets", "SELECT Password FROM tblDts WHERE nID=40"));
            }
        }

        [Fact]
        public void NextActionStartsOnlyAfterItsPreviousActionCompleted()
        {
            using (Installation inst = new Installation())
            {
                inst.Action(1, "Action_Type", 5);
                // nPrevActID names action 1 as the one that must complete first.
                inst.Action(2, "Action_Type, nPrevActID, Command", 1, 1, "true");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                Assert.Equal(1, inst.Status(1));
                // Action 2 stays at 0 while action 1 is still open.
                Assert.Equal(0, inst.Status(2));
                inst.Sql("Actions", "UPDATE tblDts SET nStateID=2 WHERE nID=1");
                // In one pass action 1 completes and action 2, now unblocked, runs to 2.
                inst.Run();
                Assert.Equal(2, inst.Status(1));
                Assert.Equal(2, inst.Status(2));
            }
        }

        [Fact]
        public void ActionWaitsForItsStartDateAndInactiveActionIsNotLoaded()
        {
            using (Installation inst = new Installation())
            {
                // Starts tomorrow, so the pass must leave it at 0.
                inst.Action(1, "Action_Type, Command, Start_No_Earlier_Than", 1, "true", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));
                // Action_State 2 keeps the action at 0 even though its command would succeed.
                inst.Action(2, "Action_Type, Command, Action_State", 1, "true", 2);
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                Assert.Equal(0, inst.Status(1));
                Assert.Equal(0, inst.Status(2));
            }
        }

        [Fact]
        public void LogModeRunsNothingAndLogsEachAction()
        {
            using (Installation inst = new Installation())
            {
                // Mode 2 with five actions of different types.
                inst.Setting("ActionEventExeLocEnum", 2);
                TicketSettings(inst, "HelpDeskProject", "HelpDesk");
                inst.Action(1, "Action_Type, E_mail_From, E_mail_To", 2, "hr@example.com", "it@example.com");
                inst.Action(2, "Action_Type, Ticket_Default_Values", 3, "1=Laptop");
                inst.Action(3, "Action_Type, Command", 1, "touch " + Path.Combine(inst.Folder, "ran"));
                inst.Action(4, "Action_Type", 5);
                inst.Action(5, "Action_Type", 6);
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                // Every action completes and gets its own log-mode line.
                for (int id = 1; id <= 5; id++)
                {
                    Assert.Equal(2, inst.Status(id));
                    Assert.Contains("Running Action " + id + " in log mode", inst.LogFile());
                }
                // Nothing is carried out: no mail, no ticket, no record started. The file is still
                // missing after 200 ms.
                Assert.Equal(0L, inst.Sql("Actions", "SELECT COUNT(*) FROM tblMailQueue"));
                Assert.Equal(0L, inst.Sql("HelpDesk", "SELECT COUNT(*) FROM tblDts"));
                Assert.Equal(0L, inst.Sql("Actions", "SELECT COUNT(*) FROM tblDts WHERE nStateID IS NOT NULL"));
                Thread.Sleep(200);
                Assert.False(File.Exists(Path.Combine(inst.Folder, "ran")));
            }
        }

        [Fact]
        public void LogAndExecuteModeLogsAndRuns()
        {
            using (Installation inst = new Installation())
            {
                // Mode 3 both writes the log line and queues the mail.
                inst.Setting("ActionEventExeLocEnum", 3);
                inst.Action(1, "Action_Type, E_mail_From, E_mail_To", 2, "hr@example.com", "it@example.com");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                Assert.Equal(2, inst.Status(1));
                Assert.Contains("Running Action 1 in log mode", inst.LogFile());
                Assert.Equal(1L, inst.Sql("Actions", "SELECT COUNT(*) FROM tblMailQueue"));
            }
        }

        [Fact]
        public void MacrosGiveFieldValuesTransformedAndNamedMacroValues()
        {
            using (Installation inst = new Installation())
            {
                // One transformation row for field tName and one for field '4', each with its own
                // nTranfType. tblMacros defines Greeting as an SQL expression over the record.
                inst.Sql("Actions", "INSERT INTO tblFieldMacroTransf (tFieldType, mTextToReplace, mTransformation, nTranfType) VALUES ('tName', '_', ' ', 2), ('4', '#', '[0-9]', 1);"
                    + "INSERT INTO tblMacros VALUES ('Greeting', '''Hi '' || tName')");
                // Four macros in the subject: a field, a numbered field, a named macro and one
                // that is not defined.
                inst.Action(1, "tName, Action_Type, E_mail_From, E_mail_To, E_mail_Subject", "Jane Doe", 2, "hr@example.com", "it@example.com",
                    "<MqField:tName>/<MqField:4>/<Greeting>/<Unknown>");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                inst.Run();
                // Traced: "Jane Doe" becomes "Jane_Doe", and field 4's digit becomes '#' through
                // '[0-9]'. Greeting evaluates to "Hi Jane Doe" without the transformation, and
                // <Unknown> stays as written.
                Assert.Equal("Jane_Doe/#/Hi Jane Doe/<Unknown>", inst.Text("Actions", "SELECT tSubject FROM tblMailQueue"));
            }
        }
    }
}
