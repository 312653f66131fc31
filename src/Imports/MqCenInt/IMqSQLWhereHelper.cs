/*
 * COM interop declaration of a single FormatValue call, which takes a string value, two integer
 * codes and a flag, and returns a BSTR string.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
	
namespace MqCenInt
{
	[System.Runtime.InteropServices.Guid("E87F8B72-2604-4710-A49B-A9747BDB2623"), System.Runtime.InteropServices.ComImport()]
	public interface IMqSQLWhereHelper
	{
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809346)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string FormatValue([In] [MarshalAs(UnmanagedType.BStr)] string strValue, [In] int lngDataType, [In] int lngExecuterProviderType, [In] bool fChoiceFieldsByValue);
	}
}
