using System;

internal class ExportedFunctions
{
    /// <summary>
    /// Returns the fixed class identifier of this acquisition module; the existing comment below
    /// forbids changing it.
    /// </summary>
    public static Guid GetAcquisitionCLSID()
    {
        // UUID - {B413504A-E13B-4407-8C54-CD0F71FAB2FE}. Do not change this value.
        return new Guid("B413504A-E13B-4407-8C54-CD0F71FAB2FE");
    }
}
