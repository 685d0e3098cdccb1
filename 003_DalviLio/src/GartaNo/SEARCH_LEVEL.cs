using System.Runtime.InteropServices;

namespace GartaNo
{
    /// <summary>
    /// Values are fixed integers shared with the component; keep them unchanged.
    /// </summary>
    [TypeIdentifier("32ec307c-dcbb-4c4c-af0b-be90c6c5ff6c", "GartaNo.SEARCH_LEVEL")]
    public enum SEARCH_LEVEL
    {
        UNDEFINED_LEVEL = -1,
        PATIENT_LEVEL = 0,
        STUDY_LEVEL = 1,
        SERIES_LEVEL = 2,
        IMAGE_LEVEL = 3,
    }
}
