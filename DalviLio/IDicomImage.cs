/*
 * The shared image shape of images and view sets: width, height, series, UID and export to a file.
 */
using System.Threading.Tasks;

namespace DalviLio {
  public interface IDicomImage {
    int Width { get; set; }
    int Height { get; set; }
    ICalmelinSeries Series { get; set; }
    string UID { get; set; }

    Task ExportAsync(string path, ImageExportType type);
  }
}
