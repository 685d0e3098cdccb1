using Dicom;
using System.Threading.Tasks;

namespace DalviLio.Query
{
    internal partial class CalmelinQuery : ICalmelinQuery
    {
        private DicomDataset _ds;

        /// <summary>
        /// The dataset is stored by reference, so later changes to it are seen by this query.
        /// </summary>
        public CalmelinQuery(DicomDataset ds)
        {
            _ds = ds;
        }

        /// <summary>
        /// Runs the store's data query, filtered by the study, series and image UIDs and the
        /// modality the dataset holds, and wraps every hit through the factory, so that it is found
        /// afterwards by GetReference(UID). View sets are the image records of modality "SR".
        /// </summary>
        public async Task DoQueryAsync(CalmelinQueryLevel level)
        {
            await Task.Run(() =>
            {
                GartaNo.IDalviLioQuery query = new GartaNo.DalviLioFactory().CreateDataQuery();
                // A missing tag leaves that filter unset, so it matches all.
                if (_ds.Contains(DicomTag.StudyInstanceUID))
                    query.Study_UID = _ds.GetString(DicomTag.StudyInstanceUID);
                if (_ds.Contains(DicomTag.SeriesInstanceUID))
                    query.Series_UID = _ds.GetString(DicomTag.SeriesInstanceUID);
                if (_ds.Contains(DicomTag.Modality))
                    query.Series_Modality = _ds.GetString(DicomTag.Modality);
                if (_ds.Contains(DicomTag.SOPInstanceUID))
                    query.Image_UID = _ds.GetString(DicomTag.SOPInstanceUID);

                GartaNo.SEARCH_LEVEL searchLevel;
                switch (level)
                {
                    case CalmelinQueryLevel.Patient:
                        searchLevel = GartaNo.SEARCH_LEVEL.PATIENT_LEVEL;
                        break;
                    case CalmelinQueryLevel.Study:
                        searchLevel = GartaNo.SEARCH_LEVEL.STUDY_LEVEL;
                        break;
                    case CalmelinQueryLevel.Series:
                        searchLevel = GartaNo.SEARCH_LEVEL.SERIES_LEVEL;
                        break;
                    case CalmelinQueryLevel.ViewSet:
                        query.Series_Modality = "SR";
                        searchLevel = GartaNo.SEARCH_LEVEL.IMAGE_LEVEL;
                        break;
                    default:
                        searchLevel = GartaNo.SEARCH_LEVEL.IMAGE_LEVEL;
                        break;
                }

                // Query results are 1-based; a count of 0 or less wraps nothing.
                int cFound = query.DoQuery(searchLevel);
                for (int i = 1; i <= cFound; i++)
                {
                    object found = query.GetData(i);
                    switch (level)
                    {
                        case CalmelinQueryLevel.Patient:
                            DalviLioFactory.Instance.WrapCDRPatient((CDRDATALib.ICDRPatient)found, true);
                            break;
                        case CalmelinQueryLevel.Study:
                            DalviLioFactory.Instance.WrapCDRStudy((CDRDATALib.ICDRStudy)found, true);
                            break;
                        case CalmelinQueryLevel.Series:
                            DalviLioFactory.Instance.WrapCDRSeries((CDRDATALib.ICDRSeries)found, true);
                            break;
                        case CalmelinQueryLevel.ViewSet:
                            DalviLioFactory.Instance.WrapCalmelinViewSet((GartaNo.ICalmelinViewSet)found, true);
                            break;
                        default:
                            // Image wrappers are kept only when the factory caches images.
                            if (DalviLioFactory.Instance.CacheImageObjects)
                            {
                                var cdrImage = (CDRDATALib.ICDRImage)found;
                                DalviLioFactory.Instance.UpdateReference(cdrImage.UID, DalviLioFactory.Instance.WrapCDRImage(cdrImage, true));
                            }
                            break;
                    }
                }
            });
        }
    }
}
