using System.Runtime.InteropServices;
namespace CDRDATALib
{
	/// <summary>
	/// Pixel base of ICDRImage. No copy of the type library in the tree declares it and its IID is
	/// unknown, so it is a plain interface; the pixel calls themselves are declared on ICDRImage and
	/// ICDRImage2 (their _VtblGap1_5 stands for its slots).
	/// </summary>
	public interface IDispatchPixels
	{
	}
}
