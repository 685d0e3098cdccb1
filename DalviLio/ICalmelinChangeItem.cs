/*
 * Describes one change record: its date, its UID and a short operation code.
 */
using System;

namespace DalviLio {
  public interface ICalmelinChangeItem : ICDRLegacy {
    DateTime ChangeDate { get; set; }
    string ChangeUID { get; set; }
    short ChangeOp { get; set; }
  }
}
