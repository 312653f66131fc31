/*
 * Event types passed to the action-adding calls, numbered 1 through 6, with Custom last.
 */
namespace MqHRITActionExec
{
    using System;
    
    using System.Runtime.InteropServices;

    [Guid("D285DFA5-B83E-4b4e-A496-2043A2B2DA02")]
    public enum actionEventType
    {
        provisioning = 1,
        deprovisioning = 2,
        hiringApproval = 3,
        request = 4,
        repair = 5,
        Custom = 6
    }
}
