/*
 * Describes one stored image. It carries a DICOM dataset and pixels, anatomy and orientation
 * metadata, notes and change history, and a compression setting. It adds loading, display and
 * thumbnail operations to the size, export, update and delete members it inherits from the shared
 * DalviLio interfaces.
 */
using CDRDATALib;
using Dicom;
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace DalviLio {
  public interface ICalmelinImage : IDicomImage, IDicomPixels, IUpdatable, IDeletable, IDalviLioObject, ICDRLegacy {
    int Number { get; set; }
    string AnatomicRegion { get; set; }
    string AnatomicRegionModifier { get; set; }
    string AnatomicStructure { get; set; }
    string AnatomicStructureModifier { get; set; }
    string Laterality { get; set; }
    string Comments { get; set; }
    bool HorizontalFlip { get; set; }
    int Rotation { get; set; }
    int Depth { get; set; }
    int NoteCount { get; }
    DateTime AcquisitionDate { get; }
    DateTime ImageDate { get; set; }
    ICalmelinChangeList ChangeList { get; }
    ICalmelinNoteList NoteList { get; }
    DicomDataset Dataset { get; set; }
    DicomCompressionType Compression { get; set; }
    bool IsLoaded { get; }
    string SourceUUID { get; set; }

    Task LoadImageDataAsync();
    /// <summary>
    /// The result is not a return value; it arrives through the callback as two bitmaps, a flag and
    /// an Exception, so callers should check the Exception argument. The two scale limits default
    /// to 0 and the scaling mode defaults to Unspecified, so callers may omit them.
    /// </summary>
    void GetDisplayImage(ImageDisplayType displayType, bool useThumbs, Action<BitmapSource, BitmapSource, bool, Exception> callback, double scaleToMaxWidth = 0, double scaleToMaxHeight = 0, BitmapScalingMode scalingMode = BitmapScalingMode.Unspecified);
    void SaveThumbnail(BitmapSource bitmapSource, int quality);
  }
}
