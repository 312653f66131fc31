/*
 * Shared codes and names for the action executor: an employee status value, the Active Directory
 * task codes that MqActiveDirectory.GetCommandLine switches on, column names of mail records and
 * of the field macro table, SQL fragments, closed-state names, and the delimiters of records
 * manager parameter strings.
 */
namespace MqHRITActionExec
{
    public class Constants
    {
        public const int EMP_STATUS_TERMINATED = 3;
        /// <summary>
        /// Task codes are compared with VNAction.ActionTask; a task value with no constant here
        /// matches no case in GetCommandLine, which then returns an empty command line, and
        /// HandleADTask runs nothing.
        /// </summary>
        public const int ACTION_TASK_CREATE_ACCOUNT = 1;
        public const int ACTION_TASK_DISABLE_ACCOUNT = 2;
		public const int ACTION_TASK_DELETE_ACCOUNT = 3;
		public const int ACTION_TASK_ASSIGN_TO_OU = 5;
		public const int ACTION_TASK_ADD_TO_GROUP =6;
		public const int ACTION_TASK_REMOVE_FROM_GROUP = 7;
		public const int ACTION_TASK_CHANGE_PWD = 9;
		public const int ACTION_TASK_ENABLE_ACCOUNT = 10;
        public const int ACTION_TASK_RESET_PWD = 11;
        public const int ACTION_TASK_SET_HOME_DIR = 12;


        #region const

        public static readonly string FLD_ID = "nID";

        public static readonly string FLD_FROM = "tFrom";

        public static readonly string FLD_RECIPIENTS = "tRecipients";
        public static readonly string FLD_CC = "mCC";
        public static readonly string FLD_SUBJECT = "tSubject";
        public static readonly string FLD_BODY_TEXT ="mBodyText";
        public static readonly string FLD_mATTACHMENTS ="mAttachments";
        public static readonly string FLD_HTML_BODY = "bHTMLBody";
        public static readonly string FLD_REPLY_TO = "tReplyTo";
        public static readonly string FLD_MESSAGE_ID = "nMessageID";
        public static readonly string FLD_REQUIRE_RECEIPT = "bRequireReceipt";

        public static readonly string MQ_LESS_THAN = "<";
        public static readonly string MQ_FIELD_MACRO_NAME="MqField:";
        /// <summary>
        /// Built from the two constants above, so the prefix reads "&lt;MqField:"; changing either
        /// one changes it.
        /// </summary>
        public static readonly string MQ_FIELD_MACRO_PREFIX=MQ_LESS_THAN + MQ_FIELD_MACRO_NAME;
        /// <summary>
        /// These fragments carry leading and trailing spaces so they can be concatenated directly;
        /// SQL_SELECT + "nID" + SQL_FROM + "tblDts" gives " SELECT nID FROM tblDts".
        /// </summary>
        public static readonly string SQL_SELECT = " SELECT ";
        public static readonly string SQL_FROM = " FROM ";
        public static readonly string SQL_AND = " AND ";
        public static readonly string SQL_EQUAL = " = ";
        public static readonly string SQL_WHERE = " WHERE ";
        /// <summary>
        /// Fill with string.Format as columns, table, column, value; SQL_ALL, "tblDts", "nID", 5
        /// gives "SELECT * FROM tblDts WHERE nID = 5".
        /// </summary>
        public static readonly string SQL_SELECT_FROM_WHERE_EQUAL="SELECT {0} FROM {1} WHERE {2} = {3}";
        public static readonly string SQL_ALL = "*";

        public static readonly string TBL_FIELD_MACRO_TRANSF = "tblFieldMacroTransf";
        
        public static readonly string FLD_FIELD_TYPE="tFieldType";
        public static readonly string FLD_TEXT_TO_REPLACE="mTextToReplace";
        public static readonly string FLD_TRANSFORMATION="mTransformation";
        public static readonly string FLD_TRANSFTYPE="nTranfType";

        // the closed state value in Helpdesk project
        public static readonly string HD_CLOSED_STATE_VALUE = "Closed";

        // the closed state value in Change Management project
        public static readonly string CM_CLOSED_STATE_VALUE = "Closed";

		//Delimiters for parameters received by the records manager
		public static readonly string REC_MGR_FLD_VAL_DELIM = "=";
		/// <summary>
		/// Parameters are "field=value" pairs joined by ";", the same shape as the entry string
		/// MqApproval passes to the records manager, such as "21=14;835=1".
		/// </summary>
		public static readonly string REC_MGR_FLD_DELIM = ";";


		#endregion const
    }
}
