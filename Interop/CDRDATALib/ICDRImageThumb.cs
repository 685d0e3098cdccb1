using System.Runtime.InteropServices;
namespace CDRDATALib
{
	/// <summary>
	/// The stored thumbnail of an image (ICDRImage3.GetImageThumb). No copy of the type library in
	/// the tree declares it and its IID is unknown, so it is a plain interface with the members
	/// callers use.
	/// </summary>
	public interface ICDRImageThumb
	{
		int Width { get; set; }

		int Height { get; set; }

		int Depth { get; set; }

		/// <summary>
		/// Encoding of ThumbnailData, e.g. "jpeg".
		/// </summary>
		string Format { get; set; }

		/// <summary>
		/// A VARIANT holding the encoded bytes (a byte array).
		/// </summary>
		object ThumbnailData { get; set; }

		bool IsValid();

		void CopyFrom(ICDRImageThumb pThumb);
	}
}
