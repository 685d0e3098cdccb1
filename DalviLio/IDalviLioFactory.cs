/*
 * Declares the factory that creates DalviLio objects and wraps raw CDRDATALib and GartaNo COM
 * objects in DalviLio interfaces. Wrappers are kept in a string-keyed reference cache that callers
 * can read or clear. The internal side lets the library overwrite cache entries and create
 * children bound to a parent.
 */
using CDRDATALib;
using GartaNo;

namespace DalviLio {
  public interface IDalviLioFactory {
    IUpdateStrategy UpdateStrategy { get; set; }
    bool CacheImageObjects { get; set; }
    void ClearAllReferences();
    IDalviLioObject GetReference(string key);
    ICalmelinPatient CreateCalmelinPatient();
    ICalmelinViewSet CreateCalmelinViewSet();
    ICalmelinViewSetItem CreateCalmelinViewSetItem();
    ICalmelinPatient WrapCDRPatient(ICDRPatient cdrPatient, bool replaceCachedObject = false);
    ICalmelinStudy WrapCDRStudy(ICDRStudy cdrStudy, bool replaceCachedObject = false);
    ICalmelinSeries WrapCDRSeries(ICDRSeries cdrSeries, bool replaceCachedObject = false);
    /// <summary>
    /// Wraps the GartaNo interop view set, which is a different type from the CDRDATALib
    /// ICDRViewSet.
    /// </summary>
    ICalmelinViewSet WrapCalmelinViewSet(GartaNo.ICalmelinViewSet calmelinViewSet, bool replaceCachedObject = false);
    ICalmelinViewSet WrapCDRViewSet(ICDRViewSet cdrViewSet, bool replaceCachedObject = false);
    ICalmelinImage WrapCDRImage(ICDRImage cdrImage, bool replaceCachedObject = false);
    ICalmelinViewSetItem WrapCDRViewSetItem(ICDRViewSetItem cdrViewSetItem, bool replaceCachedObject = false);
    /// <summary>
    /// The GartaNo name is qualified because, inside namespace DalviLio, the bare name resolves to
    /// DalviLio's own interface before any type imported by a using directive.
    /// </summary>
    ICalmelinViewSetItem WrapCalmelinViewSetItem(GartaNo.ICalmelinViewSetItem calmelinViewSetItem, bool replaceCachedObject = false);
  }
  /// <summary>
  /// Only this assembly can overwrite cache entries or create a study, series, image or view set
  /// tied to a parent. The public Create methods take no parent.
  /// </summary>
  internal interface IDalviLioFactoryInternal {
    void UpdateReference(string key, IDalviLioObject dataObj);
    ICalmelinViewSet CreateCalmelinViewSet(ICalmelinStudy study);
    ICalmelinStudy CreateCalmelinStudy(ICalmelinPatient patient);
    ICalmelinSeries CreateCalmelinSeries(ICalmelinStudy study);
    ICalmelinImage CreateCalmelinImage(ICalmelinSeries series);
  }
}
