/*
 * Saves images, patients, studies, series and view sets through the legacy objects they wrap, by
 * overriding the UpdateExAsync overloads of UpdateStrategyBase. Each overload gets the object's
 * legacy wrapper and, on a thread-pool thread, adds it when its UID is empty or updates it
 * otherwise. A false return from the legacy call becomes a CalmelinImageUpdateException. Study,
 * series and view set saves first check the owning study's Locked flag and fail with
 * CalmelinImageUpdateLockedException, and a newly added patient is then registered with
 * DalviLioFactory.Instance.UpdateReference under its UID.
 */
using Dicom;
using System;
using System.Threading.Tasks;
using NLog;
using DalviLio.Exceptions;

namespace DalviLio.UpdateStrategy
{
    /// <summary>
    /// A record is either created or updated depending on its UID, and each failure is turned into
    /// a CalmelinImageUpdateException.
    /// </summary>
    class LegacyUpdateStrategy: UpdateStrategyBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        protected override async Task UpdateExAsync(ICalmelinImage image)
        {
            // Task.Run moves the blocking legacy calls off the caller's thread; an exception
            // thrown inside the lambda surfaces when the returned task is awaited.
            await Task.Run(() => {
                /***********************************************************/
                /* Get UID of CalmelinImage object legacy object to find out */
                /* whether it is new or existing                           */
                /***********************************************************/
                dynamic wrapped = image.GetLegacyObject();
                // The UID picks the path: an empty UID goes to AddNew and any other value to
                // Update; because wrapped is dynamic, the comparison is bound at run time.
                if ("" == wrapped.UID)
                {
                    // AddNew and Update report failure by returning false rather than throwing, so
                    // the result has to be checked and turned into an exception here.
                    if (!wrapped.AddNew())
                    {
                        throw new CalmelinImageUpdateException("AddNew() for CDRImage failed");
                    }
                }
                else
                {
                    if (!wrapped.Update())
                    {
                        throw new CalmelinImageUpdateException("Update() for CDRImage failed");
                    }
                }
            });
        }

        protected override async Task UpdateExAsync(ICalmelinPatient patient)
        {
            await Task.Run(() => {
                /***********************************************************/
                /* Get UID of CalmelinPatient object legacy object to find   */
                /* out whether it is new or existing                       */
                /***********************************************************/
                dynamic wrapped = patient.GetLegacyObject();
                if ("".Equals(wrapped.UID))
                {
                    // After a successful AddNew the UID is read again from the wrapper and the
                    // patient is registered with the factory under it; the cast to string makes
                    // that call bind statically instead of through dynamic dispatch. Existing
                    // patients that go through Update skip this step.
                    if (!wrapped.AddNew())
                    {
                        throw new CalmelinImageUpdateException("AddNew() for CDRPatient failed");
                    }
                    /**********************************************************/
                    /* Force update of cached copy of patient                 */
                    /**********************************************************/
                    DalviLioFactory.Instance.UpdateReference((string)wrapped.UID, patient);
                }
                else
                {
                    if (!wrapped.Update())
                    {
                        throw new CalmelinImageUpdateException("Update() for CDRPatient failed");
                    }
                }
            });
        }

        protected override async Task UpdateExAsync(ICalmelinStudy study)
        {
            // Because the method is async, this exception is not thrown to the caller directly but
            // stored in the returned task, and no legacy call is made.
            if (study.Locked)
            {
                throw new CalmelinImageUpdateLockedException("Study is locked");
            }
            await Task.Run(() => {
                /***********************************************************/
                /* Get UID of CalmelinStudy object legacy object to find out */
                /* whether it is new or existing                           */
                /***********************************************************/
                dynamic wrapped = study.GetLegacyObject();
                if ("".Equals(wrapped.UID))
                {
                    if (!wrapped.AddNew())
                    {
                        throw new CalmelinImageUpdateException("AddNew() for CDRStudy failed");
                    }
                }
                else
                {
                    if (!wrapped.Update())
                    {
                        throw new CalmelinImageUpdateException("Update() for CDRStudy failed");
                    }
                }
            });
        }

        protected override async Task UpdateExAsync(ICalmelinSeries series)
        {
            // A series with no study is saved without any lock check.
            if ((series.Study != null) && series.Study.Locked)
            {
                throw new CalmelinImageUpdateLockedException("Study is locked");
            }
            await Task.Run(() => {
                /***********************************************************/
                /* Get UID of CalmelinSeries object legacy object to find    */
                /* out whether it is new or existing                       */
                /***********************************************************/
                dynamic wrapped = series.GetLegacyObject();
                if ("".Equals(wrapped.UID))
                {
                    if (!wrapped.AddNew())
                    {
                        throw new CalmelinImageUpdateException("AddNew() for CDRSeries failed");
                    }
                }
                else
                {
                    if (!wrapped.Update())
                    {
                        throw new CalmelinImageUpdateException("Update() for CDRSeries failed");
                    }
                }
            });
        }

        protected override async Task UpdateExAsync(ICalmelinViewSet viewset)
        {
            // The null-conditional lets a view set without a series, or a series without a study,
            // skip the lock check; a null viewset itself would still throw.
            ICalmelinStudy study = viewset.Series?.Study;
            if ((study != null) && study.Locked)
            {
                throw new CalmelinImageUpdateLockedException("Study is locked");
            }
            await Task.Run(() => {
                bool result = false;
                try
                {
                    // Save returns a dynamic value that is cast to bool; an exception from Save or
                    // from that cast is wrapped, with the original kept as the inner exception.
                    result = (bool)viewset.GetLegacyObject().Save();
                }
                catch (Exception ex)
                    { throw new CalmelinImageUpdateException("Save() for CalmelinViewSet failed", ex); }
                // A false return raises the same message without an inner exception, so callers
                // can only tell the two failures apart by InnerException.
                if (!result)
                    { throw new CalmelinImageUpdateException("Save() for CalmelinViewSet failed"); }
            });
        }
    }
}
