/*
 * Holds one queued action: Load copies a single DataRow, which carries both the tblActionExec row
 * and the action's own fields, into the properties, and Save later writes the execution status,
 * start and end times and the ticket fields back. Load must run before Save or Asset, because
 * _execID and ID are only set there and both key their SQL. Save touches two rows: the execution
 * row by _execID and the action record in tblDts by ID. Asset looks up the action's resource in
 * tblActRes on first use and caches it.
 */
using System;
using System.Data;
using MqCenCore;
using MqDBTools404;
using MqUtilsNET;
using VNDBUtils;

namespace MqHRITActionExec
{
    /// <summary>
    /// An action queued for execution: its tblActionExec row and its record in the Actions project.
    /// </summary>
    public class VNAction
    {
        #region Enums

        /// <summary>
        /// Many names share the same three values, 0, 1 and 2, so Running, ActionCompleted and
        /// Executing compare equal. The name that ToString gives for a shared value is not fixed,
        /// so code should compare by value and not by name.
        /// </summary>
        public enum ExecutionStatus
        {
            Waiting = 0,
            Executing = 1,
            Running = Executing,
            ActionCompleted = Executing,
            actReadyForProcessing = Executing,
            Completed = 2,
            Success = Completed,
            Successful = Completed,
            actExecFinished = Completed,
            actExecLogged = Completed
        }

        public enum ActionTypeConstants
        {
            Local = 0,
            RunCommand = 1,
            SendEmail = 2,
            HelpDesk = 3,
            ChangeManagement = 4,
            ManualActivity = 5,
            Approval = 6,
            ActiveDirectory = 7
        }

        public enum ActionStatus
        {
            Inactive = 2
        }

        public enum ActionState
        {
            Closed = 2,
            actStateFinished = Closed
        }

        public enum ActionUsageType
        {
            Mandatory = 2
        }

        public enum ActionEventInitiator
        {
            system = 7
        }

        /// <summary>
        /// Values are taken from actionEventType, so casting between the two enums keeps the
        /// number. The actionEventType overload of ExecutableActions.AddToBeExecuted relies on that
        /// cast.
        /// </summary>
        public enum EventTypeEnum
        {
            Provision = actionEventType.provisioning,
            Deprovision = actionEventType.deprovisioning
        }

        /// <summary>
        /// RequestAction.ChangeStatusIfWaiting treats the eNotApproved values 2, 4 and 6 as waiting
        /// on approval. It moves such a request to one of the eApproved values, chosen by the
        /// allocation rule of the asset type.
        /// </summary>
        public enum StdActionStatus
        {
            eApproved_1A = 1,
            eNotApproved_2A = 2,
            eApproved_2B = 3,
            eNotApproved_3A = 4,
            eApproved_3B = 5,
            eNotApproved_4A = 6
        }

        #endregion Enums

