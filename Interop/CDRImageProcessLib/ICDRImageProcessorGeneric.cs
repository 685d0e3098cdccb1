/*
 * Declares a COM image processor that extends ICDRImageProcessor with one call taking an IDispatch
 * image and an applyChangeList flag.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CDRImageProcessLib;

[ComImport]
[Guid("405E099A-F90B-4EB3-86A2-D9B49F99D7F9")]
public interface ICDRImageProcessorGeneric : ICDRImageProcessor
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(10000)]
	void ProcessImage(
      [In] [MarshalAs(UnmanagedType.IDispatch)] object pCDRImage,
      [In] bool applyChangeList);
}
