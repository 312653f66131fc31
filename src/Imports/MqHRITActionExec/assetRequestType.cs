/*
 * Kinds of request passed to GenerateRequestAction: request is 1, role is 2.
 */
namespace MqHRITActionExec
{
    using System;
    
    using System.Runtime.InteropServices;

    [Guid("09CDEF05-9BE6-4fc0-AC4F-71925E43F20B")]
    public enum assetRequestType
    {
        request = 1,
        role = 2
    }
}