        /// <summary>
        /// Each entry pairs a numeric field ID with a column name. SQL text and DataRow lookups use
        /// the Name, while FieldValueCollection matches entries by ID.
        /// </summary>
        public static class DtsFields
        {
            public static readonly DeclaredDtsField State = new DeclaredDtsField(21, "nStateID");
            public static readonly DeclaredDtsField Name = new DeclaredDtsField(1, "tName");
            public static readonly DeclaredDtsField EventType = new DeclaredDtsField(2, "Event_Type");
            public static readonly DeclaredDtsField ActionType = new DeclaredDtsField(3, "Action_Type");
            public static readonly DeclaredDtsField EmployeeID = new DeclaredDtsField(4, "Employee_ID");
            public static readonly DeclaredDtsField UsageType = new DeclaredDtsField(5, "nUsageType");
            public static readonly DeclaredDtsField ApprovalQuestion = new DeclaredDtsField(6, "Approval_Question");
            public static readonly DeclaredDtsField Asset_Request_ID = new DeclaredDtsField(7, "Asset_Request_ID");
            public static readonly DeclaredDtsField RequestedAssetType = new DeclaredDtsField(8, "Requested_Asset_Type");
            public static readonly DeclaredDtsField RequestedAssetOwner = new DeclaredDtsField(9, "Requested_Asset_Owner");
            public static readonly DeclaredDtsField Submitter = new DeclaredDtsField(10, "Submitter");
            public static readonly DeclaredDtsField Owner = new DeclaredDtsField(11, "Owner");
            public static readonly DeclaredDtsField Priority = new DeclaredDtsField(12, "Priority");
            public static readonly DeclaredDtsField Status = new DeclaredDtsField(13, "Request_Status");
            public static readonly DeclaredDtsField Minimum_Voters = new DeclaredDtsField(14, "Minimum_Voters");
            public static readonly DeclaredDtsField Number_Fulfilled = new DeclaredDtsField(15, "Number_Fulfilled");
            public static readonly DeclaredDtsField Number_Requested = new DeclaredDtsField(16, "Number_Requested");
            public static readonly DeclaredDtsField Allocated_Asset_ID = new DeclaredDtsField(17, "Allocated_Asset_ID");
            public static readonly DeclaredDtsField ActionStarted = new DeclaredDtsField(835, "Action_Started");
            public static readonly DeclaredDtsField Voters_ID1 = new DeclaredDtsField(836, "Voters_ID1");
            public static readonly DeclaredDtsField Voters_ID2 = new DeclaredDtsField(837, "Voters_ID2");
            public static readonly DeclaredDtsField Voters_ID3 = new DeclaredDtsField(838, "Voters_ID3");
            public static readonly DeclaredDtsField Summary = new DeclaredDtsField(862, "Summary");
        }

        /// <summary>
        /// Used only to reach the session, and through it the Assets project, when Asset is first
        /// read.
        /// </summary>
        private readonly VNDataStore _usersDB;
        /// <summary>
        /// The tblActionExec row ID, which is not the same as ID, the action record. Save's first
        /// UPDATE is keyed on it, and it stays 0 until Load runs.
        /// </summary>
        private int _execID;
        private Asset _asset;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="usersDB">the users data store of the session</param>
        public VNAction(VNDataStore usersDB)
        {
            _usersDB = usersDB;
            // Created here so that Load can call ADActionInfo.Load without a null check.
            ADActionInfo = new MqADActionInfo();
        }

        #region Properties

