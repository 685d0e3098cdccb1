/*
 * Declares the series-level COM interface with only Delete and Purge, called through vtable slots
 * in declared order; Purge without an argument passes 1.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace CDRDATADBLib
{
	[ComImport, Guid("366ACCE1-00F9-11D5-819E-00B0D0403E92"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICDRSeriesDB
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool Delete([In] bool bDeleteFlag, [In] bool bRecurse);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool Purge([In, Optional, DefaultParameterValue(1)] int bDeleteImages);
	}
}
