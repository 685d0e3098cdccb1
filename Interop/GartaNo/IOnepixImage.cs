using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CDRDATALib;

namespace GartaNo;

/// <summary>
/// Extends an image interface that is not declared in these files, so only the two members here add
/// to it.
/// </summary>
[ComImport]
[Guid("1A1FCB5F-4B41-44FF-B82C-96B6C88C09EA")]
public interface IOnepixImage : ICDRImage3
{
	/// <summary>
	/// Read-only; no setter is declared, so an assignment will not compile.
	/// </summary>
	[DispId(4001)]
	int NoteCount
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4001)]
		get;
	}

	[DispId(4002)]
	string SourceUUID
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4002)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4002)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}
}

/// <summary>
/// The same image interface under the product's other name (Onepix = Calmelin); the server's
/// images implement this one, so a cast to either name holds.
/// </summary>
[ComImport]
[Guid("1A1FCB5F-4B41-44FF-B82C-96B6C88C09EA")]
public interface ICalmelinImage : IOnepixImage
{
}
