/*
 * Wraps a legacy study record behind ICalmelinStudy, passing its text and date fields through and
 * leaving saves and deletes to the factory's UpdateStrategy. Locked works out from the factory's
 * study settings whether the study is past its lock period. MoveTo rewrites the patient data
 * reached through each image of the study and then gives the study the target's patient number.
 */
using System;
using System.Threading.Tasks;
using CDRDATALib;
using GartaNo;
using CDRDATADBLib;
using System.Runtime.InteropServices;

namespace DalviLio
{
  internal class CalmelinStudy :
    ICalmelinStudy, ICDRLegacy
  {
    #region ICalmelinStudy Methods & Properties

    private ICalmelinPatient _calmelinPatient;
    public string Description
    {
      get { return _cdrStudy.Description; }
      set { _cdrStudy.Description = value; }
    }

    public string Comments
    {
      get { return _cdrStudy.Comments; }
      set { _cdrStudy.Comments = value; }
    }

    public DateTime Date
    { get { return _cdrStudy.Date; }
      set { _cdrStudy.Date = value; }
    }

    public string UID
    {
      get { return _cdrStudy.UID; }
    }

    public ICalmelinPatient Patient
    {
      get
      {
        // Rebuilt when none is cached or when the record's patient has a non-empty UID, so in that
        // case every read wraps again.
        if (_calmelinPatient == null ||
            !string.IsNullOrEmpty(_cdrStudy.GetPatient()?.UID))
          _calmelinPatient = DalviLioFactory.Instance.WrapCDRPatient(_cdrStudy.GetPatient(), false);
        return _calmelinPatient;
      }
      internal set
      {
        _calmelinPatient = value;
        DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(_calmelinPatient, true);
      }
    }

    public bool Locked
    {
      get
      {
        // Only a study of the GartaNo type that has an unlock date is checked, and only when
        // locking is enabled; anything else counts as unlocked.
        var opStudy = _cdrStudy as GartaNo.ICalmelinStudy;
        if (DalviLioFactory.Instance.StudySettings.UseLock &&
            opStudy?.UnlockDate != null)
        {
          // With LockAfterNumberOfDays 30, a study dated 10 days ago is not locked. One dated 40
          // days ago is locked unless it was unlocked fewer than 30 days ago, which puts the
          // relock day after today and after the lock day.
          DateTime lockDate = Date.Date.AddDays(DalviLioFactory.Instance.StudySettings.LockAfterNumberOfDays);
          DateTime relockDate = opStudy.UnlockDate.Date.AddDays(DalviLioFactory.Instance.StudySettings.LockAfterNumberOfDays);

          if (DateTime.Today < lockDate || (relockDate > DateTime.Today && relockDate > lockDate))
          {
            // study date is less than 'lock after' days
            // or unlock date is greater than 'lock after' days and skips lock state, so not locked
            return false;
          }
          return true;
        }
        return false;
      }
    }

    public string ReferringPhysician
    {
      get { return _cdrStudy.ReferringPhysician; }
    }

    public ICalmelinSeries CreateSeries()
    {
      return ((IDalviLioFactoryInternal)DalviLioFactory.Instance).CreateCalmelinSeries(this);
    }

    public ICalmelinViewSet CreateViewSet()
    {
      return ((IDalviLioFactoryInternal)DalviLioFactory.Instance).CreateCalmelinViewSet(this);
    }

    public async Task UpdateAsync()
    {
      await DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(this, false);
    }

    public async Task DeleteAsync(bool recurse=false, bool purge=false)
    {
      await DalviLioFactory.Instance.UpdateStrategy.DeleteAsync(this, recurse, purge);
    }

    #endregion ICalmelinStudy Methods & ICalmelinStudy Properties

    internal CDRDATALib.ICDRStudy _cdrStudy;

    internal CalmelinStudy()
    {
    }

    internal CalmelinStudy(CDRDATALib.ICDRStudy study)
    {
      _cdrStudy = study;
    }
    #region ICDRLegacy Methods


    public object GetLegacyObject()
    {
      return _cdrStudy;
    }

    #endregion ICDRLegacy Methods

    #region Methods
    /// <summary>
    /// Moves no record link directly: it copies the target patient's data onto the patient object
    /// reached through each image, saves the image, then sets the study's patient number.
    /// </summary>
    public void MoveTo(ICalmelinPatient targetPatient)
    {
      var fromStudy = _cdrStudy as CDRDATADBLib.ICDRStudyDB;
      var toPatient = targetPatient.GetLegacyObject() as CDRDATADBLib.ICDRPatientDB;

      var dataFactoryType = System.Type.GetTypeFromCLSID(new Guid("606FEEDD-3A21-4EAE-8BFF-6D2A42610EA4"));
      var dataFactory = (GartaNo.DalviLioFactory)Activator.CreateInstance(dataFactoryType);
      GartaNo.IDalviLioQuery query = dataFactory.CreateDataQuery();


      query.Study_UID = _cdrStudy.UID;
      int cFound = query.DoQuery(SEARCH_LEVEL.IMAGE_LEVEL);

      // Results are numbered from 1; an image that is null or whose data does not load is skipped.
      for (int i = 1; i <= cFound; i++)
      {
        CDRDATALib.ICDRImage img = query.GetData(i);
        if (img != null && img.LoadImageData())
        {
          CDRDATALib.ICDRPatient patient = img.GetSeries().GetStudy().GetPatient();

          if (patient != null)
            patient.CopyFrom(targetPatient.GetLegacyObject());

          img.Update();
          // Pixel data is released right after the update, so each image holds its data only
          // during its own step.
          img.FreePixelData();
        }
      }

      // Both wrappers must hold database records (ICDRStudyDB, ICDRPatientDB) for this assignment
      // to reach a record.
      fromStudy.PatientNumber = toPatient.PatientNumber;
    }
    #endregion Methods
  }
}
