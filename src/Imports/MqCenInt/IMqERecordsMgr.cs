/*
 * COM interop declaration for reading one field of a record, given its integer ID and a field
 * name, with the value returned as a VARIANT.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
	
namespace MqCenInt
{
	[System.Runtime.InteropServices.Guid("5531851A-93A0-488D-AC8F-B2C96C388472"), System.Runtime.InteropServices.ComImport()]
	public interface IMqERecordsMgr
	{
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1745027079)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetValueOfField([In] int lngRecordID, [In] [MarshalAs(UnmanagedType.BStr)] string strFieldName);

	}
}
