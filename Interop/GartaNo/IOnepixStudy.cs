using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CDRDATALib;

namespace GartaNo;

[ComImport]
[Guid("5D11F336-093D-4DD5-A30F-A44206E05F48")]
public interface IOnepixStudy : ICDRStudy
{
	/// <summary>
	/// DateTime is marshaled as a COM DATE, which stores no time zone.
	/// </summary>
	[DispId(2001)]
	DateTime UnlockDate
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2001)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2001)]
		[param: In]
		set;
	}
}

/// <summary>
/// The same study interface under the product's other name (Onepix = Calmelin); the server's
/// studies implement this one, so a cast to either name holds.
/// </summary>
[ComImport]
[Guid("5D11F336-093D-4DD5-A30F-A44206E05F48")]
public interface ICalmelinStudy : IOnepixStudy
{
}
