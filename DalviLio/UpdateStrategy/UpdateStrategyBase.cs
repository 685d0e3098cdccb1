using NLog;
using GartaNo;
using DalviLio.Exceptions;
using System;
using System.Threading.Tasks;

namespace DalviLio.UpdateStrategy
{
    public abstract class UpdateStrategyBase : IUpdateStrategy
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public async Task UpdateAsync(ICalmelinPatient patient, bool onlyReferences)
        {
            if (!onlyReferences)
            {
                try
                {
                    await UpdateExAsync(patient); // Implemented by derived strategy
                }
                catch (Exception exception)
                {
                    _logger.Error(exception.ToString());
                    throw;
                }
            }

            // A save step that threw is logged and thrown on, so the references are refreshed
            // only for a saved record.
            UpdateReferences(patient);
        }

        private void UpdateReferences(ICalmelinPatient patient)
        {
            // An empty UID is never registered, so records without an identifier stay out of the
            // shared lookup while their parents are still refreshed.
            if ("" != patient.GetLegacyObject().UID)
            {
                DalviLioFactory.Instance.UpdateReference(patient.GetLegacyObject().UID, patient);
            }
        }

        public async Task UpdateAsync(ICalmelinStudy study, bool onlyReferences)
        {
            if (!onlyReferences)
            {
                try
                {
                    await UpdateExAsync(study); // Implemented by derived strategy
                }
                catch (Exception exception)
                {
                    _logger.Error(exception.ToString());
                    throw;
                }
            }

            UpdateReferences(study);
        }

        /// <summary>
        /// Each record refreshes its own entry and then its parent's, so one call walks up to the
        /// patient: image, series, study, patient.
        /// </summary>
        private void UpdateReferences(ICalmelinStudy study)
        {
            if (study.GetLegacyObject().UID != "")
            {
                DalviLioFactory.Instance.UpdateReference(study.GetLegacyObject().UID, study);
            }

            UpdateReferences(study.Patient);
        }

        public async Task UpdateAsync(ICalmelinSeries series, bool onlyReferences)
        {
            if (!onlyReferences)
            {
                try
                {
                    await UpdateExAsync(series); // Implemented by derived strategy
                }
                catch (Exception exception)
                {
                    _logger.Error(exception.ToString());
                    throw;
                }
            }

            UpdateReferences(series);
        }

        private void UpdateReferences(ICalmelinSeries series)
        {
            if (series.GetLegacyObject().UID != "")
            {
                DalviLioFactory.Instance.UpdateReference(series.GetLegacyObject().UID, series);
            }

            UpdateReferences(series.Study);
        }

        /// <summary>
        /// Unlike patient, study and series, image and viewset saves are not wrapped in a
        /// try/catch, so a failing UpdateExAsync propagates unlogged and the references are not
        /// refreshed.
        /// </summary>
        public async Task UpdateAsync(ICalmelinImage image, bool onlyReferences)
        {
            if (!onlyReferences)
            {
                await UpdateExAsync(image); // Implemented by derived strategy
            }

            UpdateReferences(image);
        }

        private void UpdateReferences(ICalmelinImage image)
        {
            // Image objects enter the shared lookup only when the factory is set to cache them;
            // the parent chain is refreshed either way.
            if (DalviLioFactory.Instance.CacheImageObjects)
            {
                if (image.GetLegacyObject().UID != "")
                {
                    DalviLioFactory.Instance.UpdateReference(image.GetLegacyObject().UID, image);
                }
            }

            UpdateReferences(image.Series);
        }

        public async Task UpdateAsync(ICalmelinViewSet viewset, bool onlyReferences)
        {
            if (!onlyReferences)
            {
                await UpdateExAsync(viewset); // Implemented by derived strategy
            }

            UpdateReferences(viewset);
        }

        private void UpdateReferences(ICalmelinViewSet viewset)
        {
            // The viewset's UID is copied from its legacy object first, so both the key and the
            // stored object carry the current legacy value.
            viewset.UID = viewset.GetLegacyObject().UID;
            if (viewset.UID != "")
            {
                DalviLioFactory.Instance.UpdateReference(viewset.UID, viewset);
            }

            UpdateReferences(viewset.Series);
        }

        /// <summary>
        /// Default save steps do nothing and complete at once; a derived strategy overrides only
        /// the record kinds it actually persists.
        /// </summary>
        protected virtual Task UpdateExAsync(ICalmelinSeries series)
        {
            return Task.FromResult<object>(null);
        }

