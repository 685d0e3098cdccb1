/*
 * Declares the managed view of a COM view-set object: its UID, name, mode, type and file name,
 * enumeration of its items, access to its series, saving, and DICOM import and export.
 * GetEnumerator uses DispId -4, the standard new-enum id, and its custom marshaler turns the
 * returned IEnumVARIANT into an IEnumerator so foreach works. Early-bound calls bind by slot
 * position. The members after ViewSetFileName take the slots following its getter, in the order
 * written.
 */
namespace CDRDATALib
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Inheriting IEnumerable lets C# foreach over a view set. The vtable still comes only from
    /// this interface's own declarations, so GetEnumerator below holds its own slot.
    /// </summary>
    [DefaultMember("Item"), Guid("ea6fb9d5-4316-43c6-ab39-423daac24cff"), ComImport]
    public interface ICDRViewSet : IEnumerable
    {
        [DispId(0x3e9)]
        string UID
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        [DispId(0x3ea)]
        string ViewName
        {
            [DispId(0x3ea), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [DispId(0x3ea), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;
        }
        /// <summary>
        /// Four slots between ViewName's setter and Mode's getter, where the DispIds jump from
        /// 0x3ea to 0x3f2.
        /// </summary>
        [SpecialName]
        void _VtblGap1_4();
        [DispId(0x3f2)]
        int Mode
        {
            [DispId(0x3f2), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3f2), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x3f3)]
        int Type
        {
            [DispId(0x3f3), MethodImpl(MethodImplOptions.InternalCall)] get;
            [DispId(0x3f3), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;
        }
        [DispId(0x3fc)]
        string ViewSetFileName
        {
            [DispId(0x3fc), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;
        }
        /// <summary>
        /// The members below are used by callers but stand in no copy of the type library; their
        /// DispIds and slots are unknown (the view set of the GartaNo library has Count 1005,
        /// GetSeries 1100, Save 1127, ExportDicom 1129). The enumerator yields the ICDRViewSetItem slots.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// Count has a getter only, so it takes one slot, right after GetEnumerator's.
        /// </summary>
        int Count { get; }
        [return: MarshalAs(UnmanagedType.Interface)]
        ICDRSeries GetSeries();
        /// <summary>
        /// Save, ExportDicom and ImportDicom report success as a bool. A failing HRESULT throws a
        /// COMException instead.
        /// </summary>
        bool Save();
        /// <summary>
        /// FileName is marshaled as a BSTR, and the same holds for ImportDicom below.
        /// </summary>
        bool ExportDicom([In, MarshalAs(UnmanagedType.BStr)] string FileName);
        bool ImportDicom([In, MarshalAs(UnmanagedType.BStr)] string FileName);
    }
}
