/*
 * Describes a study under a patient. It creates series and view sets and can move to another
 * patient, and its UID, lock state and referring physician are read-only.
 */
using System;

namespace DalviLio {
  public interface ICalmelinStudy : IUpdatable, IDeletable, IDalviLioObject, ICDRLegacy {
    ICalmelinPatient Patient { get; }

    string Description { get; set; }

    string Comments { get; set; }

    DateTime Date { get; set; }

    string UID { get; }

    bool Locked { get; }

    ICalmelinSeries CreateSeries();
    ICalmelinViewSet CreateViewSet();
    void MoveTo(ICalmelinPatient moveToPatient);
    string ReferringPhysician { get; }
  }
}
