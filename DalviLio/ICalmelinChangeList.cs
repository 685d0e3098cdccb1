using System.Collections.Generic;

namespace DalviLio {
  /// <summary>
  /// The image's change list; the legacy object is the store's change list.
  /// </summary>
  public interface ICalmelinChangeList : IList<ICalmelinChangeItem>, ICDRLegacy {
  }
}
