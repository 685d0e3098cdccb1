/*
 * Declares a COM interface, bound by its GUID and called through vtable slots in declared order,
 * for an image number and methods named Delete and Purge, so reordering members breaks calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace CDRDATADBLib
{
	[ComImport, Guid("366ACCE2-00F9-11D5-819E-00B0D0403E92"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICDRImageDB
	{
		[DispId(1)]
		int ImageNumber
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool Delete([In] bool Flag);

		/// <summary>
		/// Omitting the argument passes 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool Purge([In, Optional, DefaultParameterValue(1)] int bDeleteImage);
	}
}
