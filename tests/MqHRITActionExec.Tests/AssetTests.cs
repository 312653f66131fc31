/*
 * These tests cover the asset side of the module: queuing deprovisioning for an expired asset,
 * building a request action from an asset type, fulfilling a request by hand and by scheduled
 * passes, and recomputing a bulk asset's totals. Each test seeds the Assets, Actions, Census or
 * Purchases databases of a new Installation with raw SQL. It then calls one module entry point or
 * runs a pass through Run, and reads the outcome back as a single text value built with
 * group_concat or columns joined by '|'. Disposing the Installation at the end of each using block
 * deletes its folder.
 */
using System;
using MqHRITActionExec;
using Xunit;

namespace ActionExecTests
{
    public class AssetTests
    {
        [Fact]
        public void ExpiredActiveAssetGetsItsDeprovisioningActionsQueued()
        {
            using (Installation inst = new Installation())
            {
                // Asset 40 expired yesterday and asset 41 expires tomorrow, both with sub-status
                // 1. tblActRes links 40 to action 1 and 41 to action 2. The dates are computed
                // from now, so the test keeps working on any day.
                inst.Sql("Assets", "INSERT INTO tblDts (nID, Asset_Sub_status, Expiry_Date) VALUES (40, 1, '" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + "'), "
                    + "(41, 1, '" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") + "'); INSERT INTO tblActRes VALUES (40, 1, 5), (41, 2, 5)");
                // Both actions carry Event_Type 2, the value the deprovisioning records in these
                // tests use, instead of the default 1 that Installation.Action writes.
                inst.Action(1, "Event_Type", 2);
                inst.Action(2, "Event_Type", 2);
                inst.Run();
                // After the pass only action 1 is queued, because only asset 40 is past its
                // Expiry_Date.
                Assert.Equal("1", inst.Text("Actions", "SELECT group_concat(nActionID) FROM tblActionExec"));
                // Triggering asset 41 directly queues action 2 even though 41 has not expired, and
                // action 1 stays in the queue.
                new VNActionMgr().TriggerExecuteByAsset(inst.Store("Assets"), inst.Store("Actions"), 41, actionEventType.deprovisioning, inst.App);
                Assert.Equal("1,2", inst.Text("Actions", "SELECT group_concat(nActionID) FROM tblActionExec"));
            }
        }

        /// <summary>
        /// Asset type 30 lists a macro plus a literal id as level-1 approvers; the request action
        /// below shows them resolved against submitter 9 as "9;12".
        /// </summary>
        private const string AssetType = "INSERT INTO tblDts (nID, tName, Asset_Request_Owner, Asset_Request_Level_1_Approvers, Asset_Request_Level_2_Approvers, "
            + "No_Approval_Needed_Level_2, Asset_Request_Priority, Approval_Needed_For, Minimum_Approvers_Required, Allocation_Rule) "
            + "VALUES (30, 'Laptop', 3, '<MqField:Submitter>;12', '20', '5', 2, 1, 1, 2);";

        /// <summary>
        /// Request 50 asks for one asset of type 30, submitted by person 9 for person 7.
        /// </summary>
        private const string RequestAsset = "INSERT INTO tblDts (nID, Asset_Type, Submitter, Allocated_To_Person, Number_Requested) VALUES (50, 30, 9, 7, 1);";

        [Fact]
        public void RequestCreatesTheRequestActionFromTheTemplateAndTheAssetType()
        {
            using (Installation inst = new Installation())
            {
                inst.Sql("Assets", AssetType + RequestAsset);
                // This row pairs 5 and 7, the No_Approval_Needed_Level_2 value and the allocated
                // person. With it in place, the expected Voters_ID2 is empty even though level-2
                // approvers are set.
                inst.Sql("Census", "INSERT INTO tblGroupMembers VALUES (5, 7)");
                VNAssetMgr manager = new VNAssetMgr();
                // Returns the nID of the new record in Actions, which the query below reads back.
                int id = manager.GenerateRequestAction(30, 50, inst.Store("Assets"), inst.Project(16), assetRequestType.request);
                // Traced: the summary is built from the type name 'Laptop', submitter 9, requested
                // owner and employee 7, owner 3 from Asset_Request_Owner, voters "9;12", no second
                // voters, priority 2, Request_Status 2, minimum voters 1, request 50, type 30, and
                // Action_Started 1.
                Assert.Equal("Asset Request|Request for Laptop|9|7|7|3|9;12||2|2|1|50|30|1",
                    inst.Text("Actions", "SELECT tName || '|' || Summary || '|' || Submitter || '|' || Requested_Asset_Owner || '|' || Employee_ID || '|' || Owner || '|' || "
                        + "Voters_ID1 || '|' || IFNULL(Voters_ID2, '') || '|' || Priority || '|' || Request_Status || '|' || Minimum_Voters || '|' || Asset_Request_ID || '|' || "
                        + "Requested_Asset_Type || '|' || Action_Started FROM tblDts WHERE nID=" + id));
                // The same inputs with the role request type differ in Request_Status, which
                // becomes 3 instead of 2.
                int role = manager.GenerateRequestAction(30, 50, inst.Store("Assets"), inst.Project(16), assetRequestType.role);
                Assert.Equal(3L, inst.Sql("Actions", "SELECT Request_Status FROM tblDts WHERE nID=" + role));
            }
        }

        [Fact]
        public void FulfillCopiesAllocatesAndRecordsUntilTheRequestedNumberIsReached()
        {
            using (Installation inst = new Installation())
            {
                // Request 50 plus two in-stock assets of type 30, both with Status 1.
                inst.Sql("Assets", RequestAsset + "INSERT INTO tblDts (nID, Asset_Type, Status) VALUES (41, 30, 1), (42, 30, 1)");
                inst.Sql("Actions", "INSERT INTO tblDts (nID, Asset_Request_ID) VALUES (60, 50)");
                // Opens project 15 through the app ahead of Fulfill, which receives no project
                // argument.
                inst.Project(15);
                string message = null;
                // On success Fulfill returns true and sets the ref message to an empty string.
                Assert.True(new VNAssetMgr().Fulfill(41, 60, inst.App, ref message));
                Assert.Equal("", message);
                // Asset 41 takes the submitter and allocated person from the request and moves
                // from Status 1 to 2. tblEmpRes gains a link from person 7, and the action records
                // a count of 1 and the asset id.
                Assert.Equal("9|7|2", inst.Text("Assets", "SELECT Submitter || '|' || Allocated_To_Person || '|' || Status FROM tblDts WHERE nID=41"));
                Assert.Equal(1L, inst.Sql("Assets", "SELECT COUNT(*) FROM tblEmpRes WHERE nEmpID=7 AND nResID=41"));
                Assert.Equal("1|41", inst.Text("Actions", "SELECT Number_Fulfilled || '|' || Allocated_Asset_ID FROM tblDts WHERE nID=60"));

                // Number_Requested is 1 and Number_Fulfilled is already 1, so a second fulfill
                // returns false with this message, and asset 42 keeps Status 1 with no owner.
                Assert.False(new VNAssetMgr().Fulfill(42, 60, inst.App, ref message));
                Assert.Equal("The requested number of assets have already been fulfilled.", message);
                Assert.Equal("|1", inst.Text("Assets", "SELECT IFNULL(Allocated_To_Person, '') || '|' || Status FROM tblDts WHERE nID=42"));
            }
        }

        [Fact]
        public void PendingRequestForAutomaticAllocationGetsAnAssetInStock()
        {
            using (Installation inst = new Installation())
            {
                // The request now needs two assets, so it takes two passes to complete.
                inst.Sql("Assets", RequestAsset + "UPDATE tblDts SET Number_Requested=2 WHERE nID=50");
                // Request_Status 3 is the value the role request above received.
                inst.Sql("Actions", "INSERT INTO tblDts (nID, Asset_Request_ID, Requested_Asset_Type, Request_Status) VALUES (60, 50, 30, 3)");
                inst.Run();
                // No asset of type 30 is in stock yet, so the pass leaves Number_Fulfilled empty.
                Assert.Equal("", inst.Text("Actions", "SELECT Number_Fulfilled FROM tblDts WHERE nID=60"));
                inst.Sql("Assets", "INSERT INTO tblDts (nID, Asset_Type, Status) VALUES (41, 30, 1), (42, 30, 1)");
                // One pass allocates a single asset, 41 first, even though two are in stock.
                inst.Run();
                Assert.Equal("7|2", inst.Text("Assets", "SELECT Allocated_To_Person || '|' || Status FROM tblDts WHERE nID=41"));
                Assert.Equal("1|41", inst.Text("Actions", "SELECT Number_Fulfilled || '|' || Allocated_Asset_ID FROM tblDts WHERE nID=60"));
                // The next pass allocates 42 and brings the count to the requested 2.
                inst.Run();
                Assert.Equal("2|42", inst.Text("Actions", "SELECT Number_Fulfilled || '|' || Allocated_Asset_ID FROM tblDts WHERE nID=60"));
            }
        }

        [Fact]
        public void AllocatedTotalsFollowFromPurchasesAndActiveRelatedAssets()
        {
            using (Installation inst = new Installation())
            {
                // Bulk asset 70 allows at most 10 and links purchases 1 and 2. Related assets are
                // 71 (quantity 3, Status 2), 72 (quantity 2, Status 5) and 73 (quantity 1, NULL
                // Status).
                inst.Sql("Assets", "INSERT INTO tblDts (nID, Maximum_Quantity) VALUES (70, 10); INSERT INTO tblAssetPurch VALUES (70, 1), (70, 2);"
                    + "INSERT INTO tblDts (nID, Related_Bulk_Asset, Quantity, Status) VALUES (71, 70, 3, 2), (72, 70, 2, 5), (73, 70, 1, NULL)");
                // Purchase 3 is not linked to asset 70, so its 9 units and its total of 99 are
                // left out.
                inst.Sql("Purchases", "INSERT INTO tblDts (nID, Quantity, Total) VALUES (1, 4, 100), (2, 6, 50.5), (3, 9, 99)");
                Assert.True(new VNAssetAllocation().SetAllocatedTotals(70, inst.Project(15)));
                // Traced: purchased is 4+6=10, costs are 100+50.5=150.5, and the average is
                // 150.5/10=15.05. Allocated is 3+1=4 from assets 71 and 73, with 72 at Status 5
                // left out. Current is 10−4=6, and Amount_to_Order equals 10−6=4 here.
                Assert.Equal("6|4|10|150.5|15.05|4", inst.Text("Assets", "SELECT Current_Quantity || '|' || Total_Allocated || '|' || Total_Purchased || '|' || "
                    + "Total_Costs_Over_Time || '|' || Average_Total_Cost_Per_Unit || '|' || Amount_to_Order FROM tblDts WHERE nID=70"));

                // Dropping the purchase table makes the next recomputation fail.
                inst.Sql("Purchases", "DROP TABLE tblDts");
                // The failed call returns false, and Current_Quantity and Total_Purchased still
                // read 6 and 10.
                Assert.False(new VNAssetAllocation().SetAllocatedTotals(70, inst.Project(15)));
                Assert.Equal("6|10", inst.Text("Assets", "SELECT Current_Quantity || '|' || Total_Purchased FROM tblDts WHERE nID=70"));
            }
        }
    }
}
