/*
 * COM interop declaration for a group manager. Initialize receives a data store object as
 * IDispatch. GetGroups takes an all-groups flag, an optional user VARIANT and an optional
 * by-reference VARIANT of group IDs, and returns a VARIANT.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
	
namespace MqCenInt
{
	[System.Runtime.InteropServices.Guid("CAE16113-36D6-4720-BB85-80CB39C119B8"), System.Runtime.InteropServices.ComImport()]
	public interface IMqGroupMgr
	{
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809346)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetGroups([In] bool blnGetAllGroups, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object User, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object arrGroupIDs);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809347)]
        void Initialize([In] [MarshalAs(UnmanagedType.IDispatch)] object objUsersDS);

	}
}
