namespace CDRDATALib
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// DefaultMember and IEnumerable let callers use foreach; enumeration is routed through the COM
    /// enumerator, not through members declared here.
    /// </summary>
    [DefaultMember("Item"), Guid("ea6fb9d5-4316-43c6-ab39-423daac24cff"), ComImport, TypeIdentifier]
    public interface ICDRViewSet : IEnumerable
    {
        /// <summary>
        /// As on the other interfaces, DispIds start at 0x3e9 independently for this interface.
        /// </summary>
        [DispId(0x3e9)]
        string UID
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(0x3ea)]
        string ViewName
        {
            [DispId(0x3ea), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3ea), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        /// <summary>
        /// Four skipped slots lie between ViewName and Mode; keep the count to preserve Mode's
        /// slot.
        /// </summary>
        [SpecialName]
        void _VtblGap1_4();
        [DispId(0x3f2)]
        int Mode
        {
            [DispId(0x3f2), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3f2), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x3f3)]
        int Type
        {
            [DispId(0x3f3), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3f3), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        /// <summary>
        /// DispId jumps from 0x3f3 to 0x3fc while no gap method sits between Type and
        /// ViewSetFileName, so the vtable position, not the id, fixes where this getter binds.
        /// </summary>
        [DispId(0x3fc)]
        string ViewSetFileName
        {
            [DispId(0x3fc), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
        }
    }
}
