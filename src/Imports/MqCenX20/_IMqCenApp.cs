/*
 * COM interop view of the application object. Read-only properties expose the data store
 * collection, the server location string, the project collection and the current project, and
 * OpenProject opens a project and returns it. Every member is called through COM by its DispId:
 * strings cross as BSTR and objects as COM interfaces, so each returned object is a
 * runtime-callable wrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace MqCenX20
{
    [System.Runtime.InteropServices.Guid("0D8123F1-489E-4157-BB07-1024C1CF38F9"), System.Runtime.InteropServices.ComImport()]
    public interface _IMqCenApp
    {
        [DispId(1745027079)]
        MqDBTools404.CMqDataStoreCollection DataStores
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1745027079)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1745027078)]
        string ServerLocation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1745027078)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1745027076)]
        CMqProjectCollection Projects
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1745027076)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809354)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CMqProject OpenProject([In, Out, MarshalAs(UnmanagedType.Struct)] ref object project, [In, Out, Optional] ref bool fServerFiles);

        [DispId(1745027072)]
        CMqProject CurrentProject
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1745027072)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
