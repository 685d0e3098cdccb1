using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;

namespace CDRDATALib
{
    /// <summary>
    /// The order of members fixes their values, 0 to 4, and must match the type library, since the
    /// value is passed over COM as a plain integer.
    /// </summary>
    [TypeIdentifier("8d82b9c6-374c-48f9-ae2a-a51fb7f44752", "CDRDATALib.DICOM_COMPRESSION")]
    public enum DICOM_COMPRESSION
    {
        DICOM_UNCOMPRESSED,
        DICOM_RLE,
        DICOM_JPEG,
        DICOM_JPEG_2000,
        DICOM_JPEG_2000_LOSSLESS,
    }

    /// <summary>
    /// Embedded interop type: the GUID, DispIds and member order must match the type library,
    /// because calls are bound by vtable slot and DispId rather than by name.
    /// </summary>
    [Guid("3281EBF1-FB86-11D4-819A-00B0D0403E92"), ComImport, TypeIdentifier, DefaultMember("Item")]
    public interface ICDRDataQuery : IEnumerable
    {
        [DispId(1020)]
        string Study_UID { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1020)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1020)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// DispId -4 is the standard COM enumerator slot; the custom marshaler wraps the returned
        /// IEnumVARIANT so foreach works on the query.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// SearchLevel is marshalled as a VARIANT and may be omitted; callers would pass a
        /// SEARCH_LEVEL value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x44D)]
        int DoQuery([In, Optional, MarshalAs(UnmanagedType.Struct)] object SearchLevel);
    }

    /// <summary>
    /// Derives from ICDRImage, so the base members occupy the first vtable slots and the members
    /// below must stay in this order after them.
    /// </summary>
    [Guid("95458B50-3A47-11D5-81CE-00B0D0403E92"), TypeIdentifier, ComImport]
    public interface ICDRImage2 : ICDRImage
    {
        /// <summary>
        /// pVar is passed by reference as a VARIANT holding the pixel buffer; Width and bitDepth
        /// tell the library how to read it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
        void PutPixelsSingleDim([In] int Width, [In] short bitDepth, [In, MarshalAs(UnmanagedType.Struct)] ref object pVar);

        [DispId(0x3F4)]
        short Number { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3F4)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3F4)] [param: In] set; }

        [DispId(0x3F6)]
        int ImageSource { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3F6)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3F6)] [param: In] set; }

        [DispId(0x3F9)]
        int Depth { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3F9)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3F9)] [param: In] set; }

        [DispId(0x3FA)]
        string SensorType { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3FA)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3FA)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3FC)]
        string SensorMode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3FC)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3FC)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// COM DATE values arrive as DateTime through the runtime's standard marshalling.
        /// </summary>
        [DispId(0x3FF)]
        DateTime ImageDate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3FF)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3FF)] [param: In] set; }

        [DispId(0x400)]
        DateTime AcqDate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x400)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x400)] [param: In] set; }

        [DispId(0x402)]
        short Rotation { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x402)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x402)] [param: In] set; }

        [DispId(0x403)]
        bool HorizontalFlip { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x403)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x403)] [param: In] set; }

        [DispId(0x408)]
        string Comments { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x408)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x408)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x409)]
        DateTime ModifiedDate { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x409)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x409)] [param: In] set; }

        /// <summary>
        /// Returns the image look-up table as a COM interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x46C)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CDRImageLUT GetImageLUT();

        /// <summary>
        /// SamplesPerPixel, Photometric, BitsAlloc, BitsStored, HighBit, PixelRep and PlanarConfig
        /// follow DICOM pixel attributes and should agree with each other; for example 12-bit data
        /// in 16-bit words has BitsAlloc 16, BitsStored 12 and HighBit 11.
        /// </summary>
        [DispId(0x8A8)]
        short SamplesPerPixel { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8A8)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8A8)] [param: In] set; }

        [DispId(0x8A9)]
        PHOTOMETRIC_REPRESENTATION Photometric { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8A9)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8A9)] [param: In] set; }

        [DispId(0x8AA)]
        short BitsAlloc { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AA)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AA)] [param: In] set; }

        [DispId(0x8AB)]
        short BitsStored { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AB)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AB)] [param: In] set; }

        [DispId(0x8AC)]
        short HighBit { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AC)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AC)] [param: In] set; }

        [DispId(0x8AD)]
        short PixelRep { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AD)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AD)] [param: In] set; }

        [DispId(0x8AE)]
        short PlanarConfig { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AE)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x8AE)] [param: In] set; }

        /// <summary>
        /// Set through the DICOM_COMPRESSION values declared above.
        /// </summary>
        [DispId(0x910)]
        DICOM_COMPRESSION Compression { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x910)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x910)] [param: In] set; }
    }

    /// <summary>
    /// The series number is exposed as a string, unlike the short Number on images.
    /// </summary>
    [Guid("E38632A5-BEC0-499A-9CB5-37B3EC6C7404"), ComImport, TypeIdentifier]
    public interface ICDRSeries
    {
        [DispId(0x3ED)]
        string Number { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3ED)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3ED)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Explicit values must match the type library; UNDEFINED is -1 so that the real
    /// representations start at 0.
    /// </summary>
    [TypeIdentifier("8d82b9c6-374c-48f9-ae2a-a51fb7f44752", "CDRDATALib.PHOTOMETRIC_REPRESENTATION")]
    public enum PHOTOMETRIC_REPRESENTATION
    {
        PHOTO_REP_UNDEFINED = -1,
        PHOTO_REP_MONOCHROME1 = 0,
        PHOTO_REP_MONOCHROME2 = 1,
        PHOTO_REP_PALETTE_COLOR = 2,
        PHOTO_REP_RGB = 3,
        PHOTO_REP_HSV = 4,
        PHOTO_REP_ARGB = 5,
        PHOTO_REP_CMYK = 6,
        PHOTO_REP_YBR_FULL = 7,
        PHOTO_REP_YBR_FULL_422 = 8,
        PHOTO_REP_YBR_PARTIAL_422 = 9,
    }

    /// <summary>
    /// Passed as the optional SearchLevel of DoQuery; the levels rise from patient to image, with
    /// -1 meaning undefined.
    /// </summary>
    [TypeIdentifier("8d82b9c6-374c-48f9-ae2a-a51fb7f44752", "CDRDATALib.SEARCH_LEVEL")]
    public enum SEARCH_LEVEL
    {
        UNDEFINED_LEVEL = -1,
        PATIENT_LEVEL = 0,
        STUDY_LEVEL = 1,
        SERIES_LEVEL = 2,
        IMAGE_LEVEL = 3,
    }

}
