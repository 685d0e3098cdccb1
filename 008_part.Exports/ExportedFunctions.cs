/*
 * Exposes one unmanaged Cdecl export that returns the same fixed GUID on every call.
 */
using System;
using System.Runtime.InteropServices;

internal class ExportedFunctions
{
	[DllExport("GetAcquisitionCLSID", CallingConvention.Cdecl)]
	public static Guid GetAcquisitionCLSID() { return new Guid("5289C6F6-4AA1-45B1-953A-8480FFBB9926"); }
}
