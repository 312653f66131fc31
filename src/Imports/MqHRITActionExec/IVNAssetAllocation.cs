/*
 * Contract with one call that takes an asset ID and an asset project and returns a bool.
 */
using MqCenX20;

namespace MqHRITActionExec
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("60871559-9BB4-43a7-91C7-A8D54C9686FA")]
    public interface IVNAssetAllocation
    {
        bool SetAllocatedTotals(int lngAssetID, CMqProject objAssetProject);

    }
}
