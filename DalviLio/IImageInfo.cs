/*
 * A read-only pair linking an image UID to its series UID.
 */
namespace DalviLio {
  public interface IImageInfo {
    string ImageUID { get; }
    string SeriesUID { get; }
  }
}
