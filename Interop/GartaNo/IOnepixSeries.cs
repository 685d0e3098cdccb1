using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CDRDATALib;

namespace GartaNo;

[ComImport]
[Guid("1E4B089B-70F3-41F9-BE5F-13CEBA7A2BF1")]
public interface IOnepixSeries : ICDRSeries
{
	/// <summary>
	/// Hides the inherited UID under the same DispId, so both resolve to the same COM member.
	/// </summary>
	[DispId(1001)]
	string UID
	{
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

	/// <summary>
	/// AddNew reports failure through its return value and does not throw.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1100)]
	bool AddNew();

	/// <summary>
	/// DispId 1112 is also Update on the image interface; ids are scoped to each interface.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1112)]
	[return: MarshalAs(UnmanagedType.Interface)]
	ICDRImage CreateImage();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1114)]
	void CopyFrom(
      [In] [MarshalAs(UnmanagedType.Interface)] ICDRSeries pSeries);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2001)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IOnepixViewSet CreateOnepixViewSet();
}

/// <summary>
/// The same series interface under the product's other name (Onepix = Calmelin), where
/// CreateOnepixViewSet is named CreateCalmelinViewSet; the server's series implement this one, so a
/// cast to either name holds.
/// </summary>
[ComImport]
[Guid("1E4B089B-70F3-41F9-BE5F-13CEBA7A2BF1")]
public interface ICalmelinSeries : IOnepixSeries
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2001)]
	[return: MarshalAs(UnmanagedType.Interface)]
	ICalmelinViewSet CreateCalmelinViewSet();
}
