using System.Collections.Generic;

namespace DalviLio {
  /// <summary>
  /// The image's notes; the legacy object is the store's note list.
  /// </summary>
  public interface ICalmelinNoteList : IList<ICalmelinNoteItem>, ICDRLegacy {
  }
}
