/*
 * COM interop view of a macro collection. As MqMacroHelper uses it, Initialize first receives the
 * definitions data store, the macro code folder and the application object, and then Exists and
 * get_Item look up macros by name.
 */
using MqDBTools404;

namespace MqSQL10
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("E8C8E368-F0AA-11D4-9773-0001032347A0"), ComImport]
    public interface _CMqMacroCollection
    {
        [DispId(1745027073), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CMqMacro get_Item([In, Out, MarshalAs(UnmanagedType.BStr)] ref string strMacroName);
        [DispId(1610809350), MethodImpl(MethodImplOptions.InternalCall)]
        bool Exists([In, Out, MarshalAs(UnmanagedType.BStr)] ref string strMacroName);
        /// <summary>
        /// Every argument is by reference, so callers pass local variables; the application object
        /// goes as IDispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610809354)]
        void Initialize([In, Out, MarshalAs(UnmanagedType.Interface)] ref CMqDataStore oDef, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string strMacrosCodeFolder, [Optional, In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object oCenApp);
    }
}
