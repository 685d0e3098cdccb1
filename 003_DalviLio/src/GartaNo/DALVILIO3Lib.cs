using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace GartaNo;

[ComImport]
[Guid("E38632A5-BEC0-499A-9CB5-37B3EC6C7404")]
[TypeIdentifier]
public interface ICDRSeries
{
	/// <summary>
	/// Redeclared as UID with DispId 1001, matching the same id used on the study interface, so ids
	/// are unique only per interface.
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
	/// A COM DATE maps to DateTime, which keeps no time zone; the stored value is taken as local.
	/// </summary>
	[DispId(1002)]
	DateTime Date
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1002)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1002)]
		[param: In]
		set;
	}

	/// <summary>
	/// DispId 1010 matches GetPatient on the study interface; both step one level up the patient,
	/// study, series chain.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1010)]
	[return: MarshalAs(UnmanagedType.Interface)]
	ICDRStudy GetStudy();
}

[ComImport]
[Guid("10F972B4-4235-4609-8B20-9A1806C02FDD")]
[TypeIdentifier]
public interface ICDRStudy
{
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
	/// ViewSetUID links a study to its view layout; items in that layout refer to images through
	/// their own UIDs.
	/// </summary>
	[DispId(1007)]
	string ViewSetUID
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1007)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1007)]
		[param: In]
		[param: MarshalAs(UnmanagedType.BStr)]
		set;
	}

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1010)]
	[return: MarshalAs(UnmanagedType.Interface)]
	ICDRPatient GetPatient();
}