        protected virtual Task UpdateExAsync(ICalmelinPatient patient)
        {
            return Task.FromResult<object>(null);
        }

        protected virtual Task UpdateExAsync(ICalmelinStudy study)
        {
            return Task.FromResult<object>(null);
        }

        protected virtual Task UpdateExAsync(ICalmelinImage image)
        {
            return Task.FromResult<object>(null);
        }

        protected virtual Task UpdateExAsync(ICalmelinViewSet viewset)
        {
            return Task.FromResult<object>(null);
        }

        public async Task DeleteAsync(ICalmelinViewSet viewset, bool recurse = false, bool purge = false)
        {
            // The query is built from a new legacy factory rather than the shared instance, so
            // only the viewset UID ties it to the record being deleted.
            GartaNo.IDalviLioQuery query = new GartaNo.DalviLioFactory().CreateDataQuery();

            query.Image_UID = viewset.UID;
            // No hit or an error from DoQuery aborts the delete before anything is removed; it is
            // logged, and an error is thrown on to the caller. A view set never saved has no UID,
            // which the query would take as no filter at all, so it has nothing to delete.
            int cFound = string.IsNullOrEmpty(viewset.UID) ? 0 : query.DoQuery(GartaNo.SEARCH_LEVEL.IMAGE_LEVEL);
            if (cFound <= 0)
            {
                _logger.Error("Error deleting viewset");
                if (cFound < 0)
                    throw new CalmelinImageUpdateException("Error deleting viewset");
                return;
            }

            CDRDATALib.ICDRImage image = query.GetData(1);

            CDRDATALib.ICDRStudy study = image.GetSeries().GetStudy();

            CDRDATADBLib.ICDRStudyDB studyDB = study as CDRDATADBLib.ICDRStudyDB;
            CDRDATADBLib.ICDRImageDB imageDB = image as CDRDATADBLib.ICDRImageDB;

            // Delete always runs; Purge is an added step taken only when purge is set.
            imageDB.Delete(true);
            if (purge)
            {
                imageDB.Purge(1);
            }

            // If the deleted image is the study's current view set, the study keeps pointing at
            // it; blanking the UID and zeroing the number before saving the study drops that link.
            // The study saved is the one changed here, wrapped afresh.
            if (image.UID == study.ViewSetUID)
            {
                study.ViewSetUID = "";
                studyDB.ViewSetNumber = 0;
                await DalviLioFactory.Instance.WrapCDRStudy(study, true).UpdateAsync();
            }

            await Task.Run(() =>
            {
                return;
            }
            );
        }

        public async Task DeleteAsync(ICalmelinImage image, bool recurse = false, bool purge = false)
        {
            CDRDATADBLib.ICDRImageDB imageDB = image.GetLegacyObject();
            imageDB.Delete(true);
            if (purge)
            {
                imageDB.Purge(1);
            }

            await Task.Run(() =>
            {
                return;
            }
            );
        }

        public async Task DeleteAsync(ICalmelinSeries series, bool recurse = false, bool purge = false)
        {
            CDRDATADBLib.ICDRSeriesDB seriesDB = series.GetLegacyObject() as CDRDATADBLib.ICDRSeriesDB;
            // The recurse flag is passed to the legacy delete for series, study and patient; image
            // and viewset deletes ignore it.
            seriesDB.Delete(true, recurse);
            if (purge)
            {
                seriesDB.Purge(1);
            }
            await Task.Run(() =>
            {
                return;
            }
            );
        }

        public async Task DeleteAsync(ICalmelinStudy study, bool recurse = false, bool purge = false)
        {
            CDRDATADBLib.ICDRStudyDB studyDB = study.GetLegacyObject();
            studyDB.Delete(true, recurse);
            if (purge)
            {
                studyDB.Purge(1);
            }
            await Task.Run(() =>
            {
                return;
            }
            );
        }

        public async Task DeleteAsync(ICalmelinPatient patient, bool recurse = false, bool purge = false)
        {
            CDRDATADBLib.ICDRPatientDB patientDB = patient.GetLegacyObject();
            patientDB.Delete(true, recurse);
            if (purge)
            {
                patientDB.Purge(1);
            }

            await Task.Run(() =>
            {
                return;
            }
            );
        }
    }
}
