/*
 * Declares a COM interface for one change record holding a string identifier, a date and a short
 * operation code, each readable and writable. With no InterfaceType given the interface is dual,
 * so early-bound calls use the declared order and late-bound ones use the DispIds.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace CDRDATALib
{
    [ComImport, Guid("03D1EA74-53FA-4842-BB9F-7A46732B7F64")]
    public interface ICDRChangeItem
    {
        /// <summary>
        /// Strings cross as BSTRs, and a null string arrives as a null BSTR.
        /// </summary>
        [DispId(1001)]
        string ChangeUID
        {
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [DispId(1001)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// DateTime crosses COM as an OLE Automation DATE by default.
        /// </summary>
        [DispId(1002)]
        DateTime ChangeDate
        {
            [DispId(1002)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [DispId(1002)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        [DispId(1004)]
        short ChangeOp
        {
            [DispId(1004)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [DispId(1004)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            set;
        }
    }
}
