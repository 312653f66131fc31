/*
 * Queues an email for an action by inserting one row into the tblMailQueue table rather than
 * sending it directly. A recipient and a sender are required. Every address, subject and body
 * field has its macros resolved and written back onto the action. By execution mode, the message
 * is then logged, queued, or both. The action is marked Success and saved either way, so in
 * Execute mode Success means the row was added, not that the mail was delivered.
 */
using System;
using ADODB;
using MqUtilsNET;
using MqCenCore;
using MqDBTools404;
using VNDBUtils;
using MqCenX20;

namespace MqHRITActionExec
{
    class MqEmail
    {
        /// <summary>
        /// Returns the save result, or false when the recipient or sender is empty or anything
        /// throws.
        /// </summary>
        public Boolean HandleSendEmail(IMqCenApp cenApp, CMqProject actionsProject, VNAction actTemp, CMqDataStore actionsDB, ExecutableActions.ExecuteMode execMode)
        {
            try
            {
                bool blnReturn = false;

                actTemp.ExecStart = DateTime.Now;

                cenDSConnectionReturnEnum status = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;

                // The check runs on the raw values before macro resolution, so a macro that
                // resolves to empty text still passes.
                if (actTemp.EmailTo != "" && actTemp.EmailFrom != "")
                {
                    // A new queue ID is taken before the mode is checked, so it is fetched even in
                    // Log mode, where no row is written.
                    int mailQueueID = MqCenUtils.GetNewID(actionsDB.GetConnection(ref status), "tblMailQueue", Constants.FLD_ID);

                    MqMacroHelper oMacroHelper = new MqMacroHelper();

                    // The resolved values replace the action's own fields, so the later save
                    // stores the resolved text rather than the macros.
                    actTemp.EmailTo = oMacroHelper.ResolveMacros(actTemp.EmailTo, false, actTemp.ID, actionsProject, cenApp);
                    actTemp.EmailFrom = oMacroHelper.ResolveMacros(actTemp.EmailFrom, false, actTemp.ID, actionsProject, cenApp);
                    actTemp.EmailCc = oMacroHelper.ResolveMacros(actTemp.EmailCc, false, actTemp.ID, actionsProject, cenApp);
                    actTemp.EmailSubject = oMacroHelper.ResolveMacros(actTemp.EmailSubject, false, actTemp.ID, actionsProject, cenApp);
                    actTemp.EmailBody = oMacroHelper.ResolveMacros(actTemp.EmailBody, false, actTemp.ID, actionsProject, cenApp);

                    if (execMode == ExecutableActions.ExecuteMode.Log || execMode == ExecutableActions.ExecuteMode.LogAndExecute)
                    {
                        var log = new MqLogToFile(cenApp);
                        log.LogAction("Running Action " + actTemp.ID + " in log mode - Email would have been sent to " + actTemp.EmailTo + " from " + actTemp.EmailFrom + " with subject: " + actTemp.EmailSubject + "; and body: " + actTemp.EmailBody);
                    }

                    if (execMode == ExecutableActions.ExecuteMode.Execute || execMode == ExecutableActions.ExecuteMode.LogAndExecute)
                    {
                        // Attachments and reply-to are empty, the message ID is 0, and no read
                        // receipt is requested.
                        AddMailQueueRow(mailQueueID, actTemp.EmailFrom, actTemp.EmailTo, actTemp.EmailCc, actTemp.EmailSubject, actTemp.EmailBody, "", actTemp.EmailBodyIsHTML, "", 0, false, actionsDB);
                    }

                    actTemp.ExecStatus = VNAction.ExecutionStatus.Success;
                    actTemp.ExecEnd = DateTime.Now;

                    blnReturn = actTemp.Save(actionsDB);
                }
                else
                {
                    MqEventLog.LogWarning("There must be both a recipient and a sender for the email (Action ID: " + actTemp.ID + ")");
                }

                return blnReturn;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        private void AddMailQueueRow(int id, string from, string recipients, string cc, string subject, string bodyText, string attachments, bool htmlBody, string replyTo, int messageID, bool requireReceipt, CMqDataStore actionsDat)
        {
            // Both booleans are stored as 0 or 1 integers in the queue row.
            int htmlBodyInt = 0;

            if (htmlBody)
            {
                htmlBodyInt = 1;
            }

            int requireReceiptInt = 0;

            if (requireReceipt)
            {
                requireReceiptInt = 1;
            }

            //Adding to table
            Recordset rstTable = new Recordset();

            cenDSConnectionReturnEnum status = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;

            // The WHERE 0=1 filter returns no rows, giving an empty, updatable recordset with the
            // table's columns to add the new row to.
            rstTable.Open("SELECT * FROM " + MqCenUtils.BracketString("tblMailQueue") + " WHERE 0=1", actionsDat.GetConnection(ref status), CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, 1);

            // The two arrays are matched by position, so a field added to one must go at the same
            // index in the other.
            object[] amQueueAddFieldNames = { Constants.FLD_ID, Constants.FLD_FROM, Constants.FLD_RECIPIENTS, Constants.FLD_CC, Constants.FLD_SUBJECT, Constants.FLD_BODY_TEXT, Constants.FLD_mATTACHMENTS, Constants.FLD_HTML_BODY, Constants.FLD_REPLY_TO, Constants.FLD_MESSAGE_ID, Constants.FLD_REQUIRE_RECEIPT };
            object[] amQueueAddFieldValues = { id, from, recipients, cc, subject, bodyText, attachments, htmlBodyInt, replyTo, messageID, requireReceiptInt };

            try
            {
                // AddNew with field and value arrays posts the row in one call, so no separate
                // Update precedes the Close.
                rstTable.AddNew(amQueueAddFieldNames, amQueueAddFieldValues);
            }
            finally
            {
                // The recordset is closed even when the insert throws. The exception still reaches
                // HandleSendEmail, which logs it and returns false.
                rstTable.Close();
            }
        }
    }
}
