using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;

namespace CDRDATALib
{
    /// <summary>
    /// Interop type: the GUID, DispIds and member order must match the type library,
    /// because calls are bound by vtable slot and DispId rather than by name.
    /// </summary>
    [Guid("3281EBF1-FB86-11D4-819A-00B0D0403E92"), ComImport, DefaultMember("Item")]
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
        /// SEARCH_LEVEL value (GartaNo.SEARCH_LEVEL: -1 undefined, then patient 0 to image 3).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x44D)]
        int DoQuery([In, Optional, MarshalAs(UnmanagedType.Struct)] object SearchLevel);
    }

}
