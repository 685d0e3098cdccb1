namespace CDRDATALib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Mirrors the type library's enum; only the values go over COM, as plain integers.
    /// </summary>
    public enum PHOTOMETRIC_REPRESENTATION
    {
        PHOTO_REP_MONOCHROME1 = 0,
        PHOTO_REP_MONOCHROME2 = 1,
        PHOTO_REP_PALETTE_COLOR = 2,
        PHOTO_REP_RGB = 3,
        PHOTO_REP_HSV = 4,
        PHOTO_REP_ARGB = 5,
        PHOTO_REP_CMYK = 6,
        /// <summary>
        /// UNDEFINED is -1 and sits out of order; values are fixed by the COM type library, not by
        /// position, so reordering members is harmless but renumbering is not.
        /// </summary>
        PHOTO_REP_UNDEFINED = -1,
        PHOTO_REP_YBR_FULL = 7,
        PHOTO_REP_YBR_FULL_422 = 8,
        PHOTO_REP_YBR_PARTIAL_422 = 9,
        PHOTO_REP_YBR_RCT = 10,
        PHOTO_REP_YBR_ICT = 11
    }
}
