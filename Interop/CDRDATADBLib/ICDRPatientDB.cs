/*
 * Declares the patient-level COM interface, shaped like the image one but with a recursion flag on
 * Delete, and called through vtable slots in declared order, so members must keep their order.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace CDRDATADBLib
{
	[ComImport, Guid("F952CF50-00F7-11D5-819E-00B0D0403E92"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICDRPatientDB
	{
		[DispId(1)]
		int PatientNumber
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		/// <summary>
		/// A failing HRESULT is raised as a COMException, and the bool is the separate result.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool Delete([In] bool bDeleteFlag, [In] bool bRecurse);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool Purge([In, Optional, DefaultParameterValue(1)] int bDeleteImages);
	}
}
