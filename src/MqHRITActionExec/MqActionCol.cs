/*
 * Keeps a list of VNAction objects read from tblActionExec joined to the action definitions in
 * tblDts. Load runs the query with an optional extra filter and appends one VNAction per row in
 * nID order, each built with the users store. Exists and Item look actions up by ID, while
 * GetEnumerator and Count let callers walk and size the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MqCenCore;
using MqUtilsNET;
using VNDBUtils;

namespace MqHRITActionExec
{
    /// <summary>
    /// Summary description for MqActionCol.
    /// </summary>
    public partial class MqActionCol
    {
        /// <summary>
        /// Created empty in the constructor; Load appends without clearing, so calling it twice on
        /// one instance adds the same rows again.
        /// </summary>
        private List<VNAction> _lstActions;

        #region Constructor

        public MqActionCol()
        {
            _lstActions = new List<VNAction>();
        }

        #endregion Constructor
        
        public bool Exists(int actionID)
        {
            try
            {
                return _lstActions.Exists(x => x.ID == actionID);
            }
            catch (Exception exp)
            {
                MqEventLog.LogError(exp);
                return false;
            }
        }
        
        public VNAction Item(int actionID)
        {
            try
            {
                if (Exists(actionID))
                {
                    // Find returns the first action with that ID, so if the list held duplicates,
                    // Item would never return the later ones.
                    return _lstActions.Find(x => x.ID == actionID);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exp)
            {
                MqEventLog.LogError(exp);
                return null;
            }
        }
        
        /// <summary>
        /// A public GetEnumerator lets foreach walk an MqActionCol through the C# pattern, without
        /// the class implementing IEnumerable.
        /// </summary>
        public List<VNAction>.Enumerator GetEnumerator()
        {
            return _lstActions.GetEnumerator();
        }

        public int Count
        {
            get { return _lstActions.Count; }
        }

        public bool Load(string where, VNDataStore actionsDB, VNDataStore usersDB)
        {
            try
            {
                // The LEFT JOIN keeps execution rows that have no matching definition, and the IS
                // NULL test lets them through the state filter, since their Action_State reads as
                // NULL.
                string query = "SELECT [A].[nID], [A].[nCompositeID], [A].[nActionID], [A].[nOrder], [A].[nStatus], [A].[dTimestampStart], [A].[dTimestampEnd], "
                    + "[B].[tBriefDescription], [B].[" + VNAction.DtsFields.EventType.Name + "], [B].[Action_Type], [B].[nSubstateID], [B].[nPrevActID], "
                    + "[B].[Ticket_ID], [B].[Ticket_State],[B].[Ticket_Owner], [B].[Ticket_Status],[B].[Ticket_Default_Values], "
                    + "[B].[Command], [B].[E_mail_To], [B].[E_mail_Cc],[B].[E_mail_From], [B].[E_mail_Subject], [B].[E_mail_Body], "
                    + "[B].[E_mail_Body_Is_HTML], [B].[Action_Task], [B].[AD_Group_Name], [B].[AD_Username], [B].[AD_Password], "
                    + "[B].[AD_OU], [B].[AD_Domain], [B].[AD_First_Name], [B].[AD_Last_Name], [B].[AD_Home_Directory], [B].[Employee_ID], [B].[Start_No_Earlier_Than] "
                    + "FROM [tblActionExec] AS A "
                    + "LEFT JOIN [tblDts] AS B ON [A].[nActionID]=[B].[nID] "
                    + "WHERE ([B].[Action_State]<>" + (int)VNAction.ActionStatus.Inactive + " OR [B].[Action_State] IS NULL)";
                // An empty where adds no filter; a null where throws on Length, which is caught
                // below, and Load returns false.
                if (where.Length > 0)
                {
                    // The caller's condition is wrapped in parentheses so that an OR inside it
                    // stays grouped and is ANDed with the state filter as a whole.
                    query += " AND (" + where + ")";
                }
                query += " ORDER BY [A].[nID]";
                MqEventLog.LogInformation("Load Actions Col with " + query, MqEventLog.EventLogLevel.DetailedDebug);
                using (DataTable dt = actionsDB.ExecuteQuery(query).Tables[0])
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            VNAction newAction = new VNAction(usersDB);
                            newAction.Load(row);
                            _lstActions.Add(newAction);
                        }
                    }
                }
                // True means the query ran, even if it returned no rows; any failure is logged and
                // reported as false.
                return true;
            }
            catch (Exception e)
            {
                MqEventLog.LogError(e);
                return false;
            }
        }
    }
}
