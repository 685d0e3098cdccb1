using System;
using System.Runtime.InteropServices;
using RGiesecke.DllExport;

/// <summary>
/// Exported as an unmanaged cdecl entry point so the host can call it without loading the CLR
/// itself.
/// </summary>
class ExportedFunctions
{
    /// <summary>
    /// Get CLSID on this assembly
    /// </summary>
    [DllExport("GetAcquisitionCLSID", CallingConvention.Cdecl)]
    public static Guid GetAcquisitionCLSID()
    {
        // The identifier is fixed and must match what the host expects.
        return Guid.Parse(@"5289C6F6-4AA1-45B1-953A-8480FFBB9925");
    }
}
