/*
 * Recomputes a bulk asset's stock figures and writes them back to its record. Purchased quantity
 * and cost are summed from the purchase line items linked to the asset. Allocated quantity is
 * summed from the child assets that are not inactive and whose Related_Bulk_Asset points at it.
 * GetTotals derives current stock, average unit cost and amount to order from these totals and the
 * asset's Maximum_Quantity. SetAllocatedTotals opens its own session and asset project around the
 * work, while SetBulkAssetAllocatedTotals uses a project the caller already holds. The private
 * helpers log and rethrow errors, which GetTotals turns into a false result so nothing is written.
 */
using System;
using System.Linq;
using VNDBUtils;
using MqCenCore;
using MqCenX20;
using MqUtilsNET;

namespace MqHRITActionExec
{
    /// <summary>
    /// CensusVN implementation of the IVNAssetAllocation interface.
    /// </summary>
    public class VNAssetAllocation : IVNAssetAllocation
    {
        /// <summary>
        /// Call to update Total Allocated field on bulk asset item. Determined by looking at the related purchase records to find all the
        /// quantities purchased and by looking at all other assets related to it. (Those individual assets/equipment that have this as their
        /// parent asset.)
        /// </summary>
        /// <param name="lngAssetID">ID of the bulk asset.</param>
        /// <returns>true if successful.</returns>
        public bool SetAllocatedTotals(int lngAssetID, CMqProject objAssetProject)
        {
            // Stays false when the session cannot be opened or something throws; otherwise it
            // carries SetBulkAssetAllocatedTotals' result.
            bool bResult = false;

            try
            {
                MqEventLog.LogInformation("SetAllocatedTotals - Start");

                // Open a session
                VNLogonInfoFile svcLogonInfoFile = new VNLogonInfoFile(VNLogonInfoFile.GetServiceLogonInfoFile());
                // The session is opened from the service logon info file rather than taken from a
                // caller, and it is closed again before returning.
                MqCensusSessionCore censusSession = new MqCensusSessionCore();
                if (censusSession.OpenTrustedSession(svcLogonInfoFile.User, svcLogonInfoFile.CenSessionFile, "YOUR_TRUSTED_SESSION_KEY"))
                {
                    VNProject assetProject = censusSession.OpenProject(VNProject.ProjTemplate.eAssets);
                    bResult = SetBulkAssetAllocatedTotals(lngAssetID, assetProject);

                    // The project is closed before the session that opened it.
                    assetProject.Close();
                    censusSession.CloseSession();
                    MqEventLog.LogInformation("SetAllocatedTotals - End");
                }
                else
                {
                    MqEventLog.LogWarning("In SetAllocatedTotals, failed to open session");
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }

            return bResult;
        }

        /// <summary>
        /// Writes the six derived figures to the bulk asset in one Update call. The short-circuit
        /// makes an ID of zero or less return false before any query runs. A false from GetTotals
        /// also leaves the record untouched. Cost values are rounded to two places with Math.Round,
        /// which rounds decimal midpoints to even: 12.345 becomes 12.34 and 12.355 becomes 12.36.
        /// </summary>
        public bool SetBulkAssetAllocatedTotals(int lngAssetID, VNProject assetProject)
        {
            try
            {
                int lngCurrentStock = 0;
                int lngTotalAllocated = 0;
                int lngTotalPurchased = 0;
                decimal costTotal = 0;
                decimal avgUnitCost = 0;
                int lngAmountToOrder = 0;
                bool rc = false;

                if (lngAssetID > 0 && GetTotals(ref lngCurrentStock, ref lngTotalAllocated, ref lngTotalPurchased, ref costTotal, ref avgUnitCost, ref lngAmountToOrder, lngAssetID, assetProject))
                {
                    FieldValueCollection vals = new FieldValueCollection(assetProject);
                    vals.Add(Asset.DtsFields.Current_Quantity, lngCurrentStock);
                    vals.Add(Asset.DtsFields.Total_Allocated, lngTotalAllocated);
                    vals.Add(Asset.DtsFields.Total_Purchased, lngTotalPurchased);
                    vals.Add(Asset.DtsFields.Total_Costs_Over_Time, Math.Round(costTotal, 2));
                    vals.Add(Asset.DtsFields.Average_Total_Cost_Per_Unit, Math.Round(avgUnitCost, 2));
                    vals.Add(Asset.DtsFields.Amount_to_Order, lngAmountToOrder);

                    MqEventLog.LogInformation($"Call update rec {lngAssetID} with {vals.ToStringIDs()}");
                    assetProject.Records.Update(lngAssetID, vals);
                    rc = true;
                }
                return rc;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Fills all six figures through ref parameters and returns true, or returns false when any
        /// helper throws. Example: two purchases of 4 and 6 units costing 125.50 in total, active
        /// child assets holding 4 units and a Maximum_Quantity of 20 give purchased 10, average
        /// cost 12.55, stock 6 and amount to order 14.
        /// </summary>
        private bool GetTotals(ref int lngCurrentStock, ref int lngTotalAllocated, ref int lngTotalPurchased, ref decimal costTotal, ref decimal avgUnitCost, ref int lngAmountToOrder, int assetID, VNProject assetProject)
        {
            try
            {
                int lngMaxQty = 0;

                // Initialize ref params
                lngTotalPurchased = 0;
                // The outputs are zeroed first, so values the caller passed in never survive into
                // the result.
                lngCurrentStock = 0;
                lngTotalAllocated = 0;
                costTotal = 0;
                avgUnitCost = 0;
                lngAmountToOrder = 0;

                // costTotal is filled by GetTotalPurchased through its ref parameter.
                lngTotalPurchased = this.GetTotalPurchased(ref costTotal, assetID, assetProject);
                lngTotalAllocated = this.GetTotalAllocated(assetID, assetProject);

                // Get the max long quantities
                DtsRecord rec = assetProject.Records.GetRecord(assetID);
                // A missing asset record leaves the maximum at 0, so amount to order comes out 0
                // unless stock is negative.
                if (rec != null)
                {
                    lngMaxQty = rec.GetFieldValueL(Asset.DtsFields.Maximum_Quantity);
                }

                // This guards the division; with nothing purchased the average cost stays 0.
                if (lngTotalPurchased > 0)
                {
                    avgUnitCost = costTotal / lngTotalPurchased;
                }

                // Stock can go negative when more is allocated than purchased; for example, 5
                // purchased and 7 allocated gives -2.
                lngCurrentStock = lngTotalPurchased - lngTotalAllocated;

                lngAmountToOrder = lngMaxQty - lngCurrentStock;
                // Clamped at zero: a maximum of 5 with a stock of 8 gives 5 - 8 = -3, which
                // becomes 0.
                if (lngAmountToOrder < 0)
                {
                    lngAmountToOrder = 0;
                }
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Sums Quantity and Total over the purchase line items linked to the asset. The linked IDs
        /// come from GetRelPurchases in the main database, while the line items are read from the
        /// labor database's tblDts with an IN condition on their IDs. When there are no linked IDs
        /// (null), both totals stay 0.
        /// </summary>
        private int GetTotalPurchased(ref decimal costTotal, int assetID, VNProject assetProject)
        {
            try
            {
                int lngPurchaseTotal = 0;
                costTotal = 0;

                int[] ids = GetRelPurchases(assetID, assetProject);
                if (ids !=  null)
                {
                    SQLStatementBuilder sb = new SQLStatementBuilder();
                    string[] fields = new string[] { PurchaseLineItem.DtsFields.Quantity.Name, PurchaseLineItem.DtsFields.Total.Name };
                    sb.Select(fields, "tblDts");
                    sb.AddINCondition(PurchaseLineItem.DtsFields.ID.Name, ids);
                    System.Data.DataSet ds = assetProject.DataStore(VNDataStore.DataStoreType.LaborDB).ExecuteQuery(sb);
                    if (ds != null)
                    {
                        foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                        {
                            lngPurchaseTotal += row.GetL(PurchaseLineItem.DtsFields.Quantity.Name);
                            costTotal += row.GetC(PurchaseLineItem.DtsFields.Total.Name);
                        }
                    }
                }
                MqEventLog.LogInformation($"Total purchased for asset {assetID}={lngPurchaseTotal}. Total cost={costTotal}");
                return lngPurchaseTotal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Sums Quantity over the asset records whose Related_Bulk_Asset is this asset, leaving out
        /// those with inactive status. As a result, a child asset set to inactive no longer counts
        /// against stock.
        /// </summary>
        private int GetTotalAllocated(int assetID, VNProject assetProject)
        {
            try
            {
                int lngTotalAllocated = 0;

                SQLStatementBuilder sb = new SQLStatementBuilder();
                sb.Select(Asset.DtsFields.Quantity.Name, "tblDts");
                sb.AddEqualCondition(Asset.DtsFields.Related_Bulk_Asset, assetID);
                sb.AddNotEqualCondition(Asset.DtsFields.Status, (int)Asset.AssetStatus.inactive);
                System.Data.DataSet ds = assetProject.ExecuteQuery(sb);
                if (ds != null)
                {
                    foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                    {
                        lngTotalAllocated += row.GetL(Asset.DtsFields.Quantity.Name);
                    }
                }
                MqEventLog.LogInformation($"Total allocated for asset {assetID}={lngTotalAllocated}");
                return lngTotalAllocated;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the purchase IDs linked to the asset from the tblAssetPurch link table, matching
        /// the asset on nID and returning nRelID. The ID is an int, so it goes into the SQL text as
        /// digits only.
        /// </summary>
        private int[] GetRelPurchases(int lngAssetID, VNProject objAssetProject)
        {
            try
            {
                string sSql = $"SELECT [nRelID] FROM [tblAssetPurch] WHERE [nID]={lngAssetID}";
                return objAssetProject.DataStore(VNDataStore.DataStoreType.MainDB).Execute_GetIDs(sSql);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                throw;
            }
        }
    }
}
