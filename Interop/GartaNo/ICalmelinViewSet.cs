/*
 * Declares an existing COM view set interface so .NET code can call it directly. The runtime
 * supplies every method body and forwards each call to the COM object; strings cross as BSTRs, and
 * DispIds name members for late-bound callers. Slots are reached in three ways: by foreach through
 * the DISPID_NEWENUM enumerator, by int position through the default indexer, and through Add and
 * Remove. Series UIDs form a second, separate list, read by short index and changed by value.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CDRDATALib;

namespace GartaNo
{
    /// <summary>
    /// A ComImport interface without an InterfaceType attribute is treated as dual, so early-bound
    /// calls go through vtable slots in declaration order. Reordering or inserting members above
    /// existing ones would make a call land on a different COM method.
    /// </summary>
    [ComImport]
    [Guid("7CB9AF96-0817-4FDD-B250-26AFFC31FEE1")]
    public interface ICalmelinViewSet : IEnumerable
    {
        /// <summary>
        /// Each get and set converts between a .NET string and a BSTR, so every read returns a
        /// freshly marshaled string.
        /// </summary>
        [DispId(1001)]
        string UID { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1001)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1001)] set; }

        [DispId(1002)]
        string ViewName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1002)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1002)] set; }

        /// <summary>
        /// Width and Height are ints here, the same type as IDicomImage's Width and Height, so they
        /// pass through without narrowing.
        /// </summary>
        [DispId(1003)]
        int Width { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1003)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1003)] set; }

        [DispId(1004)]
        int Height { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1004)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1004)] set; }

        /// <summary>
        /// DispId -4 is DISPID_NEWENUM. The custom marshaler turns the returned IEnumVARIANT into
        /// an IEnumerator, which is what lets this interface satisfy IEnumerable and work in
        /// foreach. Each item arrives as object and needs a cast.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        IEnumerator GetEnumerator();

        /// <summary>
        /// DispId 0 marks the default member, so late-bound callers can index the set without
        /// naming a property. The setter replaces the slot at that position.
        /// </summary>
        [DispId(0)]
        ICalmelinViewSetItem this[[In] int Index] { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(0)] get; [param: In] [param: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(0)] set; }

        /// <summary>
        /// Count has no setter, so the number of slots can't be assigned directly.
        /// </summary>
        [DispId(1005)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1005)] get; }

        /// <summary>
        /// Modality is a plain string, so a SeriesModality value needs converting. For example,
        /// ToString on SeriesModality.IO gives "IO".
        /// </summary>
        [DispId(1010)]
        string Modality { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1010)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1010)] set; }

        [DispId(1011)]
        string TemplateUUID { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1011)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1011)] set; }

        /// <summary>
        /// DateTime crosses as an OLE Automation DATE, which has no DateTimeKind and keeps only
        /// millisecond precision, so a round trip drops both. The DalviLio view set exposes Date as
        /// get-only, while this property is settable.
        /// </summary>
        [DispId(1012)]
        DateTime Date { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1012)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1012)] set; }

        /// <summary>
        /// SeriesCount counts the series UID list read by GetSeriesUID, which is separate from the
        /// slot count in Count.
        /// </summary>
        [DispId(1130)]
        int SeriesCount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(1130)] get; }

        /// <summary>
        /// Returns one CDRDATALib series object, unlike the indexed GetSeriesUID, which returns
        /// UIDs.
        /// </summary>
        [DispId(1100)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ICDRSeries GetSeries();

        /// <summary>
        /// Add takes the Calmelin slot interface. Because IOnepixViewSetItem derives from it, an
        /// Onepix slot can be passed without a cast.
        /// </summary>
        [DispId(1120)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Add([In] [MarshalAs(UnmanagedType.Interface)] ICalmelinViewSetItem pItem);

        /// <summary>
        /// Remove works by int position, not by item, so removing a given slot means finding its
        /// index first, for example by walking the indexer up to Count.
        /// </summary>
        [DispId(1121)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Remove([In] int Index);

        /// <summary>
        /// The parameter is the interface itself, so an IOnepixViewSet is accepted too.
        /// </summary>
        [DispId(1124)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CopyFrom([MarshalAs(UnmanagedType.Interface)] ICalmelinViewSet pViewSet);

        /// <summary>
        /// Save and ExportDicom return bool, which default COM marshaling treats as VARIANT_BOOL,
        /// so any nonzero value from the COM side reads as true.
        /// </summary>
        [DispId(1127)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool Save();

        [DispId(1129)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool ExportDicom([In] [MarshalAs(UnmanagedType.BStr)] string FileName);

        /// <summary>
        /// The index is a short, so an int loop counter bounded by SeriesCount needs an explicit
        /// cast. An unchecked (short)32768 wraps to -32768.
        /// </summary>
        [DispId(1133)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        string GetSeriesUID([In] short idx);

        /// <summary>
        /// Series UIDs are added and removed by value rather than by position.
        /// </summary>
        [DispId(1131)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddSeriesUID([In] [MarshalAs(UnmanagedType.BStr)] string SeriesUID);

        [DispId(1132)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void RemoveSeriesUID([In] [MarshalAs(UnmanagedType.BStr)] string SeriesUID);

        /// <summary>
        /// Fills the view set from the DICOM files at FileName; used by callers but declared in no
        /// copy of the type library, so its DispId is unknown.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool ImportDicom([In] [MarshalAs(UnmanagedType.BStr)] string FileName);
    }

    /// <summary>
    /// The same view set interface under the product's other name (Onepix = Calmelin); the server's
    /// view sets implement this one, so a cast to either name holds.
    /// </summary>
    [ComImport]
    [Guid("7CB9AF96-0817-4FDD-B250-26AFFC31FEE1")]
    public interface IOnepixViewSet : ICalmelinViewSet
    {
    }
}
