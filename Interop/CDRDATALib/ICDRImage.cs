/*
 * Declares the dual COM interface for one stored image, covering pixels, identity, size, dates,
 * orientation, anatomy text, comments and file name, along with links to a series, notes and a
 * change list and calls to add, update, copy, load and export the record.
 * CalmelinQuery.DoQueryAsync casts image-level query hits to it and uses UID as the key for the
 * cached wrapper. Early-bound calls use slots in declared order, so members must not be reordered,
 * while late-bound calls use the DispIds.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace CDRDATALib
{
	[ComImport, Guid("5DAFC314-673A-415E-81CB-C4ABD9F2394C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICDRImage : IDispatchPixels
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)]
		void FreePixelData();

		/// <summary>
		/// The pixels come back as a VARIANT (often a SAFEARRAY), typed dynamic so callers assign it to
		/// byte[]; width and bit depth come through the out parameters.
		/// </summary>
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		dynamic GetPixelsSingleDim([Out, Optional, DefaultParameterValue(0)] out int pWidth, [Out, Optional, DefaultParameterValue((short)0)] out short pBitDepth);

		/// <summary>
		/// CalmelinQuery.DoQueryAsync passes this value to UpdateReference as the key for the image
		/// wrapper; BSTR marshaling maps a null string to a null BSTR.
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

		/// <summary>
		/// A short is a 16-bit integer, so numbers above 32767 cannot be held.
		/// </summary>
		[DispId(1012)]
		short Number
		{
			[DispId(1012)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(1012)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		/// <summary>
		/// Width, Height and Depth are plain 32-bit properties, separate from the width and bit
		/// depth that GetPixelsSingleDim reports for the buffer it returns.
		/// </summary>
		[DispId(1015)]
		int Width
		{
			[DispId(1015)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(1015)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1016)]
		int Height
		{
			[DispId(1016)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(1016)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1017)]
		int Depth
		{
			[DispId(1017)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(1017)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		/// <summary>
		/// Both dates cross COM as OLE Automation DATE values.
		/// </summary>
		[DispId(1023)]
		DateTime ImageDate
		{
			[DispId(1023)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(1023)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1024)]
		DateTime AcqDate
		{
			[DispId(1024)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(1024)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		/// <summary>
		/// Rotation is a 16-bit value, and HorizontalFlip marshals as a VARIANT_BOOL by default on
		/// COM interfaces.
		/// </summary>
		[DispId(1026)]
		short Rotation
		{
			[DispId(1026)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(1026)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1027)]
		bool HorizontalFlip
		{
			[DispId(1027)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[DispId(1027)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1028)]
		string Laterality
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1028)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(1028)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1029)]
		string AnatomicRegion
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1029)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(1029)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1030)]
		string AnatomicRegionMod
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1030)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(1030)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1031)]
		string AnatomicStructure
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1031)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(1031)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		/// <summary>
		/// DispId 1035 sits out of sequence between 1031 and 1032; slot position follows
		/// declaration order, not DispId, so moving this property shifts every later early-bound
		/// call.
		/// </summary>
		[DispId(1035)]
		string AnatomicStructureMod
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1035)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(1035)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		[DispId(1032)]
		string Comments
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1032)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(1032)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set;
		}

		/// <summary>
		/// There is no setter, so the file name cannot be changed through this interface.
		/// </summary>
		[DispId(1034)]
		string ImageFileName
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1034)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get;
		}

		/// <summary>
		/// The series comes back as an interface pointer that the runtime wraps for managed
		/// callers.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1110)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ICDRSeries GetSeries();

		/// <summary>
		/// AddNew and Update return a bool apart from HRESULT failures, which throw COMException,
		/// so callers need to check both.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(1111)]
		bool AddNew();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1112)]
		bool Update();

		/// <summary>
		/// Style defaults to 0 when omitted, and the source image travels as an interface pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(1124)]
		void CopyFrom([In, MarshalAs(UnmanagedType.Interface)] ICDRImage pImage, [In, Optional, DefaultParameterValue(0)] int Style);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1130)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ICDRNoteList GetNoteList();

		/// <summary>
		/// The returned ICDRChangeList can be walked with foreach through its new-enum member.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1131)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ICDRChangeList GetChangeList();

		/// <summary>
		/// ICDRImage3 declares LoadImageData and IsLoaded again with the same DispIds 1210 and
		/// 1215.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1210)]
		bool LoadImageData();

		/// <summary>
		/// FileName crosses as a BSTR, and the bool result is separate from a failing HRESULT,
		/// which throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(1213)]
		bool ExportDicomImage([In, MarshalAs(UnmanagedType.BStr)] string FileName);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1215)]
		bool IsLoaded();
	}
}
