namespace CDRDATALib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interop type; identity comes from this GUID, not from the assembly it lives in.
    /// </summary>
    [ComImport, Guid("4484e2d5-bc91-4c57-844a-9b2acc2e7aa1")]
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
        /// <summary>
        /// Copies from another patient object passed as an interface; passing null is left to the COM
        /// side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1114)]
        void CopyFrom(
          [In] [MarshalAs(UnmanagedType.Interface)] ICDRPatient pPatient);
        /// <summary>
        /// Used by callers but declared in no copy of the type library: DispIds and slots unknown.
        /// UID "" marks a patient not stored yet; AddNew stores it, Update saves changes.
        /// </summary>
        string UID { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string OtherID { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [return: MarshalAs(UnmanagedType.Interface)]
        ICDRStudy CreateStudy();
        bool AddNew();
        bool Update();
    }
}
