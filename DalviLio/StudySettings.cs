namespace DalviLio {
  /// <summary>
  /// Study lock policy read by ICalmelinStudy.Locked: with UseLock set, a study locks
  /// LockAfterNumberOfDays after its date.
  /// </summary>
  public class StudySettings {
    public bool UseLock { get; set; }
    public int LockAfterNumberOfDays { get; set; }
  }
}
