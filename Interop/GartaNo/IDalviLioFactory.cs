/*
 * Declares a COM factory whose methods each return an interface pointer: a patient, a data query,
 * or a view set that is either unassigned or built for a study.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CDRDATALib;

namespace GartaNo;

[ComImport]
[Guid("F23CC9F5-DD15-4157-9ECF-C92200661CB2")]
public interface IDalviLioFactory
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IOnepixPatient CreatePatient();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IDalviLioQuery CreateDataQuery();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(3)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IOnepixViewSet CreateUnassignedViewSet();

	/// <summary>
	/// ppStudy is a ref parameter, so callers must pass a variable.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(4)]
	[return: MarshalAs(UnmanagedType.Interface)]
	IOnepixViewSet CreateViewSet(
      [In] [MarshalAs(UnmanagedType.Interface)] ref ICDRStudy ppStudy);
}
