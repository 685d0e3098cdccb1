/*
 * Describes a series inside a study. It creates images and can move to another patient, and its
 * study and physician are read-only.
 */
using System;

namespace DalviLio {
  public interface ICalmelinSeries : IUpdatable, IDeletable, IDalviLioObject, ICDRLegacy {
    DateTime Date { get; set; }
    string Modality { get; set; }
    int Number { get; set; }
    ICalmelinStudy Study { get; }
    string UID { get; set; }

    ICalmelinImage CreateImage();
    string Physician { get; }
    void MoveTo(ICalmelinPatient moveToPatient);
  }
}
