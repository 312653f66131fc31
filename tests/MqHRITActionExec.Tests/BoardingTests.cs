/*
 * These tests show how employee and asset actions get queued in tblActionExec and how scheduled
 * passes carry out onboarding and offboarding. The first two call the queuing entry points
 * directly and check that each action is queued once and only when its event type, employee and
 * asset status match. The rest seed Census users, assets and actions and check, after Run, the
 * employment and login fields, the asset statuses and the queue statuses, read through
 * Installation.Status, which gives -1 for an action never queued.
 */
using System;
using MqHRITActionExec;
using Xunit;

namespace ActionExecTests
{
    public class BoardingTests
    {
        [Fact]
        public void AddActionsQueuesTheEmployeesActionsOfThatTypeOnce()
        {
            using (Installation inst = new Installation())
            {
                // Action 1 of employee 7 gets the default provisioning Event_Type 1.
                inst.Action(1, "Action_Type", 1);
                // Action 2 sets Event_Type 2 explicitly, so a provisioning call skips it.
                inst.Action(2, "Action_Type, Event_Type", 1, 2);
                // Action 3 belongs to employee 8, not to the employee being queued.
                inst.Sql("Actions", "INSERT INTO tblDts (nID, Employee_ID, Event_Type) VALUES (3, 8, 1)");
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                // The second identical call must not add a duplicate row.
                inst.AddActions(Installation.Employee, actionEventType.provisioning);
                // Only action 1 is queued, once, with status 0.
                Assert.Equal("1:0", inst.Text("Actions", "SELECT group_concat(nActionID || ':' || nStatus) FROM tblActionExec"));
            }
        }

        [Fact]
        public void AddResourceActionsQueuesThoseOfTheStatusAndTypeAndMarksADeprovisioning()
        {
            using (Installation inst = new Installation())
            {
                // Asset 40 has Status 4. tblActRes ties actions 1 and 2 to status 4 and action 3
                // to status 5.
                inst.Sql("Assets", "INSERT INTO tblDts (nID, Status) VALUES (40, 4); INSERT INTO tblActRes VALUES (40, 1, 4), (40, 2, 4), (40, 3, 5)");
                inst.Action(1, "Action_Type", 1);
                inst.Action(2, "Event_Type", 2);
                inst.Action(3, "Action_Type", 1);
                MqHRITActionExec.MqHRITActionExec module = new MqHRITActionExec.MqHRITActionExec();
                // Only action 1 matches both status 4 and the provisioning event: action 3 is tied
                // to status 5 and action 2 has the other event. The asset keeps Status 4.
                module.AddActionsToBeExecutedByResource(inst.Store("Assets"), inst.Store("Actions"), 40, 4, actionEventType.provisioning, inst.App);
                Assert.Equal("1", inst.Text("Actions", "SELECT group_concat(nActionID) FROM tblActionExec"));
                Assert.Equal(4L, inst.Sql("Assets", "SELECT Status FROM tblDts WHERE nID=40"));
                // A deprovisioning call for the same status adds action 2 and also sets the
                // asset's Status to 9.
                module.AddActionsToBeExecutedByResource(inst.Store("Assets"), inst.Store("Actions"), 40, 4, actionEventType.deprovisioning, inst.App);
                Assert.Equal("1,2", inst.Text("Actions", "SELECT group_concat(nActionID) FROM tblActionExec"));
                Assert.Equal(9L, inst.Sql("Assets", "SELECT Status FROM tblDts WHERE nID=40"));
            }
        }

