/*
 * Declares a dual COM collection of ICDRChangeItem records that a caller can walk with foreach,
 * index, count, add to, remove from and clear. Enumeration goes through the COM new-enum member,
 * which a custom marshaler turns into a .NET IEnumerator.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Runtime.CompilerServices;
namespace CDRDATALib
{
    [ComImport, Guid("AB5B3503-C573-48AA-AA65-82022BEEC885")]
    public interface ICDRChangeList : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard new-enum member; the marshaler wraps the returned IEnumVARIANT
        /// so that foreach works, and new hides the inherited IEnumerable method.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// DispId 0 makes this the default member, so late-bound callers reach it without a member
        /// name.
        /// </summary>
        [DispId(0)]
        ICDRChangeItem this[[In] int Index] { [DispId(0)][return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(1002)]
        int Count
        {
            [DispId(1002)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1120)]
        void Add([In] [MarshalAs(UnmanagedType.Interface)] ICDRChangeItem pItem);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1121)]
        void Remove([In] int Index);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1123)]
        void Clear();
    }
}
