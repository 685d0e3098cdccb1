/*
 * Wraps a legacy series record behind ICalmelinSeries, passing scalar properties straight through
 * to that record and handing saves and deletes to the factory's UpdateStrategy. The study wrapper
 * is built on demand from the record's own study. MoveTo does the heavy work. It copies the study
 * under another patient and finds the viewset of modality "SR" for this series. It moves each
 * image mounted in that viewset into a new series and viewset under the copy, deletes the source
 * viewset, and then copies and deletes the series' images that no viewset slot held.
 */
using System;
using System.Threading.Tasks;
using CDRDATALib;
using GartaNo;
using CDRDATADBLib;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NLog;

namespace DalviLio
{
  internal class CalmelinSeries :
    ICalmelinSeries, ICDRLegacy
  {
    private static Logger logger = LogManager.GetCurrentClassLogger();

    #region Properties

    private ICalmelinStudy _study;
    public ICalmelinStudy Study
    {
      get
      {
        // The wrapper is rebuilt when none is cached or when the record's study has a non-empty
        // UID, so in that case every read wraps again; a study with an empty or absent UID keeps
        // the cached wrapper.
        if (_study == null ||
             !string.IsNullOrEmpty(_cdrSeries.GetStudy()?.UID))
          _study = DalviLioFactory.Instance.WrapCDRStudy(_cdrSeries.GetStudy(),
                                                            false);
        return _study;
      }
      internal set
      {
        _study = value;
        // The new study is handed to the update strategy; the setter returns without waiting for
        // that task.
        DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(_study, true);
      }
    }

    public string UID
    {
      get { return _cdrSeries.UID; }
      set { _cdrSeries.UID = value; }
    }

    public DateTime Date
    {
      get { return _cdrSeries.Date; }
      set { _cdrSeries.Date = value; }
    }

    public string Modality
    {
      get { return _cdrSeries.Modality; }
      set { _cdrSeries.Modality = value; }
    }

    public string Physician
    {
      get { return _cdrSeries.Physician; }
      set { _cdrSeries.Physician = value; }
    }

    public int Number
    {
      // The record keeps the number as text: int.Parse throws when that text is not a whole
      // number, and the setter writes it back as a decimal string, so 7 becomes "7".
      get { return int.Parse(_cdrSeries.Number); }
      set { _cdrSeries.Number = Convert.ToString(value); }
    }

    #endregion Properties

    /// <summary>
    /// Set only by the one-argument constructor; the parameterless constructor leaves it null,
    /// which Remove checks for.
    /// </summary>
    internal CDRDATALib.ICDRSeries _cdrSeries;

    #region Methods

    internal CalmelinSeries()
    {
    }

    internal CalmelinSeries(CDRDATALib.ICDRSeries cdrSeries)
    {
      _cdrSeries = cdrSeries;
    }

    public ICalmelinImage CreateImage()
    {
      // The factory builds the image and ties it to this series wrapper.
      return ((IDalviLioFactoryInternal)DalviLioFactory.Instance).CreateCalmelinImage(this);
    }

    public async Task UpdateAsync()
    {
      await DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(this, false);
    }

    public object GetLegacyObject()
    {
      return _cdrSeries;
    }

    public void Remove()
    {
      // Deletes only when the record is a database record (ICDRSeriesDB); a null record or any
      // other record type leaves everything as it was.
      if (_cdrSeries == null)
        return;

      (_cdrSeries as CDRDATADBLib.ICDRSeriesDB)?.Delete(true, false);
    }

    public async Task DeleteAsync(bool recurse, bool purge)
    {
      await DalviLioFactory.Instance.UpdateStrategy.DeleteAsync(this, recurse, purge);
    }

    /// <summary>
    /// Copies the study into a new study under the target patient, then moves the view set's images
    /// one by one into new records under it, deleting each source image after it is copied. Errors
    /// inside the move are logged and thrown on to the caller.
    /// </summary>
    public void MoveTo(ICalmelinPatient moveToPatient)
    {
      // Works on the legacy objects beneath the wrappers; the target study is created at once, but
      // is copied and added only when this series has a source study.
      var targetPatient = moveToPatient.GetLegacyObject() as CDRDATALib.ICDRPatient;
      var fromStudy = Study.GetLegacyObject() as CDRDATALib.ICDRStudy;
      var fromSeries = this.GetLegacyObject() as CDRDATALib.ICDRSeries;
      var targetStudy = targetPatient.CreateStudy();
      if (fromStudy != null)
      {
        targetStudy.CopyFrom(fromStudy);
        // ViewSetUID and UID are cleared after the copy so the new study carries none of the
        // source's identity into AddNew.
        targetStudy.ViewSetUID = "";
        targetStudy.UID = "";
        targetStudy.AddNew();
      }

      // The query objects come from a COM factory created from its class id; one query finds the
      // viewset, the other the images it refers to.
      var dataFactoryType = System.Type.GetTypeFromCLSID(new Guid("606FEEDD-3A21-4EAE-8BFF-6D2A42610EA4"));
      var dataFactory = (GartaNo.DalviLioFactory)Activator.CreateInstance(dataFactoryType);
      GartaNo.IDalviLioQuery viewSetQuery = dataFactory.CreateDataQuery();
      GartaNo.IDalviLioQuery setQuery = dataFactory.CreateDataQuery();

      viewSetQuery.Study_UID = fromStudy.UID;
      viewSetQuery.Series_UID = fromSeries.UID;
      // Searches at image level for records of modality "SR" in this study and series; if none is
      // found, the study copy is all that happens.
      viewSetQuery.Series_Modality = "SR";

      if (viewSetQuery.DoQuery(SEARCH_LEVEL.IMAGE_LEVEL) > 0)
      {
        // Query results are numbered from 1 and only the first match is used; if it is not a
        // viewset, nothing further is moved.
        GartaNo.ICalmelinImage vsImage = viewSetQuery.GetData(1);
        var viewset = vsImage as GartaNo.ICalmelinViewSet;
        var sourceImages = new List<CDRDATALib.ICDRImage>();

        try
        {
          if (viewset != null)
          {
            GartaNo.ICalmelinSeries targetSeries = null;
            GartaNo.ICalmelinViewSet targetViewSet = null;

            if (viewset.SeriesCount > 0)
            {
              setQuery.Clear();

              // Joins the viewset's series UIDs with a backslash, so UIDs A and B give the query
              // A\B.
              StringBuilder seriesUIDBuilder = new StringBuilder();
              for (short i=0; i < viewset.SeriesCount; i++)
              {
                string seriesUID = viewset.GetSeriesUID(i);
                if (seriesUIDBuilder.Length == 0)
                  seriesUIDBuilder.Append(seriesUID);
                else
                {
                  seriesUIDBuilder.Append("\\");
                  seriesUIDBuilder.Append(seriesUID);
                }
              }
              setQuery.Study_UID = viewset.GetSeries().GetStudy().UID;
              setQuery.Series_UID = seriesUIDBuilder.ToString();

              // Find all of the images for the source series
              int cFound = setQuery.DoQuery(SEARCH_LEVEL.IMAGE_LEVEL);
              // Each image of those series that no viewset slot mounts goes into sourceImages, to
              // be copied after the viewset is handled; the slot search stops at the first UID
              // match.
              for (int i = 1; i <= cFound; i++)
              {
                CDRDATALib.ICDRImage sourceImage = setQuery.GetData(i);
                if (sourceImage != null)
                {
                  // Check to see if this images lives in the viewset.
                  // If not, we'll add it separately
                  bool bFoundInVS = false;
                  for (int j = 1; j <= viewset.Count; j++ )
                  {
                    var vsi = viewset[j];
                    for (int k = 0; k < vsi.ImageCount; k++)
                    {
                      if (vsi.GetImageUID((short)k) == sourceImage.UID)
                      {
                        bFoundInVS = true;
                        break;
                      }
                    }
                    if (bFoundInVS)
                      break;
                  }
                  if (!bFoundInVS)
                    sourceImages.Add(sourceImage);
                }
              }
            }

            // Slots are numbered from 1, and slot i in the source maps to slot i in the target, so
            // the target viewset must keep the source's slot layout.
            for (int i = 1; i <= viewset.Count; i++)
            {
              var vsi = viewset[i];
              // Stays null until the first image that loads creates the target viewset; that block
              // then fetches the slot itself.
              var targetVSI = targetViewSet == null ? null : targetViewSet[i];

              CDRDATALib.ICDRImage sourceImage = null;

              // The loop always reads slot 0, because each unmount shifts the next image into that
              // slot. An empty UID, a failed lookup or an image whose data does not load ends the
              // loop, leaving the rest of the slot's images in the source.
              while (vsi.ImageCount > 0)
              {
                // Moving bottom to top because GetImageUID(0) changes as we unmount
                if (vsi.GetImageUID(0) == string.Empty)
                break;

                setQuery.Clear();
                setQuery.Image_UID = vsi.GetImageUID(0);
                if (setQuery.DoQuery(SEARCH_LEVEL.IMAGE_LEVEL) <= 0)
                {
                  break;
                }
                sourceImage = setQuery.GetData(1);
                if (sourceImage == null)
                  break;

                if (sourceImage.LoadImageData())
                {
                  // One target series is made lazily from the first loaded image's series and is
                  // shared by every slot and by the loose images handled later.
                  if (targetSeries == null)
                  {
                    // create a copy of the series
                    targetSeries = targetStudy.CreateSeries() as GartaNo.ICalmelinSeries;
                    targetSeries.CopyFrom(sourceImage.GetSeries());
                    targetSeries.UID = "";
                    targetSeries.AddNew();
                  }

                  if (targetViewSet == null)
                  {
                    // copy the VS
                    var viewSetSeries = targetStudy.CreateSeries() as GartaNo.ICalmelinSeries;
                    viewSetSeries.CopyFrom(viewset.GetSeries());
                    viewSetSeries.UID = "";
                    viewSetSeries.AddNew();

                    // The copied viewset starts with the source's layout and properties. Its
                    // series list and every mounted image are then cleared, so it holds only the
                    // target series and the images added below.
                    targetViewSet = viewSetSeries.CreateCalmelinViewSet();
                    targetViewSet.CopyFrom(viewset);
                    targetViewSet.UID = "";
                    // Removed from the end, so each removal leaves the indexes still to visit in place.
                    for (int j=targetViewSet.SeriesCount - 1; j>=0; j--)
                      targetViewSet.RemoveSeriesUID(targetViewSet.GetSeriesUID((short)j));
                    foreach (GartaNo.ICalmelinViewSetItem x in targetViewSet)
                    {
                      while (x.ImageCount > 0)
                      {
                        x.UnmountImage(x.GetImageUID(0));
                      }
                    }
                    targetViewSet.AddSeriesUID(targetSeries.UID);
                    // Slot i was null when read at the top of this pass, so it is fetched again
                    // now that the viewset exists.
                    targetVSI = targetViewSet[i];
                  }

                  // The copy's UID is cleared before AddNew and read back afterwards to mount it
                  // in the target slot.
                  var targetImage = targetSeries.CreateImage() as CDRDATALib.ICDRImage;

                  targetImage.CopyFrom(sourceImage, 1);
                  targetImage.UID = "";
                  targetImage.AddNew();

                  // The copy is mounted in the target slot before the source is unmounted. The
                  // source's pixel data is then released, and the source record is deleted if it
                  // is a database record. Unmounting is what moves the next image into slot 0 for
                  // the while loop.
                  targetVSI.AddImage(targetImage.UID, targetSeries.UID);
                  vsi.UnmountImage(sourceImage.UID);
                  sourceImage.FreePixelData();
                  var sourceImageDB = sourceImage as CDRDATADBLib.ICDRImageDB;
                  sourceImageDB?.Delete(true);
                }
                else
                  break;
              }
            }

            // When no mounted image loaded, an empty target viewset is still made, with the
            // source's layout but no series UIDs, so the save and study link below have a target.
            if (targetViewSet == null)
            {
              // copy the VS
              var viewSetSeries = targetStudy.CreateSeries() as GartaNo.ICalmelinSeries;
              viewSetSeries.CopyFrom(viewset.GetSeries());
              viewSetSeries.UID = "";
              viewSetSeries.AddNew();

              targetViewSet = viewSetSeries.CreateCalmelinViewSet();
              targetViewSet.CopyFrom(viewset);
              targetViewSet.UID = "";
              for (int j = targetViewSet.SeriesCount - 1; j >= 0; j--)
                targetViewSet.RemoveSeriesUID(targetViewSet.GetSeriesUID((short)j));
            }

            if (targetViewSet != null)
            {
              // Both are saved before the source is deleted: the source now lacks the moved
              // images, and the target holds their copies.
              viewset.Save();
              targetViewSet.Save();
            }
            // If the source viewset was the study's main one, the new study is pointed at the new
            // viewset by UID and by its image number.
            if (viewset.UID == fromStudy.ViewSetUID)
            {
              var targetStudyDB = targetStudy as ICDRStudyDB;
              var targetViewSetDB = targetViewSet as ICDRImageDB;
              targetStudyDB.ViewSetNumber = targetViewSetDB.ImageNumber;
              targetStudy.ViewSetUID = targetViewSet.UID;
              targetStudy.Update();
            }
            var vsDB = viewset as ICDRImageDB;
            // The source viewset record is deleted only when it is a database record.
            vsDB?.Delete(true);

            // Loose images are copied into the target series and then deleted; an image whose data
            // does not load is skipped and stays in the source. If no mounted image created the
            // target series, the first loose image does, and the viewset is saved again to record
            // it.
            foreach (var img in sourceImages)
            {
              if (img.LoadImageData())
              {
                if (targetSeries == null)
                {
                  // create a copy of the series
                  targetSeries = targetStudy.CreateSeries() as GartaNo.ICalmelinSeries;
                  targetSeries.CopyFrom(img.GetSeries());
                  targetSeries.UID = "";
                  targetSeries.AddNew();
                  targetViewSet.AddSeriesUID(targetSeries.UID);
                  targetViewSet.Save();
                }

                var targetImage = targetSeries.CreateImage() as CDRDATALib.ICDRImage;

                targetImage.CopyFrom(img, 1);
                targetImage.UID = "";
                targetImage.AddNew();

                img.FreePixelData();
                var sourceImageDB = img as CDRDATADBLib.ICDRImageDB;
                sourceImageDB?.Delete(true);
              }
            }
          }
        }
        catch (Exception ex)
        {
          // The full exception text is logged, and the same exception is rethrown with its stack
          // kept.
          logger.Error(string.Format("CalmelinSeries.MoveTo(ViewSet): failed: '{0}'", ex.ToString()));
          throw;
        }
      }
    }

    #endregion Methods
  }
}
