/*
 * Creates asset request actions, ties assets to them and allocates assets for approved ones.
 * GenerateRequestAction builds a new action record from the request asset and its asset type. It
 * sets submitter, requested-for person, owner, voters per approval level, priority, minimum voters
 * and a status derived from the approvers found and the type's allocation rule.
 * HandlePendingRequests later takes pending actions whose status is eApproved_2B or eApproved_3B
 * and has an asset allocated for each. Fulfill ties a given asset to a request by copying its
 * user-entered fields and recording one more fulfilment. GenerateRequestAction and the helpers it
 * calls work through _session, so Initialize runs before them and Terminate closes the session
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VNDBUtils;
using MqCenCore;
using MqCenInt;
using MqCenX20;
using MqUtilsNET;

namespace MqHRITActionExec
{
    public partial class VNAssetMgr : IVNAssetMgr
    {
        /// <summary>
        /// Opened by Initialize and cleared by Terminate; null means no session is held.
        /// </summary>
        private MqCensusSessionCore _session;

        /// <summary>
        /// The fields of a request that its user enters, copied to the asset that fulfils it.
        /// </summary>
        private static readonly VNDBUtils.DeclaredDtsField[] UserEnteredFields = { Asset.DtsFields.Submitter, Asset.DtsFields.Allocated_To_Person };

        /// <summary>
        /// Opens a session from the service logon info file only when none is held, so repeated
        /// calls reuse it until Terminate.
        /// </summary>
        private void Initialize()
        {
            if (_session == null)
            {
                _session = new MqCensusSessionCore();
                VNLogonInfoFile svcLogonInfoFile = new VNLogonInfoFile(VNLogonInfoFile.GetServiceLogonInfoFile());
                _session.OpenTrustedSession(svcLogonInfoFile.User, svcLogonInfoFile.CenSessionFile, "YOUR_TRUSTED_SESSION_KEY");
            }
        }

        /// <summary>
        /// Closes and forgets the session so the next Initialize opens a fresh one; with no session
        /// held it does nothing.
        /// </summary>
        private void Terminate()
        {
            if (_session != null)
            {
                _session.CloseSession();
                _session = null;
            }
        }

        /// <summary>
        /// Fulfill the specified request by copying user entered fields to the given asset and initializing it for assignment.
        /// </summary>
        public bool Fulfill(int iAllocatedAssetID, int iRequestActionID, IMqCenApp cenApp, ref string sMsg)
        {
            // Becomes true only through AllocateToPerson. When the request names no person, the
            // copy and fulfilment update can still run while the result stays false.
            bool bRet = false;

            try
            {
                sMsg = "";
                bRet = false;
                // This method works in a session built on the caller's application, not on
                // _session, so it needs no Initialize.
                MqCensusSessionCore censusSess = new MqCensusSessionCore(cenApp);
                // The app's current project is remembered here and reopened near the end of the
                // normal path.
                object projectId = cenApp.CurrentProject.ProjectID;
                VNProject assetProject = censusSess.Projects.Get(VNProject.ProjTemplate.eAssets);
                VNProject actionsProject = censusSess.Projects.Get(VNProject.ProjTemplate.eActions);
                RequestAction reqActionRec = new RequestAction(assetProject, actionsProject, iRequestActionID);
                reqActionRec.Load();
                // The action points at the request asset, whose Number_Requested limits how many
                // fulfilments are recorded here.
                int iRequestAssetID = reqActionRec.AssetRequestID;
                int iFulfilled = reqActionRec.GetNumFulfilled();

                DtsRecord reqAssetRec = assetProject.Records.GetRecord(iRequestAssetID);
                if (reqAssetRec != null)
                {
                    int iRequested = reqAssetRec.GetFieldValueL(Asset.DtsFields.Number_Requested);
                    // Example: with 3 requested and 2 fulfilled, the copy goes ahead and
                    // fulfilment is recorded as 3 of 3. With 3 already fulfilled, only the message
                    // is set.
                    if (iFulfilled < iRequested)
                    {
                        // Allocation and fulfilment follow only a successful copy, so an asset
                        // whose fields could not be copied is not counted against the request.
                        if (CopyTo(iRequestAssetID, iAllocatedAssetID, assetProject.MqProject))
                        {
                            // The person is read from the request asset, the same value CopyTo has
                            // just copied into Allocated_To_Person on the given asset.
                            int iRequestedFor = MqCenUtils.IfNullL(GetValueOfField(assetProject.MqProject, iRequestAssetID, Asset.DtsFields.Allocated_To_Person.Name));
                            if (iRequestedFor > 0)
                            {
                                bRet = new AssetAllocator().AllocateToPerson(iRequestedFor, iAllocatedAssetID, assetProject.MqProject, cenApp);
                            }

                            if (iRequestActionID > 0)
                            {
                                reqActionRec.UpdateFulfillment(iFulfilled + 1, iRequested, iAllocatedAssetID);
                            }
                        }
                        else
                        {
                            sMsg = "Unable to copy the requested asset details to the asset.";
                        }
                    }
                    else
                    {
                        sMsg = "The requested number of assets have already been fulfilled.";
                    }
                }
                else
                {
                    sMsg = $"Unable to load asset record {iRequestAssetID}";
                }

                // Any message set above marks a refusal and is logged as a warning; sMsg also
                // returns it to the caller.
                if (sMsg != "")
                {
                    MqEventLog.LogWarning($"VNAssetMgr.Fulfill: {sMsg}");
                }
                cenApp.OpenProject(ref projectId, false);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                // On an exception, the caller gets the exception text in sMsg and false as the
                // result.
                sMsg = ex.Message;
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Creates the request action for a request asset and returns the new record's ID. It
        /// returns 0 when nothing was created or an error occurred.
        /// </summary>
        public int GenerateRequestAction(int iAssetType, int iAssetID, MqDBTools404.CMqDataStore dsAssetsDat, CMqProject oActionsProj, assetRequestType iRequestType)
        {
            int iActionID = 0;

            try
            {
                // Opens _session, which every helper called below relies on; Terminate further
                // down closes it.
                Initialize();

                if (_session != null)
                {
                    MqEventLog.LogInformation($"GenerateRequestAction for {iAssetID}");
                    int iRequestedFor = 0;
                    string assetTypeName = "";
                    FieldValueCollection fieldVals = new FieldValueCollection(_session.Projects.Get(VNProject.ProjTemplate.eActions));
                    // This must run before the asset-type step, because it yields the
                    // requested-for person that SetApproverVals checks against each level's exempt
                    // groups.
                    SetMappedAssetRequestActionVals(iAssetID, fieldVals, ref iRequestedFor);
                    // This step also fills assetTypeName, which the summary line below formats
                    // into the template text.
                    SetMappedAssetTypeRequestActionVals(iAssetType, fieldVals, iRequestedFor, iRequestType, iAssetID, ref assetTypeName);

                    // An empty collection means neither helper added anything, for example because
                    // both failed to read their records; then no action is created and 0 is
                    // returned.
                    if (fieldVals.Count > 0)
                    {
                        // A fixed template record in the actions project supplies the name,
                        // approval question and summary text.
                        DtsRecord templateActionRec = new DtsRecord(_session, _session.Projects.Get(VNProject.ProjTemplate.eActions), 366);

                        if (templateActionRec != null)
                        {
                            fieldVals.Add(VNAction.DtsFields.Name, templateActionRec.GetFieldValueS(VNAction.DtsFields.Name));
                            fieldVals.Add(VNAction.DtsFields.ApprovalQuestion, templateActionRec.GetFieldValueS(VNAction.DtsFields.ApprovalQuestion));
                            // The template summary is formatted with the asset type name as its
                            // only argument.
                            fieldVals.Add(VNAction.DtsFields.Summary, MqCenUtils.FormatString(templateActionRec.GetFieldValueS(VNAction.DtsFields.Summary), new string[] { assetTypeName }));
                        }

                        // These fixed values link the action to the request asset and asset type
                        // and mark it as a started, mandatory, local, system-initiated action.
                        fieldVals.Add(VNAction.DtsFields.Asset_Request_ID, iAssetID);
                        fieldVals.Add(VNAction.DtsFields.RequestedAssetType, iAssetType);
                        fieldVals.Add(VNAction.DtsFields.UsageType, (int)VNAction.ActionUsageType.Mandatory);
                        fieldVals.Add(VNAction.DtsFields.ActionType, (int)VNAction.ActionTypeConstants.Local);
                        fieldVals.Add(VNAction.DtsFields.EventType, (int)VNAction.ActionEventInitiator.system);
                        fieldVals.Add(VNAction.DtsFields.ActionStarted, 1);

                        MqEventLog.LogInformation($"Create Request Action with: {fieldVals.ToStringIDs()}");
                        // Create returns the new record's ID, which becomes the method's result.
                        iActionID = _session.Projects.Get(VNProject.ProjTemplate.eActions).Records.Create(fieldVals);
                    }

                    this.Terminate();
                }
                else
                {
                    MqEventLog.LogWarning("VNAssetMgr.GenerateRequestAction - session is null. Call with Initialize first");
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return iActionID;
        }

        /// <summary>
        /// Set the approval and allocation values of the request action from the asset type.
        /// </summary>
        private void SetMappedAssetTypeRequestActionVals(int iAssetType, FieldValueCollection fieldVals, int iRequestedForID, assetRequestType iRequestType, int iRequestedAsset, ref string assetTypeName)
        {
            try
            {
                int iResultStatus = 0;
                // Starts at eNotApproved_2A. It is replaced below by the status for the first
                // level that has approvers, or by eApproved_1A when no level has any.
                int iActionStatus = (int)VNAction.StdActionStatus.eNotApproved_2A;
                bool bApprovalSent = false;

                // Load all the relevant fields from the asset type related to the request asset.
                FieldValueCollection assetTypeFldVals = (new DtsRecord(_session, _session.Projects.Get(VNProject.ProjTemplate.eAssets), iAssetType)).GetFieldValues(new int[] { Asset.DtsFields.Asset_Request_Owner.ID, Asset.DtsFields.Asset_Request_Level_1_Approvers.ID, Asset.DtsFields.No_Approval_Needed_Level_1.ID, Asset.DtsFields.Asset_Request_Level_2_Approvers.ID, Asset.DtsFields.No_Approval_Needed_Level_2.ID, Asset.DtsFields.Asset_Request_Level_3_Approvers.ID, Asset.DtsFields.No_Approval_Needed_Level_3.ID, Asset.DtsFields.Asset_Request_Priority.ID, Asset.DtsFields.Name.ID, Asset.DtsFields.Approval_Needed_For.ID, Asset.DtsFields.Minimum_Approvers_Required.ID, Asset.DtsFields.Allocation_Rule.ID });
                // Form Specific Setup from the Asset Type
                int submitter = assetTypeFldVals.GetValueL(Asset.DtsFields.Asset_Request_Owner);
                if (submitter > 0)
                {
                    fieldVals.Add(VNAction.DtsFields.Owner, submitter);
                }

                // Approvers are set for every level; the approval starts at the first level that has approvers.
                if (SetApproverVals(fieldVals, assetTypeFldVals, iRequestedForID, iRequestedAsset, 1) && !bApprovalSent)
                {
                    // SetApproverVals is the left operand of &&, so it runs and stores voters at
                    // each level; this flag only keeps the status of the first level that returned
                    // true. Example: approvers at levels 2 and 3 only give eNotApproved_3A.
                    bApprovalSent = true;
                    iActionStatus = (int)VNAction.StdActionStatus.eNotApproved_2A;
                }

                if (SetApproverVals(fieldVals, assetTypeFldVals, iRequestedForID, iRequestedAsset, 2) && !bApprovalSent)
                {
                    bApprovalSent = true;
                    iActionStatus = (int)VNAction.StdActionStatus.eNotApproved_3A;
                }

                if (SetApproverVals(fieldVals, assetTypeFldVals, iRequestedForID, iRequestedAsset, 3) && !bApprovalSent)
                {
                    bApprovalSent = true;
                    iActionStatus = (int)VNAction.StdActionStatus.eNotApproved_4A;
                }

                // Set the PriorityID - use this instead of sms group because it contains an alias to alert on if the mail profile (group) is unspecified.
                int priority = assetTypeFldVals.GetValueL(Asset.DtsFields.Asset_Request_Priority);
                if (priority > 0)
                {
                    fieldVals.Add(VNAction.DtsFields.Priority, priority);
                }

                // Returned through ref so the caller can put it into the action summary.
                assetTypeName = assetTypeFldVals.GetValueS(Asset.DtsFields.Name);

                if (bApprovalSent == false)
                {
                    // No Approvers on Request Requirements - Set to Active
                    iActionStatus = (int)VNAction.StdActionStatus.eApproved_1A;
                }

                // Always check are approvals required
                int iApprovalNeededFor = assetTypeFldVals.GetValueL(Asset.DtsFields.Approval_Needed_For);
                // A zero Approval_Needed_For, or an allocation rule of none, skips
                // GetRequestActionStatus and keeps the status chosen from the approvers.
                if (iApprovalNeededFor > 0)
                {
                    AssetType.RequestAllocationRuleType approvalProcessType = (AssetType.RequestAllocationRuleType)assetTypeFldVals.GetValueL(Asset.DtsFields.Allocation_Rule);
                    if (approvalProcessType != AssetType.RequestAllocationRuleType.none)
                    {
                        iResultStatus = GetRequestActionStatus(iRequestType, (AssetType.ApprovalNeededFor)iApprovalNeededFor, approvalProcessType, iActionStatus, bApprovalSent);
                    }
                }

                // GetRequestActionStatus returns 0 when neither its approval match nor the
                // allocation rule picks a status, and also on error; in that case the
                // approver-based status stands.
                if (iResultStatus <= 0)
                {
                    iResultStatus = iActionStatus;
                }

                fieldVals.Add(VNAction.DtsFields.Status, iResultStatus);

                int numApproversReq = assetTypeFldVals.GetValueL(Asset.DtsFields.Minimum_Approvers_Required);
                // Written even when 0, unlike owner and priority, which are only added when
                // positive.
                fieldVals.Add(VNAction.DtsFields.Minimum_Voters, numApproversReq);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Reads the approver groups and exempt groups for one level, 1 to 3. If the level has
        /// approvers and the requested-for person is not exempt, it resolves macros in the approver
        /// list against the request asset record and stores the list in that level's Voters_ID
        /// field. It returns true only in that case. Example: if level 2 lists approvers and the
        /// requester belongs to a group in No_Approval_Needed_Level_2, Voters_ID2 is left unset and
        /// false is returned.
        /// </summary>
        private bool SetApproverVals(FieldValueCollection fieldVals, FieldValueCollection assetTypeFldVals, int iRequestedForID, int iRequestedAsset, int approvalLevel)
        {
            bool rc = false;
            try
            {
                VNDBUtils.DeclaredDtsField assetAssetRequestLevelXApproversField = null;
                VNDBUtils.DeclaredDtsField assetNoApprovalNeededLevelXField = null;
                VNDBUtils.DeclaredDtsField actionVotersXField = null;

                switch (approvalLevel)
                {
                    case 1:
                        assetAssetRequestLevelXApproversField = Asset.DtsFields.Asset_Request_Level_1_Approvers;
                        assetNoApprovalNeededLevelXField = Asset.DtsFields.No_Approval_Needed_Level_1;
                        actionVotersXField = VNAction.DtsFields.Voters_ID1;
                        break;
                    case 2:
                        assetAssetRequestLevelXApproversField = Asset.DtsFields.Asset_Request_Level_2_Approvers;
                        assetNoApprovalNeededLevelXField = Asset.DtsFields.No_Approval_Needed_Level_2;
                        actionVotersXField = VNAction.DtsFields.Voters_ID2;
                        break;
                    case 3:
                        assetAssetRequestLevelXApproversField = Asset.DtsFields.Asset_Request_Level_3_Approvers;
                        assetNoApprovalNeededLevelXField = Asset.DtsFields.No_Approval_Needed_Level_3;
                        actionVotersXField = VNAction.DtsFields.Voters_ID3;
                        break;
                }

                // Get the approver groups from the asset type.
                string appGroupsToken = assetTypeFldVals.GetValueS(assetAssetRequestLevelXApproversField);

                if (!string.IsNullOrEmpty(appGroupsToken))
                {
                    // Get the specify employees to NOT make approvers based on this value.
                    string noApproversToken = assetTypeFldVals.GetValueS(assetNoApprovalNeededLevelXField);

                    if (!ApprovalNotRequired(iRequestedForID, noApproversToken))
                    {
                        MultiChoiceValues assetRequestApprovers = new MultiChoiceValues(appGroupsToken);

                        DtsRecord srcRec = new DtsRecord(_session, _session.OpenProject(VNProject.ProjTemplate.eAssets), iRequestedAsset);
                        assetRequestApprovers.ResolveMacros(srcRec, true);
                        fieldVals.Add(actionVotersXField, assetRequestApprovers.GetValue());
                        rc = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return rc;
        }

        /// <summary>
        /// Called by SetMappedAssetTypeRequestActionVals to set the Request Status value dependent on the approval requirements
        /// </summary>
        /// <param name="requestAllocationRule">Asset Type Allocation Rule value.</param>
        private int GetRequestActionStatus(assetRequestType iRequestType, AssetType.ApprovalNeededFor iApprovalNeeded, AssetType.RequestAllocationRuleType requestAllocationRule, int iDefaultApprovalStatus, bool bHasApprovers)
        {
            try
            {
                int result = 0;

                // With approvers present, the default approval status is kept only when the
                // request type matches Approval_Needed_For. Role requests need requestsForRoles or
                // all, and asset requests need assetRequests or all.
                if (bHasApprovers)
                {
                    if (iRequestType == assetRequestType.role)
                    {
                        if (iApprovalNeeded == AssetType.ApprovalNeededFor.requestsForRoles || iApprovalNeeded == AssetType.ApprovalNeededFor.all)
                        {
                            result = iDefaultApprovalStatus;
                        }
                    }

                    if (iRequestType == assetRequestType.request)
                    {
                        if (iApprovalNeeded == AssetType.ApprovalNeededFor.assetRequests || iApprovalNeeded == AssetType.ApprovalNeededFor.all)
                        {
                            result = iDefaultApprovalStatus;
                        }
                    }
                }

                // Otherwise the allocation rule decides: onRequest gives eApproved_3B,
                // whenApproved gives eApproved_2B and whenApprouvedManually gives eApproved_1A,
                // while any other rule leaves 0. Example: an asset request whose type needs
                // approval only for roles, with rule whenApproved, gets eApproved_2B even though
                // approvers were set.
                if (result == 0)
                {
                    switch (requestAllocationRule)
                    {
                        case AssetType.RequestAllocationRuleType.onRequest:
                            result = (int)VNAction.StdActionStatus.eApproved_3B;
                            break;

                        case AssetType.RequestAllocationRuleType.whenApproved:
                            result = (int)VNAction.StdActionStatus.eApproved_2B;
                            break;

                        case AssetType.RequestAllocationRuleType.whenApprouvedManually:
                            result = (int)VNAction.StdActionStatus.eApproved_1A;
                            break;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Set the action record fields with values from the asset record that has already been created.
        /// </summary>
        private void SetMappedAssetRequestActionVals(int iAssetID, FieldValueCollection fieldVals, ref int iRequestedFor)
        {
            // Reset before the try, so the caller sees 0 when the asset record cannot be read.
            iRequestedFor = 0;

            try
            {
                DtsRecord assetRec = new DtsRecord(_session, _session.Projects.Get(VNProject.ProjTemplate.eAssets), iAssetID);
                FieldValueCollection assetValues = assetRec.GetFieldValues(new int[] { Asset.DtsFields.Submitter.ID, Asset.DtsFields.Allocated_To_Person.ID});
                int submitter = assetValues.GetValueL(Asset.DtsFields.Submitter);
                // A value of zero or less means unset and adds nothing to the action.
                if (submitter > 0)
                {
                   fieldVals.Add(VNAction.DtsFields.Submitter, submitter);
                }

                int requestedFor = assetValues.GetValueL(Asset.DtsFields.Allocated_To_Person);
                // The requested-for person is written as both RequestedAssetOwner and EmployeeID,
                // and is returned to the caller for the approval exemption check.
                if (requestedFor > 0)
                {
                    iRequestedFor = requestedFor;
                    fieldVals.Add(VNAction.DtsFields.RequestedAssetOwner, requestedFor);
                    fieldVals.Add(VNAction.DtsFields.EmployeeID, requestedFor);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Copies the user-entered fields of the request asset to the given asset, through the project's records manager.
        /// </summary>
        private bool CopyTo(int iRequestAssetID, int iAssetID, CMqProject objProject)
        {
            try
            {
                // Reads the UserEnteredFields of the request record as XML and converts it to a
                // recordset; EOF means no row came back, so nothing is copied.
                IMqRecordsMgr recordsMgr = (IMqRecordsMgr)objProject.Record;
                string fieldNames = string.Join(";", UserEnteredFields.Select(f => f.Name));
                ADODB.Recordset rs = new MqXMLHelper().XMLStringToRecordset(recordsMgr.GetInfo(ref iRequestAssetID, ref fieldNames, null, null));
                if (rs.EOF)
                {
                    return false;
                }

                // Builds ID=value pairs joined by ';', pairing each field with recordset column i
                // by position, so the columns must come back in the order the names were joined.
                // Values are URL-encoded so that a ';' or '=' inside a value cannot split the
                // list, and urlDecode is passed as true to Update.
                string info = string.Join(";", UserEnteredFields.Select((f, i) => f.ID + "=" + MqCenUtils.URLEncode(MqCenUtils.IfNull(rs.Fields[i]))));
                bool urlDecode = true;
                bool updated = false;
                return recordsMgr.Update(ref info, ref iAssetID, ref urlDecode, false, false, ref updated);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// True for both a null reference and DBNull.Value, the two forms a missing database value
        /// can take here.
        /// </summary>
        private static bool IsNullValue(object rowVal)
        {
            try
            {
                bool result = false;
                if (rowVal == null)
                {
                    result = true;
                }
                else if (rowVal is System.DBNull)
                {
                    result = true;
                }

                return result;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads one field by name through the project's extended records manager; on error it logs
        /// and returns an empty string instead of throwing.
        /// </summary>
        private object GetValueOfField(CMqProject objProject, int iRecID, string sFieldName)
        {
            try
            {
                return ((IMqERecordsMgr)objProject.Record).GetValueOfField(iRecID, sFieldName);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return "";
            }
        }

        /// <summary>
        /// Returns true when the employee belongs to any of the ';'-separated groups in sGroups, so
        /// that level needs no approval for them. An ID of zero or less or an empty list gives
        /// false, which keeps approval required. Each name is matched by equality against the
        /// elements GetGroups returns, which for strings is exact and case-sensitive. An error also
        /// gives false.
        /// </summary>
        private bool ApprovalNotRequired(int iEmployeeID, string sGroups)
        {
            try
            {
                bool bRet = false;

                if (iEmployeeID > 0 && sGroups != "")
                {
                    IMqGroupMgr objGroupMgr = new CMqGroupMgr();
                    objGroupMgr.Initialize(_session.DataStore(VNDataStore.DataStoreType.MainDB).MQDataStore);
                    object[] usersGroups = (object[])objGroupMgr.GetGroups(false, iEmployeeID, System.Type.Missing);
                    string[] curGroups = sGroups.Split(';');
                    foreach (string strGroup in curGroups)
                    {
                        if (usersGroups.Contains(strGroup))
                        {
                            bRet = true;
                            break;
                        }
                    }
                }
                return bRet;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Called by the AssetServices every couple of minutes. Looks for RequestActions in the pending state and allocates if appropriate.
        /// </summary>
        /// <param name="cenSess">Session used to open the asset and action projects.</param>
        public bool HandlePendingRequests(MqCensusSessionCore cenSess)
        {
            try
            {
                // Get all pending requests
                VNProject assetProject = cenSess.Projects.Get(VNProject.ProjTemplate.eAssets);
                VNProject actionsProject = cenSess.Projects.Get(VNProject.ProjTemplate.eActions);

                RequestActions reqActions = new RequestActions(assetProject, actionsProject);
                // Pending requests with a status of 0 or less are skipped by the filter below.
                List<RequestAction> pending = reqActions.GetPendingFulfillment();
                AssetCreator assetCreator = new AssetCreator(assetProject);
                foreach (RequestAction act in pending.Where(act => act.Status > 0))
                {
                    // This runs before the status test below, so that test sees whatever status it
                    // leaves on the action.
                    act.ChangeStatusIfWaiting(assetProject);
                    MqEventLog.LogInformation($"VNAssetMgr.HandlePendingRequests Fulfilling Pending Requests for Allocation of Assets. Allocating: AssetType={act.RequestedAssetTypeID}; Provisioning Status of Action={act.Status} for action #{act.ID}");

                    if (act.RequestedAssetTypeID > 0)
                    {
                        // Only eApproved_2B and eApproved_3B are allocated here;
                        // GetRequestActionStatus assigns these for the whenApproved and onRequest
                        // allocation rules.
                        if (act.Status == (int)VNAction.StdActionStatus.eApproved_2B || act.Status == (int)VNAction.StdActionStatus.eApproved_3B)
                        {
                            AssetAllocator assetAllocator = new AssetAllocator(assetProject);
                            Asset assetReq = new Asset(assetProject, act.AssetRequestID);
                            int allocatedAssetID = assetAllocator.ProcessRequestedAsset(assetReq);
                            MqEventLog.LogInformation($"allocatedAssetID={allocatedAssetID}");
                            // A result of 0 or less means no asset was allocated, and the
                            // fulfilment count is left as it was.
                            if (allocatedAssetID > 0)
                            {
                                // Records one more fulfilment, together with the request asset's
                                // Number_Requested and the new asset's ID, in the same way Fulfill
                                // does.
                                act.UpdateFulfillment(act.GetNumFulfilled() + 1, assetProject.Records.GetRecord(act.AssetRequestID).GetFieldValueL(Asset.DtsFields.Number_Requested), allocatedAssetID);
                            }
                        }
                    }
                }

                // Returns true even when no request was allocated. Only an exception gives false,
                // and it ends the pass for any requests not yet reached.
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

    }
}
