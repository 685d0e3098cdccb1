using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace GartaNo;

/// <summary>
/// Members inherited from the pixel interface must be declared there; only these slots are
/// reachable through this type.
/// </summary>
[ComImport]
[Guid("5DAFC314-673A-415E-81CB-C4ABD9F2394C")]
[TypeIdentifier]
public interface ICDRImage : IDispatchPixels
{
	/// <summary>
	/// Releases pixel memory held by the COM object; pair it with LoadImageData before reading
	/// pixels again.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(8)]
	void FreePixelData();

	[DispId(1011)]
	string UID
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1011)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1011)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1110)]
	[return: MarshalAs(UnmanagedType.Interface)]
	ICDRSeries GetSeries();

	/// <summary>
	/// Returns a success flag rather than throwing, so a false result must be checked by the
	/// caller.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1112)]
	bool Update();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1210)]
	bool LoadImageData();
}
