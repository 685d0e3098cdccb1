using System.Runtime.InteropServices;
namespace CDRDATALib
{
	/// <summary>
	/// Mirrors the type library's enum; only the values go over COM, as plain integers.
	/// </summary>
	public enum DICOM_COMPRESSION
	{
		/// <summary>
		/// Values are implicit, 0 to 4 in order; inserting or reordering members changes what goes
		/// over COM.
		/// </summary>
		DICOM_UNCOMPRESSED,
		DICOM_RLE,
		DICOM_JPEG,
		DICOM_JPEG_2000,
		DICOM_JPEG_2000_LOSSLESS,

		/// <summary>
		/// Names the import plug-in uses for its four compression choices (uncompressed, RLE, lossy
		/// and lossless JPEG). No copy of the type library gives them values, so they stand for the
		/// values above that carry the same compression.
		/// </summary>
		COMP_UNCOMPRESSED_IMPLICIT_LITTLE_ENDIAN = DICOM_UNCOMPRESSED,
		COMP_RLE = DICOM_RLE,
		COMP_JPEG_LOSSY = DICOM_JPEG,
		COMP_JPEG_LOSSLESS = DICOM_JPEG_2000_LOSSLESS
	}
}
