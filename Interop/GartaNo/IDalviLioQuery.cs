/*
 * Declares a COM query object that callers fill through string properties, run with DoQuery and
 * read back by index with GetData or by enumeration through IEnumerable.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GartaNo;

/// <summary>
/// Extending IEnumerable lets C# foreach walk the object, which goes through the COM enumerator
/// rather than GetData.
/// </summary>
[ComImport]
[Guid("2FC2C9B5-C075-4F07-9BF2-3108587C81E8")]
[DefaultMember("Item")]
public interface IDalviLioQuery : IEnumerable
{
	/// <summary>
	/// These DispIds leave gaps between 1020, 1040, 1042 and 1060, so each must keep its value;
	/// numbering them in sequence would bind calls to other members.
	/// </summary>
	[DispId(1020)]
	string Study_UID
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1020)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1020)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}

	[DispId(1040)]
	string Series_UID
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1040)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1040)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}

	[DispId(1042)]
	string Series_Modality
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1042)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1042)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}

	[DispId(1060)]
	string Image_UID
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1060)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1060)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1100)]
	void Clear();

	/// <summary>
	/// SearchLevel travels as a VARIANT and may be omitted, in which case C# passes Type.Missing.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1101)]
	int DoQuery(
      [In]
      [Optional]
      [MarshalAs(UnmanagedType.Struct)] object SearchLevel);

	/// <summary>
	/// Returns a late-bound object that callers assign to the expected interface, which can fail
	/// at run time.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1102)]
	[return: MarshalAs(UnmanagedType.IDispatch)]
	dynamic GetData([In] int nIndex);
}
