/*
 * Declares the managed view of a COM image object's dual interface, so callers can read and write
 * image attributes (size, bit layout, sensor fields, dates), pass pixels in, reach the owning
 * series, and import or export DICOM files. Early-bound calls go through vtable slots chosen by
 * declaration position, so member order and the counts in the gap methods decide which method each
 * call reaches; DispIds only steer late-bound IDispatch callers. PreserveSig is not set, so a
 * failing HRESULT from any member turns into an exception, apart from any bool result.
 */
namespace CDRDATALib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM interop type; the CLR matches it to the real interface by this
    /// GUID, so the GUID and member order must stay as declared.
    /// </summary>
    [ComImport, Guid("95458b50-3a47-11d5-81ce-00b0d0403e92")]
    public interface ICDRImage2 : ICDRImage
    {
        /// <summary>
        /// The CLR reserves as many slots as the number after the last underscore of a SpecialName
        /// _VtblGap method, five here. A ComImport interface's vtable is built only from its own
        /// declarations, not from ICDRImage, so every slot before PutPixelsSingleDim has to be held
        /// in this interface.
        /// </summary>
        [SpecialName]
        void _VtblGap1_5();
        /// <summary>
        /// The ref object is marshaled as a VARIANT pointer, so the caller's value goes in and
        /// whatever the object leaves in that VARIANT is copied back into the variable after the
        /// call.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void PutPixelsSingleDim([In] int Width, [In] short bitDepth, [In, MarshalAs(UnmanagedType.Struct)] ref object pVar);
        /// <summary>
        /// Five unused vtable slots; keep the count so UID and Number land on their real slots.
        /// </summary>
        [SpecialName]
        void _VtblGap2_5();
        /// <summary>
        /// Each property takes two slots, getter then setter, in the order its accessors are
        /// declared. Counting from the first slot after IDispatch's: gap 5, PutPixelsSingleDim 1
        /// and gap 5 make 11, so UID's getter is slot 12 and its setter slot 13.
        /// </summary>
        [DispId(0x3f3)]
        string UID { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f3)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f3)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3f4)]
        short Number
        {
            [DispId(0x3f4), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3f4), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x3f5)]
        string ImageType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f5)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f5)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3f6)]
        int ImageSource { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f6)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f6)] [param: In] set; }

        [DispId(0x3f7)]
        int Width
        {
            [DispId(0x3f7), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3f7), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x3f8)]
        int Height
        {
            [DispId(0x3f8), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3f8), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x3f9)]
        int Depth
        {
            [DispId(0x3f9), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3f9), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x3fa)]
        string SensorType
        {
            [DispId(0x3fa), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3fa), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(0x3fb)]
        string SensorNumber
        {
            [DispId(0x3fb), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3fb), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(0x3fc)]
        string SensorMode
        {
            [DispId(0x3fc), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3fc), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(0x3fd)]
        short MicronsPerPixel
        {
            [DispId(0x3fd), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3fd), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x3fe)]
        short MicronsPerPixelCal
        {
            [DispId(0x3fe), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3fe), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        /// <summary>
        /// DateTime is marshaled as an OLE Automation DATE, a double of days plus a day fraction,
        /// so only dates that format can hold survive the round trip.
        /// </summary>
        [DispId(0x3ff)]
        DateTime ImageDate
        {
            [DispId(0x3ff), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3ff), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x400)]
        DateTime AcqDate
        {
            [DispId(0x400), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x400), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        /// <summary>
        /// The DispIds jump from 0x400 to 0x402 here, skipping one id, and two slots are what one
        /// get/set pair takes. The slot count, not the DispId, keeps Rotation on its slot.
        /// </summary>
        [SpecialName]
        void _VtblGap4_2();
        [DispId(0x402)]
        short Rotation
        {
            [DispId(0x402), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x402), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x403)]
        bool HorizontalFlip
        {
            [DispId(0x403), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x403), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        /// <summary>
        /// Ten slots are held between HorizontalFlip's setter and Comments' getter. Changing this
        /// count shifts every later member onto a different method of the object.
        /// </summary>
        [SpecialName]
        void _VtblGap5_10();
        [DispId(0x408)]
        string Comments
        {
            [DispId(0x408), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x408), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(0x409)]
        DateTime ModifiedDate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x409)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x409)] [param: In] set; }
        /// <summary>
        /// This property has a getter only, so it takes a single slot, and ClassUID's getter
        /// follows directly after it.
        /// </summary>
        [DispId(0x40a)]
        string ImageFileName
        {
            [DispId(0x40a), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
        }
        [DispId(0x40c)]
        string ClassUID
        {
            [DispId(0x40c), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x40c), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [SpecialName]
        void _VtblGap7_2();
        /// <summary>
        /// The returned interface pointer is wrapped by the runtime in a callable wrapper typed as
        /// ICDRSeries.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x456)] [return: MarshalAs(UnmanagedType.Interface)]
        ICDRSeries GetSeries();
        /// <summary>
        /// The bool comes back as an out value separate from the HRESULT. A false result and a
        /// thrown COMException are two distinct failures for callers to handle.
        /// </summary>
        [DispId(0x457), MethodImpl(MethodImplOptions.InternalCall)]
        bool AddNew();
        [SpecialName]
        void _VtblGap8_1();
        /// <summary>
        /// Style is optional with a default of 0, so C# callers that leave it out pass 0. pImage
        /// crosses as an interface pointer.
        /// </summary>
        [DispId(0x464), MethodImpl(MethodImplOptions.InternalCall)]
        void CopyFrom([In, MarshalAs(UnmanagedType.Interface)] ICDRImage pImage, [Optional, DefaultParameterValue(0), In] int Style);
        /// <summary>
        /// One slot, matching the single DispId skipped between CopyFrom (0x464) and Clear (0x466).
        /// </summary>
        [SpecialName]
        void _VtblGap9_1();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x466)]
        void Clear();
        [SpecialName]
        void _VtblGap10_5();
        [DispId(0x4bc), MethodImpl(MethodImplOptions.InternalCall)]
        bool ImportDicomImage([In, MarshalAs(UnmanagedType.BStr)] string FileName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4bd)]
        bool ExportDicomImage([MarshalAs(UnmanagedType.BStr), In] string FileName);
        [SpecialName]
        void _VtblGap11_2();
        [DispId(0x8a8)]
        short SamplesPerPixel
        {
            [DispId(0x8a8), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x8a8), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        /// <summary>
        /// The enum crosses as its underlying int. A value the object returns outside the named
        /// members still reads back as that number cast to PHOTOMETRIC_REPRESENTATION, without
        /// error.
        /// </summary>
        [DispId(0x8a9)]
        PHOTOMETRIC_REPRESENTATION Photometric
        {
            [DispId(0x8a9), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x8a9), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x8aa)]
        short BitsAlloc
        {
            [DispId(0x8aa), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x8aa), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x8ab)]
        short BitsStored
        {
            [DispId(0x8ab), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x8ab), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x8ac)]
        short HighBit
        {
            [DispId(0x8ac), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x8ac), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x8ad)]
        short PixelRep
        {
            [DispId(0x8ad), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x8ad), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x8ae)]
        short PlanarConfig { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ae)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ae)] [param: In] set; }

        /// <summary>
        /// GetImageLUT carries DispId 0x46C, lower than the properties above it, yet it binds to
        /// the slot after PlanarConfig's setter, because position, not DispId, picks the slot for
        /// early-bound calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x46C)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CDRImageLUT GetImageLUT();

        /// <summary>
        /// Compression's getter and setter take the two slots after GetImageLUT. A DispId written
        /// in decimal works the same as the hex ones.
        /// </summary>
        [DispId(2320)]
        DICOM_COMPRESSION Compression
        {
            [DispId(2320)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
            [param: In]
            [DispId(2320)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
        }
    }
}
