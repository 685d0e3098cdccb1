namespace CDRDATALib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Embedded interop type; identity comes from this GUID, not from the assembly it lives in.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("4484e2d5-bc91-4c57-844a-9b2acc2e7aa1")]
    public interface ICDRPatient
    {
        /// <summary>
        /// DispIds restart at 0x3e9 per interface, so the same id on another interface names a
        /// different member.
        /// </summary>
        [DispId(0x3e9)]
        string FirstName
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(0x3ea)]
        string LastName
        {
            [DispId(0x3ea), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3ea), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        /// <summary>
        /// This interface declares no vtable gaps, so its three properties must stay in this exact
        /// order.
        /// </summary>
        [DispId(0x3eb)]
        string IDNumber
        {
            [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
    }
}
