/*
 * Declares a persistence back end with one update overload and one delete overload for each of the
 * five DalviLio entity types.
 */
using System.Threading.Tasks;

namespace DalviLio {
  #region general public interface
  /// <summary>
  /// Overloads are chosen by the argument's static type. A value typed only as IDicomImage, which
  /// both ICalmelinImage and ICalmelinViewSet extend, matches no overload and fails to compile.
  /// </summary>
  public interface IUpdateStrategy {
    Task UpdateAsync(ICalmelinViewSet viewset, bool onlyReferences = false);
    Task UpdateAsync(ICalmelinImage image, bool onlyReferences = false);
    Task UpdateAsync(ICalmelinSeries series, bool onlyReferences = false);
    Task UpdateAsync(ICalmelinStudy study, bool onlyReferences = false);
    Task UpdateAsync(ICalmelinPatient patient, bool onlyReferences = false);
    Task DeleteAsync(ICalmelinViewSet viewset, bool recurse = false, bool purge = false);
    Task DeleteAsync(ICalmelinImage image, bool recurse = false, bool purge = false);
    Task DeleteAsync(ICalmelinSeries series, bool recurse = false, bool purge = false);
    Task DeleteAsync(ICalmelinStudy study, bool recurse = false, bool purge = false);
    Task DeleteAsync(ICalmelinPatient patient, bool recurse = false, bool purge = false);
  }
  #endregion
}
