/*
 * Declares the managed view of a COM study object: its UID, view-set UID and descriptive fields,
 * the link up to its patient, creation of series under it, and saving. Early-bound calls go by
 * slot position, so the gap counts keep GetPatient, Update and CreateSeries on their slots. The
 * members declared after CreateSeries bind to the slots that follow it, in the order written, so
 * reordering them changes which method each call reaches.
 */
namespace CDRDATALib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interop type; UID, ViewSetUID and unused slots, sixteen in all, precede GetPatient.
    /// </summary>
    [ComImport, Guid("10f972b4-4235-4609-8b20-9a1806c02fdd")]
    public interface ICDRStudy
    {
        [DispId(1001)]
        string UID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Ten slots. With UID's two before them, ViewSetUID's getter lands on the thirteenth slot
        /// after IDispatch's.
        /// </summary>
        [SpecialName]
        void _VtblGap1_10();
        [DispId(1007)]
        string ViewSetUID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1007)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1007)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [SpecialName]
        void _VtblGap2_2();
        /// <summary>
        /// The returned pointer is wrapped by the runtime as an ICDRPatient.
        /// </summary>
        [DispId(0x3f2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRPatient GetPatient();
        [SpecialName]
        void _VtblGap3_1();
        /// <summary>
        /// A false result and a COMException from a failing HRESULT are separate failure paths.
        /// </summary>
        [DispId(0x44d), MethodImpl(MethodImplOptions.InternalCall)]
        bool Update();
        [DispId(0x458), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRSeries CreateSeries();
        /// <summary>
        /// The members below are used by callers but stand in no copy of the type library; their
        /// DispIds and slots are unknown (presumably inside the gaps above).
        /// </summary>
        string Description { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string Comments { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Crosses as an OLE Automation DATE, so only dates that format can represent pass through
        /// unchanged.
        /// </summary>
        DateTime Date { get; [param: In] set; }
        string ReferringPhysician { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// pStudy crosses as an interface pointer to the source study.
        /// </summary>
        void CopyFrom([In, MarshalAs(UnmanagedType.Interface)] ICDRStudy pStudy);
        bool AddNew();
    }
}
