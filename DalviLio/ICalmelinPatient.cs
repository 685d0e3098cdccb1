/*
 * Describes a patient, the root of the data tree. Patients create studies, studies create series
 * and view sets, and series create images.
 */
namespace DalviLio {
  public interface ICalmelinPatient : IUpdatable, IDeletable, IDalviLioObject, ICDRLegacy {
    string ID { get; set; }
    string OtherID { get; set; }
    string FirstName { get; set; }
    string LastName { get; set; }
    string Name { get; set; }
    string UniqueID { get; }

    ICalmelinStudy CreateStudy();
  }
}
