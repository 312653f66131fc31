/*
 * COM interop declaration of a record manager that writes and reads records identified by an
 * integer ID.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
	
namespace MqCenX20
{
	[System.Runtime.InteropServices.Guid("32019109-E076-4281-BDF7-D872D0E401C6"), System.Runtime.InteropServices.ComImport()]
	public interface _IMqRecordsMgr
	{
        #region Methods

        /// <summary>
        /// The record information and the record ID go by reference as BSTR and int. The three
        /// flags after them default to false when omitted, and blnRecordUpdated comes back through
        /// the last reference argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809347)]
        bool Update([In, Out, MarshalAs(UnmanagedType.BStr)] ref string strRecordInformations, [In, Out] ref int lngRecordID, [In, Out, Optional, DefaultParameterValue(false)] ref bool blnUrlDecode, [In, Optional, DefaultParameterValue(false)] bool blnConvertFieldValuesToUTF16ForSave, [In, Optional, DefaultParameterValue(false)] bool blnOnlyUpdateIfChanged, [In, Out, Optional, DefaultParameterValue(false)] ref bool blnRecordUpdated);

        /// <summary>
        /// Returns a BSTR for the fields named in strFieldsName of record lngRecordID; the
        /// condition field and value are optional.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809352)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInfo([In, Out] ref int lngRecordID, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string strFieldsName, [In, Optional, MarshalAs(UnmanagedType.BStr)] string strConditionFieldName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varConditionValue);

        #endregion

    }
}
