/*
 * Describes a view set: an image-like layout whose slots are listed read-only and changed only
 * through Add and Remove. It also holds the series UIDs it references, a legacy flag, and its
 * modality, name, date and template UUID.
 */
using CDRDATALib;
using GartaNo;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalviLio {
  public interface ICalmelinViewSet : IDicomImage, IUpdatable, IDeletable, IDalviLioObject, ICDRLegacy {
    IReadOnlyList<ICalmelinViewSetItem> ViewSetItems { get; }
    IEnumerable<string> GetSeriesUIDs();
    void RemoveSeriesUID(string seriesUID);
    void Add(ICalmelinViewSetItem calmelinViewSetItem);
    void Remove(ICalmelinViewSetItem calmelinViewSetItem);
    bool IsLegacy { get; }
    string Modality { get; set; }
    string Name { get; set; }
    DateTime Date { get; }
    string TemplateUUID { get; set; }
  }
}
