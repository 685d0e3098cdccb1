/*
 * Declares the managed view of a COM series object: its UID, date, modality and number, a link
 * back to its study, image creation, and saving as a new record or as changes. Early-bound calls
 * bind by declaration position, so the gap counts and member order pin each call to its slot.
 * Physician, AddNew and Update take whatever slots follow CreateImage, in the order written.
 */
namespace CDRDATALib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interop type; gaps below stand in for members not declared in this copy.
    /// </summary>
    [ComImport, Guid("e38632a5-bec0-499a-9cb5-37b3ec6c7404")]
    public interface ICDRSeries
    {
        [DispId(0x3e9)]
        string UID
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(1002)]
        DateTime Date
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1002)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1002)]
            [param: In]
            set;
        }
        /// <summary>
        /// Two skipped slots sit between Date and Modality.
        /// </summary>
        [SpecialName]
        void _VtblGap1_2();
        /// <summary>
        /// The DispIds go from 1002 to 0x3ec (1004), skipping one id, which fits the two slots held
        /// just above as one getter and setter pair.
        /// </summary>
        [DispId(0x3ec)]
        string Modality
        {
            [DispId(0x3ec), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3ec), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(0x3ed)]
        string Number
        {
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [SpecialName]
        void _VtblGap2_6();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f2)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRStudy GetStudy();
        [SpecialName]
        void _VtblGap3_2();
        /// <summary>
        /// The new image comes back typed as ICDRImage. Casting it to ICDRImage2 queries the object
        /// for that interface, which can fail if the object lacks it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x458)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRImage CreateImage();
        /// <summary>
        /// Used by callers but declared in no copy of the type library: DispIds and slots unknown.
        /// </summary>
        string Physician { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// The result comes back as a bool, while a failing HRESULT throws instead, so callers need
        /// to handle both paths.
        /// </summary>
        bool AddNew();
        bool Update();
    }
}
