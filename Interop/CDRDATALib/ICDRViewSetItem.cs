using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CDRDATALib;

/// <summary>
/// Interop type: only the members declared here exist on the managed side, and each DispId
/// must match the COM type library or late-bound calls reach the wrong member.
/// </summary>
[ComImport]
[Guid("46E4ACBA-6946-4E7F-BC40-63CDE045F2A5")]
public interface ICDRViewSetItem
{
	/// <summary>
	/// DispIds here skip 1012 and 1013, so a new member must take the library's own id rather
	/// than the next free number.
	/// </summary>
	[DispId(1001)]
	string ImageUID
	{
		// InternalCall means there is no managed body; every get and set goes straight to the COM
		// object.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1001)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1001)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}

	[DispId(1002)]
	short Number
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1002)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1002)]
		[param: In]
		set;
	}

	[DispId(1003)]
	short Order
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1003)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1003)]
		[param: In]
		set;
	}

	[DispId(1004)]
	short Type
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1004)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1004)]
		[param: In]
		set;
	}

	/// <summary>
	/// Unlike the neighbouring fields, this one is a 32-bit int; changing it to short would corrupt
	/// the call frame.
	/// </summary>
	[DispId(1005)]
	int Source
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1005)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1005)]
		[param: In]
		set;
	}

	[DispId(1006)]
	short Orientation
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1006)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1006)]
		[param: In]
		set;
	}

	/// <summary>
	/// The view rectangle fields are 16-bit, so coordinates and sizes must fit in the short range
	/// of -32768 to 32767.
	/// </summary>
	[DispId(1007)]
	short ViewRectLeft
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1007)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1007)]
		[param: In]
		set;
	}

	[DispId(1008)]
	short ViewRectTop
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1008)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1008)]
		[param: In]
		set;
	}

	[DispId(1009)]
	short ViewRectWidth
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1009)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1009)]
		[param: In]
		set;
	}

	[DispId(1010)]
	short ViewRectHeight
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1010)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1010)]
		[param: In]
		set;
	}

	[DispId(1011)]
	short CaptionHeight
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1011)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1011)]
		[param: In]
		set;
	}

	/// <summary>
	/// Reserves the slots of DispIds 1012 and 1013, which are not declared here, so that SeriesUID
	/// maps to its real vtable entry.
	/// </summary>
	[SpecialName]
	void _VtblGap1_4();

	/// <summary>
	/// SeriesUID carries DispId 1014 although it is declared last; declaration order here does not
	/// set the id.
	/// </summary>
	[DispId(1014)]
	string SeriesUID
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1014)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1014)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}
}
