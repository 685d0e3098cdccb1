using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace CDRDATALib
{
	/// <summary>
	/// Adds only Compression after every ICDRImage slot; any new member must go at the end.
	/// </summary>
	[ComImport, Guid("95458B50-3A47-11D5-81CE-00B0D0403E92"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICDRImage2 : ICDRImage
	{
		/// <summary>
		/// The value is carried as the underlying int of DICOM_COMPRESSION.
		/// </summary>
		[DispId(2320)]
		DICOM_COMPRESSION Compression
		{
			[DispId(2320)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(2320)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}
	}
}
