/*
 * Numbers COM search depths from patient (0) to image (3), with -1 for undefined; there is no view
 * set level.
 */
using System.Runtime.InteropServices;

namespace GartaNo
{
    public enum SEARCH_LEVEL
    {
        UNDEFINED_LEVEL = -1,
        PATIENT_LEVEL = 0,
        STUDY_LEVEL = 1,
        SERIES_LEVEL = 2,
        IMAGE_LEVEL = 3,
    }
}