        [Fact]
        public void LeavingEmployeeIsTerminatedAndOffboarded()
        {
            using (Installation inst = new Installation())
            {
                string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                string tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
                // Person 7 left yesterday and 8 leaves tomorrow. Person 9 left a year ago and
                // already has Employment_Status 3.
                inst.Sql("Census", "INSERT INTO tblUser (nID, tName, End_Date, End_Time) VALUES (7, 'Leaving', '" + yesterday + "', '09:00:00'), (8, 'Staying', '" + tomorrow + "', '09:00:00'), "
                    + "(9, 'Left last year', '" + DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd") + "', '09:00:00'); UPDATE tblUser SET Employment_Status=3 WHERE nID=9");
                // Asset 40 is allocated to person 7 through tblEmpRes and ties action 1 to status
                // 5.
                inst.Sql("Assets", "INSERT INTO tblDts (nID, Status, nUsageType, tShowInSummary) VALUES (40, 9, 1, '-1');"
                    + "INSERT INTO tblEmpRes VALUES (7, 40, 0); INSERT INTO tblActRes VALUES (40, 1, 5)");
                inst.Action(1, "Action_Type, Event_Type, Command", 1, 2, "true");
                // Persons 8 and 9 get actions of the same shape as action 1, so only the end dates
                // and current status decide which ones run.
                inst.Sql("Actions", "INSERT INTO tblDts (nID, Employee_ID, Event_Type, Action_Type, Command) VALUES (2, 8, 2, 1, 'true'), (3, 9, 2, 1, 'true')");
                inst.Run();
                // The leaver gets Employment_Status 3 and a disabled login, and action 1 runs to
                // status 2.
                Assert.Equal("3|1", inst.Text("Census", "SELECT Employment_Status || '|' || bLoginDisabled FROM tblUser WHERE nID=7"));
                Assert.Equal(2, inst.Status(1));
                // The asset takes status 5, the value its tblActRes row holds for action 1.
                Assert.Equal(5L, inst.Sql("Assets", "SELECT Status FROM tblDts WHERE nID=40"));
                // Person 8 is untouched, and neither their action nor person 9's was ever queued.
                Assert.Equal("|", inst.Text("Census", "SELECT IFNULL(Employment_Status, '') || '|' || IFNULL(bLoginDisabled, '') FROM tblUser WHERE nID=8"));
                Assert.Equal(-1, inst.Status(2));
                Assert.Equal(-1, inst.Status(3));
            }
        }

        [Fact]
        public void ClosingTheLastHiringApprovalQueuesProvisioningAndActivatesTheEmployee()
        {
            using (Installation inst = new Installation())
            {
                inst.Sql("Census", "INSERT INTO tblUser (nID, tName) VALUES (7, 'Hired')");
                // Action 1 is an approval of event 3, the only record queued at first.
                inst.Action(1, "Action_Type, Event_Type, nUsageType", 6, 3, 1);
                // Action 2 is a provisioning command that waits until the approval closes.
                inst.Action(2, "Action_Type, Command", 1, "true");
                inst.Sql("Actions", "INSERT INTO tblActionExec (nActionID, nStatus) VALUES (1, 0)");
                inst.Run();
                // The first pass starts the approval and leaves action 2 unqueued.
                Assert.Equal(1, inst.Status(1));
                Assert.Equal(-1, inst.Status(2));
                // Setting nStateID to 2 closes the approval record, as in the other approval
                // tests.
                inst.Sql("Actions", "UPDATE tblDts SET nStateID=2 WHERE nID=1");
                inst.Run();
                // The next pass completes the approval and queues action 2 at 0 without running it
                // in the same pass. It also sets the employee's Employment_Status to 1.
                Assert.Equal(2, inst.Status(1));
                Assert.Equal(0, inst.Status(2));
                Assert.Equal(1L, inst.Sql("Census", "SELECT Employment_Status FROM tblUser WHERE nID=7"));
            }
        }

        [Fact]
        public void AssetIsProvisionedOnceItsActionsAndTheHiringApprovalsAreComplete()
        {
            using (Installation inst = new Installation())
            {
                // Asset 40 starts with no Status, is allocated to person 7, and ties action 2 to
                // status 4.
                inst.Sql("Assets", "INSERT INTO tblDts (nID, nUsageType, tShowInSummary) VALUES (40, 1, '-1');"
                    + "INSERT INTO tblEmpRes VALUES (7, 40, 0); INSERT INTO tblActRes VALUES (40, 2, 4)");
                inst.Action(1, "Action_Type, Event_Type, nUsageType", 6, 3, 1);
                inst.Action(2, "Action_Type, Command", 1, "true");
                // The approval is still at 1 while action 2 is already at 2.
                inst.Sql("Actions", "INSERT INTO tblActionExec (nActionID, nStatus) VALUES (1, 1), (2, 2)");
                inst.Run();
                // The asset stays without a status while the approval is open.
                Assert.Equal("", inst.Text("Assets", "SELECT Status FROM tblDts WHERE nID=40"));
                inst.Sql("Actions", "UPDATE tblActionExec SET nStatus=2 WHERE nActionID=1");
                inst.Run();
                // Once the approval also reaches 2, the asset takes status 4 from its tblActRes
                // row.
                Assert.Equal(4L, inst.Sql("Assets", "SELECT Status FROM tblDts WHERE nID=40"));
            }
        }
    }
}
