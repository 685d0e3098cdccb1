using System.Runtime.InteropServices;
namespace CDRDATALib
{
	/// <summary>
	/// TypeIdentifier ties this embedded enum to the type library's, so values are matched by type
	/// rather than by assembly.
	/// </summary>
	[TypeIdentifier("8d82b9c6-374c-48f9-ae2a-a51fb7f44752", "CDRDATALib.DICOM_COMPRESSION")]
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
		DICOM_JPEG_2000_LOSSLESS
	}
}
