/*
 * Describes one slot in a view set. It holds a position and size as doubles, a number and order, a
 * type and orientation, a list of teeth, a description, and the images mounted in it as image and
 * series UID pairs, one of which is active.
 */
using System.Collections.Generic;
using CDRDATALib;

namespace DalviLio {
  public interface ICalmelinViewSetItem {
    void AddImage(string imageUID, string seriesUID);
    void UnmountImage(string imageUID);
    void UnmountImage();
    void SetActiveImage(string imageUID);
    List<IImageInfo> ImageList { get; }
    IImageInfo ActiveImage { get; }
    double Width { get; set; }
    double Height { get; set; }
    double YPos { get; set; }
    double XPos { get; set; }
    int Number { get; set; }
    int Order { get; set; }
    ICalmelinViewSet ViewSet { get; set; }
    int Orientation { get; set; }
    short Type { get; set; }
    List<ToothInfo> Teeth { get; set; }
    string Description { get; set; }
  }
}
