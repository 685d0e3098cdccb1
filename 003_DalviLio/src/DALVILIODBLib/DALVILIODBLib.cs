using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace DALVILIODBLib;

/// <summary>
/// IUnknown-based, so calls bind through the vtable and member order must match the native
/// interface exactly.
/// </summary>
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("366ACCE2-00F9-11D5-819E-00B0D0403E92")]
[TypeIdentifier]
public interface ICDRImageDB
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	bool Delete([In] bool Flag);

	/// <summary>
	/// The flag is an int with a default of 1, so callers that omit it request image deletion.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	bool Purge([In] int bDeleteImage = 1);
}

[ComImport]
[Guid("366ACCE0-00F9-11D5-819E-00B0D0403E92")]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICDRStudyDB
{
	/// <summary>
	/// The DispId is informational here because the interface is IUnknown-based; vtable slot order
	/// is what binds.
	/// </summary>
	[DispId(4)]
	int ViewSetNumber
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		[param: In]
		set;
	}
}
