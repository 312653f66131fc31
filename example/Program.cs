/*
 * Command-line host that opens two projects and the Assets and Actions data stores at cenApp's
 * server location, then makes the one module call that args[0] names, printing its result where it
 * returns one. All four are opened before the switch, so a failure there ends any command. Exit
 * code 0 means the call returned, and 2 means bad usage.
 */
using System;
using MqCenX20;
using MqDBTools404;
using MqHRITActionExec;

namespace Example
{
    /// <summary>
    /// The Census host's part: opens the installation that CENSUS_SERVER_LOCATION names and calls the module's COM entry points.
    /// </summary>
    public static class Program
    {
        private const int ASSETS_PROJECT_ID = 15;
        private const int ACTIONS_PROJECT_ID = 16;

        public static int Main(string[] args)
        {
            // With no command given, print usage and return 2, the same code as an unknown
            // command.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: run | add-actions <employeeID> <eventType> | add-resource-actions <resourceID> <resourceStatus> <eventType>"
                    + " | trigger-asset <assetID> <eventType> | request <assetTypeID> <assetID> <request|role> | fulfill <assetID> <requestActionID> | allocated-totals <assetID>");
                return 2;
            }

            MqCenApp cenApp = new MqCenApp();
            CMqProject assets = OpenProject(cenApp, ASSETS_PROJECT_ID);
            CMqProject actions = OpenProject(cenApp, ACTIONS_PROJECT_ID);
            CMqDataStore assetsDat = CMqDataStoreClass.Open(cenApp.ServerLocation, "Assets");
            CMqDataStore actionsDat = CMqDataStoreClass.Open(cenApp.ServerLocation, "Actions");

            // Later arguments are parsed only inside each case. A missing, non-numeric or unknown
            // enum argument throws there uncaught, so the run ends with an exception rather than
            // code 2.
            switch (args[0])
            {
                case "run":
                    new MqHRITActionExec.MqHRITActionExec().PerformActions(actions, cenApp);
                    break;
                case "add-actions":
                    new MqHRITActionExec.MqHRITActionExec().AddActionsToBeExecuted(assetsDat, actionsDat, int.Parse(args[1]), Enum.Parse<actionEventType>(args[2]), cenApp);
                    break;
                case "add-resource-actions":
                    new MqHRITActionExec.MqHRITActionExec().AddActionsToBeExecutedByResource(assetsDat, actionsDat, int.Parse(args[1]), int.Parse(args[2]), Enum.Parse<actionEventType>(args[3]), cenApp);
                    break;
                case "trigger-asset":
                    new VNActionMgr().TriggerExecuteByAsset(assetsDat, actionsDat, int.Parse(args[1]), Enum.Parse<actionEventType>(args[2]), cenApp);
                    break;
                case "request":
                    Console.WriteLine(new VNAssetMgr().GenerateRequestAction(int.Parse(args[1]), int.Parse(args[2]), assetsDat, actions, Enum.Parse<assetRequestType>(args[3])));
                    break;
                case "fulfill":
                    // Fulfill reports through this ref string, which is printed after its return
                    // value.
                    string message = "";
                    // Fulfill gets only cenApp, so the assets project is opened on it again here,
                    // and the returned project is not kept.
                    OpenProject(cenApp, ASSETS_PROJECT_ID);
                    Console.WriteLine(new VNAssetMgr().Fulfill(int.Parse(args[1]), int.Parse(args[2]), cenApp, ref message));
                    Console.WriteLine(message);
                    break;
                case "allocated-totals":
                    Console.WriteLine(new VNAssetAllocation().SetAllocatedTotals(int.Parse(args[1]), assets));
                    break;
                default:
                    Console.Error.WriteLine("unknown command " + args[0]);
                    return 2;
            }
            return 0;
        }

        /// <summary>
        /// projectID is an object and serverFiles a local because the COM method takes both by ref.
        /// serverFiles is always passed as false, and any value written back is dropped.
        /// </summary>
        private static CMqProject OpenProject(MqCenApp cenApp, object projectID)
        {
            bool serverFiles = false;
            return cenApp.OpenProject(ref projectID, ref serverFiles);
        }
    }
}
