/*
 * Declares the study-level COM interface with a view-set number, Delete with a recursion flag,
 * Purge and a patient number, called through vtable slots in exactly this order.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace CDRDATADBLib
{
	[ComImport, Guid("366ACCE0-00F9-11D5-819E-00B0D0403E92"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICDRStudyDB
	{
		[DispId(4)]
		int ViewSetNumber
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool Delete([In] bool bDeleteFlag, [In] bool bRecurse);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool Purge([In, Optional, DefaultParameterValue(1)] int bDeleteImages);

		/// <summary>
		/// On an IUnknown-only interface the DispId does not pick the member; its position after
		/// Purge does, so keep PatientNumber last.
		/// </summary>
		[DispId(1610678281)]
		int PatientNumber
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}
	}
}
