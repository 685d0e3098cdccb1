namespace CDRDATALib
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM image interface, matched to the native type by its Guid. Member declaration order fixes
    /// each vtable slot, so members must not be reordered, added or removed.
    /// </summary>
    [Guid("95458B50-3A47-11D5-81CE-00B0D0403E92"), TypeIdentifier, ComImport]
    public interface ICDRImage2 : ICDRImage
    {
        /// <summary>
        /// Each _VtblGapN_M reserves M vtable slots for members not declared here. The final
        /// number, not the name, must match the native layout.
        /// </summary>
        [SpecialName]
        void _VtblGap1_5();
        /// <summary>
        /// pVar is marshaled as a VARIANT passed by reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void PutPixelsSingleDim([In] int Width, [In] short bitDepth, [In, MarshalAs(UnmanagedType.Struct)] ref object pVar);
        [SpecialName]
        void _VtblGap2_5();
        /// <summary>
        /// A property with both accessors takes two vtable slots, get before set. Strings cross as
        /// BSTRs.
        /// </summary>
        [DispId(0x3f3)]
        string UID { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f3)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f3)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [SpecialName]
        void _VtblGap3_2();
        [DispId(0x3f5)]
        string ImageType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f5)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f5)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3f6)]
        int ImageSource { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f6)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f6)] [param: In] set; }

        [DispId(0x3f7)]
        int Width { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f7)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f7)] [param: In] set; }

        [DispId(0x3f8)]
        int Height { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f8)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f8)] [param: In] set; }

        [DispId(0x3f9)]
        int Depth { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f9)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f9)] [param: In] set; }

        [DispId(0x3fa)]
        string SensorType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fa)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fa)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3fb)]
        string SensorNumber { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fb)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fb)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3fc)]
        string SensorMode { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fc)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fc)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// This is a 16-bit COM short, so values above 32767 do not fit.
        /// </summary>
        [DispId(0x3fd)]
        short MicronsPerPixel { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fd)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fd)] [param: In] set; }

        [DispId(0x3fe)]
        short MicronsPerPixelCal { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fe)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fe)] [param: In] set; }

        /// <summary>
        /// DateTime crosses as an OLE Automation DATE.
        /// </summary>
        [DispId(0x3ff)]
        DateTime ImageDate { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ff)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ff)] [param: In] set; }

        [DispId(0x400)]
        DateTime AcqDate { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x400)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x400)] [param: In] set; }

        [SpecialName]
        void _VtblGap4_2();
        [DispId(0x402)]
        short Rotation { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x402)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x402)] [param: In] set; }

        [DispId(0x403)]
        bool HorizontalFlip { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x403)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x403)] [param: In] set; }

        [SpecialName]
        void _VtblGap5_10();
        [DispId(0x408)]
        string Comments { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x408)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x408)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [SpecialName]
        void _VtblGap6_7();
        /// <summary>
        /// The returned interface pointer reaches managed code wrapped in a runtime callable
        /// wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x456)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ICDRSeries GetSeries();
        [SpecialName]
        void _VtblGap7_2();
        /// <summary>
        /// Style may be left out by C# callers, who then pass 0.
        /// </summary>
        [DispId(0x464), MethodImpl(MethodImplOptions.InternalCall)]
        void CopyFrom([In, MarshalAs(UnmanagedType.Interface)] ICDRImage pImage, [In, Optional, DefaultParameterValue(0)] int Style);
        [SpecialName]
        void _VtblGap8_1();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x466)]
        void Clear();
        [SpecialName]
        void _VtblGap9_9();
        /// <summary>
        /// DispIds jump to 0x8a8 here, but the vtable position still comes only from declaration
        /// order and the gap before.
        /// </summary>
        [DispId(0x8a8)]
        short SamplesPerPixel { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8a8)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8a8)] [param: In] set; }

        [DispId(0x8a9)]
        PHOTOMETRIC_REPRESENTATION Photometric { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8a9)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8a9)] [param: In] set; }

        [DispId(0x8aa)]
        short BitsAlloc { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8aa)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8aa)] [param: In] set; }

        [DispId(0x8ab)]
        short BitsStored { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ab)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ab)] [param: In] set; }

        [DispId(0x8ac)]
        short HighBit { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ac)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ac)] [param: In] set; }

        [DispId(0x8ad)]
        short PixelRep { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ad)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ad)] [param: In] set; }

        [DispId(0x8ae)]
        short PlanarConfig { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ae)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x8ae)] [param: In] set; }
    }
}
