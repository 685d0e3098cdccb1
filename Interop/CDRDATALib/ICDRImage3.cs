/*
 * Declares a dual COM interface extending ICDRImage2 with an image size, thumbnail access and four
 * members named and numbered as on ICDRImage. Early-bound calls go through its own declared slot
 * order, and late-bound ones go through the DispIds.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace CDRDATALib
{
	[ComImport, Guid("089EB830-657D-415F-991E-2F2B65F59AF7"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICDRImage3 : ICDRImage2
	{
		[DispId(11)]
		int ImageSize
		{
			[DispId(11)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
		}

		/// <summary>
		/// These four members carry the same DispIds as on ICDRImage, so late-bound calls by DispId
		/// reach the same members.
		/// </summary>
		[DispId(1011)]
		string UID
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1011)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(1011)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1034)]
		string ImageFileName
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1034)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
		}

		[DispId(1210)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool LoadImageData();

		[DispId(1215)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool IsLoaded();

		/// <summary>
		/// GetImageThumb returns the thumbnail interface, while LoadImageThumb and SaveImageThumb
		/// report their outcome as a bool apart from HRESULT failures.
		/// </summary>
		[DispId(3100)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ICDRImageThumb GetImageThumb();

		[DispId(3101)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool LoadImageThumb();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(3102)]
		bool SaveImageThumb();
	}
}
