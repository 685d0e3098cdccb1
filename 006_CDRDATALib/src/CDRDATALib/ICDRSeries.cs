namespace CDRDATALib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Embedded interop type; gaps below stand in for members not declared in this copy.
    /// </summary>
    [ComImport, Guid("e38632a5-bec0-499a-9cb5-37b3ec6c7404"), TypeIdentifier]
    public interface ICDRSeries
    {
        [DispId(0x3e9)]
        string UID
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        /// <summary>
        /// Four skipped slots sit between UID and Modality.
        /// </summary>
        [SpecialName]
        void _VtblGap1_4();
        [DispId(0x3ec)]
        string Modality
        {
            [DispId(0x3ec), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3ec), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        /// <summary>
        /// Number is a string here, unlike the short Number on the image interface.
        /// </summary>
        [DispId(0x3ed)]
        string Number
        {
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        /// <summary>
        /// Six skipped slots sit before GetStudy.
        /// </summary>
        [SpecialName]
        void _VtblGap2_6();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f2)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRStudy GetStudy();
        [SpecialName]
        void _VtblGap3_2();
        /// <summary>
        /// Returns the base image interface; casting to ICDRImage2 goes through QueryInterface and
        /// can fail if the object does not implement it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x458)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRImage CreateImage();
    }
}
