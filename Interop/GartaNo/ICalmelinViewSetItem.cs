/*
 * Declares an existing COM interface for one view set slot, with every member forwarded by the
 * runtime to the COM object. A slot holds layout data (number, order, type, orientation and a view
 * rectangle, all shorts) and teeth written through AddTooth and ClearTeeth. It also keeps a
 * short-valued list read through the indexer and Count. Mounted images are added as image and
 * series UID pairs and read back by short index.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CDRDATALib;

namespace GartaNo
{
    /// <summary>
    /// As with the view set interface, members map to vtable slots in declaration order, so their
    /// order must stay fixed.
    /// </summary>
    [ComImport]
    [Guid("E16BDFBD-CFAA-4EED-8C3B-820300ED4205")]
    public interface ICalmelinViewSetItem
    {
        /// <summary>
        /// Number and Order are shorts while the DalviLio slot exposes them as ints, so values
        /// outside -32768 to 32767 don't fit. An unchecked cast of 40000 gives -25536.
        /// </summary>
        [DispId(1002)]
        short Number { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1002)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1002)] set; }

        [DispId(1003)]
        short Order { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1003)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1003)] set; }

        /// <summary>
        /// Type has the same short width as ViewSetItemType, so a flags value such as Rotate180 |
        /// HorizontalFlip (4 | 16 = 20) fits without narrowing.
        /// </summary>
        [DispId(1004)]
        short Type { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1004)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1004)] set; }

        /// <summary>
        /// Orientation is a short here but an int on the DalviLio slot.
        /// </summary>
        [DispId(1006)]
        short Orientation { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1006)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1006)] set; }

        [DispId(1014)]
        string Description { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1014)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1014)] set; }

        /// <summary>
        /// The view rectangle is four shorts while the DalviLio slot uses doubles for XPos, YPos,
        /// Width and Height. Casting to short truncates, so 120.7 becomes 120.
        /// </summary>
        [DispId(1007)]
        short ViewRectLeft { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1007)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1007)] set; }

        [DispId(1008)]
        short ViewRectTop { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1008)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1008)] set; }

        [DispId(1009)]
        short ViewRectWidth { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1009)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1009)] set; }

        [DispId(1010)]
        short ViewRectHeight { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1010)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1010)] set; }

        /// <summary>
        /// This indexer is read-only and has DispId 1016 rather than 0, so late-bound callers must
        /// name it instead of using a default member.
        /// </summary>
        [DispId(1016)]
        short this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1016)] get; }

        [DispId(1017)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1017)] get; }

        /// <summary>
        /// ImageCount is a short, matching the short idx taken by GetImageUID and GetSeriesUID.
        /// </summary>
        [DispId(1052)]
        short ImageCount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1052)] get; }

        /// <summary>
        /// The active image is stored as a short position, not a UID, so choosing it by UID means
        /// finding its position among the GetImageUID results first.
        /// </summary>
        [DispId(1053)]
        short ActiveImageIndex { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1053)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1053)] set; }

        /// <summary>
        /// The interface has no per-tooth remove, so changing the teeth means calling ClearTeeth
        /// and then AddTooth once for each tooth kept.
        /// </summary>
        [DispId(1101)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddTooth([In] short pItem);

        [DispId(1103)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ClearTeeth();

        /// <summary>
        /// AddImage stores an image UID together with its series UID, while UnmountImage needs only
        /// the image UID.
        /// </summary>
        [DispId(1050)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddImage([In] [MarshalAs(UnmanagedType.BStr)] string ImageUID, [In] [MarshalAs(UnmanagedType.BStr)] string SeriesUID);

        [DispId(1051)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UnmountImage([In] [MarshalAs(UnmanagedType.BStr)] string ImageUID);

        /// <summary>
        /// GetImageUID and GetSeriesUID take the same short index, so reading both at one index
        /// gives an image and series UID pair, the shape that IImageInfo exposes.
        /// </summary>
        [DispId(1054)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        string GetImageUID([In] short idx);

        [DispId(1055)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        string GetSeriesUID([In] short idx);
    }

    /// <summary>
    /// The same slot interface under the product's other name (Onepix = Calmelin); the server's
    /// slots implement this one, so a cast to either name holds.
    /// </summary>
    [ComImport]
    [Guid("E16BDFBD-CFAA-4EED-8C3B-820300ED4205")]
    public interface IOnepixViewSetItem : ICalmelinViewSetItem
    {
    }
}
