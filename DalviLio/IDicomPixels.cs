/*
 * Holds pixels as a WPF BitmapSource, which belongs to its creating thread unless it is frozen.
 */
using System.Windows.Media.Imaging;

namespace DalviLio {
  public interface IDicomPixels {
    BitmapSource Pixels {
      get;
      set;
    }
  }
}
