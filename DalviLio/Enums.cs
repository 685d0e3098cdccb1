/*
 * Shared enums for image compression, display mode, query depth, series modality, update strategy,
 * slot layout, slot orientation and export format.
 */
namespace DalviLio {
    public enum DicomCompressionType { Uncompressed, RLE, JPEG, JPEG_2000, JPEG_2000_LOSSLESS }
    public enum ImageDisplayType { Original, Enhanced }
    public enum CalmelinQueryLevel { Patient, Study, Series, ViewSet, Image }
    public enum SeriesModality { IO, PX, XC, OT }
    public enum UPDATE_STRATEGIES { LEGACY }
    /// <summary>
    /// Flags combine by bitwise OR. For example, Rotate90 | HorizontalFlip gives 2 | 16 = 18. The
    /// short base type matches the width of the short Type property on view set slots.
    /// </summary>
    [System.Flags] public enum ViewSetItemType : short { None = 0, Rotate0 = 1, Rotate90 = 2, Rotate180 = 4, Rotate270 = 8, HorizontalFlip = 16 }
    public enum ViewSetOrientation { Horizontal, Vertical }
    public enum ImageExportType { Dicom, Jpeg, TiffFlat, TiffRLE, TiffLZW, Bmp }
}
