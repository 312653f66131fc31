/*
 * Contract for asset requests. GenerateRequestAction takes asset type and ID, the assets store,
 * the actions project and a request type, and returns an int. Fulfill returns a bool and may set
 * sMsg.
 */
namespace MqHRITActionExec
{
    using System;
    
    using System.Runtime.InteropServices;
    using MqDBTools404;
    using MqCenX20;

    [Guid("FFC0802A-8E54-4b41-837A-E4C405304E5D")]
    public interface IVNAssetMgr
    {
        int GenerateRequestAction(int iAssetType, int iAssetID, CMqDataStore dsAssetsDat, CMqProject oActionsProj, assetRequestType iRequestType);

        bool Fulfill(int iAssetID, int iRequestActionID, IMqCenApp objCenApp, ref string sMsg);

    }
}