        public int ID { get; private set; }
        public ExecutionStatus ExecStatus { get; set; }
        /// <summary>
        /// DateTime.MinValue counts as unset: FormatDate writes it as SQL NULL.
        /// </summary>
        public DateTime ExecStart { get; set; }
        public DateTime ExecEnd { get; set; }
        public int EventType { get; private set; }
        public int ActionType { get; private set; }
        public int PrevAction { get; private set; }
        public int TicketID { get; set; }
        public string TicketState { get; set; }
        public string TicketOwner { get; set; }
        public string TicketDefaultValues { get; private set; }
        public string Command { get; private set; }
        public string EmailTo { get; set; }
        public string EmailCc { get; set; }
        public string EmailFrom { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public bool EmailBodyIsHTML { get; private set; }
        public int ActionTask { get; private set; }
        public MqADActionInfo ADActionInfo { get; private set; }
        public int EmployeeID { get; private set; }
        public DateTime EarliestStartDate { get; private set; }

        /// <summary>
        /// The resource (asset) that the action belongs to, by tblActRes
        /// </summary>
        public Asset Asset
        {
            get
            {
                // The query runs only on the first read, and its result is kept. If ID changes
                // afterwards, the cached asset is not refreshed. Reading this before Load queries
                // with ID 0.
                if (_asset == null)
                {
                    VNProject assets = _usersDB.Session.Projects.Get(VNProject.ProjTemplate.Assets);
                    _asset = new Asset(assets, MqCenUtils.IfNullL(assets.DataStore(VNDataStore.DataStoreType.MainDB).ExecuteScalar("SELECT [nResID] FROM [tblActRes] WHERE [nActID]=" + ID)));
                }
                return _asset;
            }
        }

        #endregion Properties

        /// <summary>
        /// Loads the action from a row of MqActionCol.Load's query
        /// </summary>
        public void Load(DataRow row)
        {
            // nID is the execution row and nActionID is the action record. The two must not be
            // swapped, or Save would update the wrong rows.
            _execID = VNDataRow.GetL(row, "nID");
            ID = VNDataRow.GetL(row, "nActionID");
            // This is a plain cast, so a stored status outside 0 to 2 becomes an unnamed enum
            // value and raises no exception.
            ExecStatus = (ExecutionStatus)VNDataRow.GetL(row, "nStatus");
            ExecStart = VNDataRow.GetD(row, "dTimestampStart");
            ExecEnd = VNDataRow.GetD(row, "dTimestampEnd");
            // Reads the same Event_Type column by way of the declared field's Name, while the
            // lines below use literal column names.
            EventType = VNDataRow.GetL(row, DtsFields.EventType.Name);
            ActionType = VNDataRow.GetL(row, "Action_Type");
            PrevAction = VNDataRow.GetL(row, "nPrevActID");
            TicketID = VNDataRow.GetL(row, "Ticket_ID");
            TicketState = MqCenUtils.IfNull(row["Ticket_State"]);
            TicketOwner = MqCenUtils.IfNull(row["Ticket_Owner"]);
            TicketDefaultValues = MqCenUtils.IfNull(row["Ticket_Default_Values"]);
            Command = MqCenUtils.IfNull(row["Command"]);
            EmailTo = MqCenUtils.IfNull(row["E_mail_To"]);
            EmailCc = MqCenUtils.IfNull(row["E_mail_Cc"]);
            EmailFrom = MqCenUtils.IfNull(row["E_mail_From"]);
            EmailSubject = MqCenUtils.IfNull(row["E_mail_Subject"]);
            EmailBody = MqCenUtils.IfNull(row["E_mail_Body"]);
            // Stored as a number: 0 gives false and any non-zero value, for example 1, gives true.
            EmailBodyIsHTML = VNDataRow.GetL(row, "E_mail_Body_Is_HTML") != 0;
            ActionTask = VNDataRow.GetL(row, "Action_Task");
            EmployeeID = VNDataRow.GetL(row, "Employee_ID");
            EarliestStartDate = VNDataRow.GetD(row, "Start_No_Earlier_Than");
            // The AD fields are read from this same row, so the row must carry those columns too.
            ADActionInfo.Load(row);
        }

        /// <summary>
        /// Saves the execution status and timestamps to tblActionExec, and the ticket to the action's record
        /// </summary>
        public bool Save(CMqDataStore actionsDB)
        {
            // Any exception is logged and reported as false rather than thrown. No transaction is
            // opened, so if the second UPDATE fails, the first one stays applied.
            try
            {
                // Passed by reference, so GetConnection can change it. The value it comes back
                // with is not checked here.
                cenDSConnectionReturnEnum status = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
                object recordsAffected;
                ADODB.Connection conn = actionsDB.GetConnection(ref status);
                // Example: with ExecStatus Completed, ExecStart set and ExecEnd left at MinValue,
                // the statement sets [nStatus]=2, a quoted start time and [dTimestampEnd]=NULL.
                conn.Execute("UPDATE [tblActionExec] SET [nStatus]=" + (int)ExecStatus + ", [dTimestampStart]=" + FormatDate(ExecStart) + ", [dTimestampEnd]=" + FormatDate(ExecEnd) + " WHERE [nID]=" + _execID, out recordsAffected, 0);
                // Only the ticket ID, state and owner are written back. Changes made through the
                // e-mail setters are not saved by this method.
                conn.Execute("UPDATE [tblDts] SET [Ticket_ID]=" + TicketID + ", [Ticket_State]=" + MqCenUtils.Quote(TicketState) + ", [Ticket_Owner]=" + MqCenUtils.Quote(TicketOwner) + " WHERE [nID]=" + ID, out recordsAffected, 0);
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Turns a date into SQL text: MinValue becomes the unquoted word NULL, and any other date
        /// becomes a quoted string in DATETIME_OUTPUT_FORMAT.
        /// </summary>
        private static string FormatDate(DateTime date)
        {
            return date == DateTime.MinValue ? "NULL" : MqCenUtils.Quote(date.ToString(CenUtilsNETConstants.DATETIME_OUTPUT_FORMAT));
        }
    }
}
