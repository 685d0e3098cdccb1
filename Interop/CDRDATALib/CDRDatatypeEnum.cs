namespace CDRDATALib
{
    /// <summary>
    /// View (data) type of a view set slot, as ICDRViewSetItem.Type carries it. No copy of the type
    /// library in the tree declares it, so only the members callers use are here. The one value the
    /// tree shows is the right bitewing: ZenviVo's module names slot type 5 "Right Bite" (types 1-8 are
    /// the intraoral slots). The other values are not known in the tree; they are set above that
    /// range so that they never match an intraoral slot.
    /// </summary>
    public enum CDRDatatypeEnum
    {
        CDR_BITEWINGS_RIGHT = 5,
        CDR_OCCLUSAL_LOWERARCH = 101,
        CDR_CEPH_LATERAL_RIGHT = 102,
        CDR_CEPH_LATERAL_LEFT = 103,
        CDR_CEPH_PA = 104,
        CDR_CEPH_AP = 105,
        CDR_VIEW_REF_PA = 106,
        CDR_VIEW_REF_AP = 107,
    }

    /// <summary>
    /// Orientation of a view set slot (ICDRViewSetItem.Orientation); ZenviVo's module reads 1 as the
    /// right-hand orientation.
    /// </summary>
    public enum CDROrientationEnum
    {
        CDR_RIGHT = 1,
    }
}
