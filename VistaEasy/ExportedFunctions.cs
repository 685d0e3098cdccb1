/*
 * Supplies a fixed GUID from GetAcquisitionCLSID for acquisition lookups.
 */
using System;

class ExportedFunctions
{
    public static Guid GetAcquisitionCLSID() { return new Guid("FB3ECB9A-5C9C-4F03-87CE-ECF83229F4DA"); }
}
