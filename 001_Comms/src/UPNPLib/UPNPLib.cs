/*
 * Declares COM interop interfaces for an asynchronous UPnP device search. CreateAsyncFind takes a
 * type URI, flags and a callback object, and returns an int. StartAsyncFind and CancelAsyncFind
 * take that int, so CreateAsyncFind comes first. The callback's notifications carry the same int,
 * and each added device is read through string properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UPNPLib
{
    [Guid("ADDA3D55-6F72-4319-BFF9-18600A539B10")]
    [ComImport]
    public interface IUPnPDeviceFinder
    {
        /// <summary>
        /// Methods of a ComImport interface are bound by vtable position, so their declared order
        /// must not change.
        /// </summary>
        [DispId(1610744812), MethodImpl(MethodImplOptions.InternalCall)]
        int CreateAsyncFind([In, MarshalAs(UnmanagedType.BStr)] string bstrTypeURI, [In] uint dwFlags, [In, MarshalAs(UnmanagedType.IUnknown)] object punkDeviceFinderCallback);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610744813)]
        void StartAsyncFind([In] int lFindData);
        [DispId(1610744814), MethodImpl(MethodImplOptions.InternalCall)]
        void CancelAsyncFind([In] int lFindData);
    }

    /// <summary>
    /// This interface is IUnknown-based, so the native finder calls an implementing object through
    /// its vtable rather than through dispatch.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("415A984A-88B3-49F3-92AF-0508BEDF0D6C")]
    [ComImport]
    public interface IUPnPDeviceFinderCallback
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void DeviceAdded([In] int lFindData, [In, MarshalAs(UnmanagedType.Interface)] UPnPDevice pDevice);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void DeviceRemoved([In] int lFindData, [In, MarshalAs(UnmanagedType.BStr)] string bstrUDN);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SearchComplete([In] int lFindData);
    }

    [Guid("3D44D0D1-98C9-4889-ACD1-F9D674BF2221")]
    [ComImport]
    public interface UPnPDevice
    {
        /// <summary>
        /// Each property returns a BSTR that the marshaller converts into a managed string.
        /// </summary>
        string Description { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string FriendlyName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string ModelName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string ModelNumber { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string SerialNumber { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string UniqueDeviceName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string ModelURL { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string ManufacturerURL { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string PresentationURL { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
