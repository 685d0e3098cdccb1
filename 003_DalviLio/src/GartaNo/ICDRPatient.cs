using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace GartaNo;

/// <summary>
/// Only CopyFrom is exposed, so patient fields cannot be read through this type.
/// </summary>
[ComImport]
[Guid("4484E2D5-BC91-4C57-844A-9B2ACC2E7AA1")]
[TypeIdentifier]
public interface ICDRPatient
{
	/// <summary>
	/// Copies from another patient object passed as an interface; passing null is left to the COM
	/// side.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1114)]
	void CopyFrom(
      [In] [MarshalAs(UnmanagedType.Interface)] ICDRPatient pPatient);
}
