/*
 * Declares a COM interface through which managed code uses an acquisition component: read-only
 * descriptive properties, two read-write settings, and methods to check the driver, acquire into
 * caller-supplied dispatch objects, read an image status, edit a view set and show dialogs. Every
 * member has an InternalCall/Runtime implementation, so the CLR forwards each call to the COM
 * object behind the interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CDRXrayLib
{
    /// <summary>
    /// Without an InterfaceType attribute the interface is treated as dual, so early-bound calls
    /// use vtable slots taken from declaration order; reordering, adding or removing members here
    /// shifts every later slot and sends calls to the wrong native method.
    /// </summary>
    [Guid("6F43A6F0-37FB-11D5-81CB-00B0D0403E92")]
    [ComImport]
    public interface ICDRAcquire
    {
        [DispId(1001)]
        short mode
        {
            [DispId(1001)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// BStr return marshaling turns the native BSTR into a managed string and frees the native
        /// copy; the other string getters work the same way.
        /// </summary>
        [DispId(1002)]
        string Modality
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1002)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1003)]
        string MenuName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1003)]
            get;
        }

        [DispId(1004)]
        string MenuTakeName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1004)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1006)]
        string ViewSetName
        {
            [DispId(1006)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(1007)]
        stdole.IPictureDisp Icon
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1007)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// ParentWindow and AutoAcquire are the only properties with setters; every other property
        /// is read-only.
        /// </summary>
        [DispId(1008)]
        int ParentWindow
        {
            [DispId(1008)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [DispId(1008)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        [DispId(1009)]
        bool AutoAcquire
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1009)]
            get;
            [param: In]
            [DispId(1009)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// A parameterized property getter declared as a method: SpecialName keeps the get_
        /// accessor name, and callers pass the short view type as an ordinary argument.
        /// </summary>
        [DispId(1010)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [SpecialName]
        stdole.IPictureDisp get_ViewTypeIcon([In] short type);

        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1011)]
        [SpecialName]
        string get_ShortTypeName([In] short type);

        [DispId(1100)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool IsDriverLoaded();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1101)]
        void DisplayHardwareInfo();

        /// <summary>
        /// Both arguments cross as IDispatch pointers, so the component reaches them only through
        /// late-bound dispatch.
        /// </summary>
        [DispId(1102)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AcquireImage([In] [MarshalAs(UnmanagedType.IDispatch)] object pImage, [In] [MarshalAs(UnmanagedType.IDispatch)] object pViewSetItem);

        [DispId(1103)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetImageStatus();

        /// <summary>
        /// bFlipped defaults to false only at the C# call site, and the value is still sent on
        /// every call; in a COM interface a C# bool crosses as a VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1104)]
        bool EditViewSet([In] [MarshalAs(UnmanagedType.IDispatch)] object pViewSet, [In] bool bFlipped = false);

        [DispId(1105)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ShowPropertiesDialog();
    }
}
