/*
 * Tests the DalviLio factory's wrappers for patients, studies, series, view sets, images and
 * change and note lists, checking each result against what a separate GartaNo query reads back
 * from the store. NewChain builds and saves the patient, study and series chain that most tests
 * start from, Saved reads the store's records at one level under optional UID filters, and UID
 * reads the UID of the store object beneath a wrapper. The tests change factory-wide state, namely
 * the wrapper cache and StudySettings, so a test that changes the settings puts a settings object
 * back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DalviLio;
using DalviLio.Exceptions;
using Dicom;
using Xunit;

namespace DalviLio.Tests
{
    // DalviLio over the in-memory store of stubs/CDRData. The factory and its cache are process-wide,
    // so the tests share one class and run one after another.
    public class DalviLioTests
    {
        // ICalmelinImage names WPF types, which Mono cannot load: the image tests run on Windows.
        public sealed class ImageFactAttribute : FactAttribute
        {
            /// <summary>
            /// Setting Skip makes xUnit report the test as skipped rather than failed; the
            /// Mono.Runtime type can be found only when the code runs on Mono.
            /// </summary>
            public ImageFactAttribute()
            {
                if (Type.GetType("Mono.Runtime") != null)
                    Skip = "WPF does not load under Mono";
            }
        }

        /// <summary>
        /// Every test goes through this one instance, so a wrapper cached or a setting changed in
        /// one test is still there in the next.
        /// </summary>
        private static DalviLioFactory Factory => DalviLioFactory.Instance;

        // A saved patient, study and series, made and saved through the default strategy.
        private static async Task<(ICalmelinPatient, ICalmelinStudy, ICalmelinSeries)> NewChain(string lastName)
        {
            var patient = Factory.CreateCalmelinPatient();
            patient.LastName = lastName;
            patient.ID = lastName + "-ID";
            // Each level is saved before its child is created so that the child's parent already
            // has a UID; the orphan case below shows that a series under an unsaved study is
            // refused.
            await patient.UpdateAsync();
            var study = patient.CreateStudy();
            study.Description = lastName + " study";
            await study.UpdateAsync();
            var series = study.CreateSeries();
            series.Modality = "IO";
            await series.UpdateAsync();
            return (patient, study, series);
        }

        // What the store has saved at the level (0 patient .. 3 image) under the filters.
        private static List<dynamic> Saved(GartaNo.SEARCH_LEVEL level, string studyUid = "", string seriesUid = "", string imageUid = "")
        {
            // A new GartaNo factory and query are used so that the results come straight from the
            // store and not from DalviLio's cached wrappers; filters the caller leaves out are
            // passed as empty strings.
            var query = new GartaNo.DalviLioFactory().CreateDataQuery();
            query.Study_UID = studyUid;
            query.Series_UID = seriesUid;
            query.Image_UID = imageUid;
            // DoQuery returns the number of matches, and GetData is read with 1-based indices, so
            // a count of 2 reads GetData(1) and GetData(2).
            int count = query.DoQuery(level);
            // The results are cast to dynamic so that the tests can read store properties such as
            // Modality or ViewSetUID without static types.
            return Enumerable.Range(1, count).Select(i => (dynamic)query.GetData(i)).ToList();
        }

        /// <summary>
        /// Reads the UID of the store object beneath the wrapper, so a non-empty value shows that
        /// the save reached the store.
        /// </summary>
        private static string UID(ICDRLegacy obj) => obj.GetLegacyObject().UID;

        [Fact]
        public async Task CreatesAndSavesPatientStudyAndSeriesThroughTheDefaultStrategy()
        {
            var (patient, study, series) = await NewChain("Save");

            // An unsaved object has an empty UID, so a non-empty one here shows that UpdateAsync
            // gave the patient a UID.
            Assert.NotEqual("", UID(patient));
            // Single also checks that exactly one series was saved under the study.
            dynamic savedSeries = Saved(GartaNo.SEARCH_LEVEL.SERIES_LEVEL, study.UID).Single();
            Assert.Equal(series.UID, savedSeries.UID);
            Assert.Equal("IO", savedSeries.Modality);
            // Walking back up through GetStudy and GetPatient checks that the links between the
            // levels were saved, not just the series itself.
            Assert.Equal("Save study", savedSeries.GetStudy().Description);
            Assert.Equal("Save", savedSeries.GetStudy().GetPatient().LastName);

            // A series under an unsaved study is refused by the store; the error reaches the caller
            // and the series stays unsaved.
            var orphan = patient.CreateStudy().CreateSeries();
            await Assert.ThrowsAsync<CalmelinImageUpdateException>(() => orphan.UpdateAsync());
            Assert.Equal("", orphan.UID);
        }

        [Fact]
        public async Task WrapsStoreObjectsAndCachesTheWrappersByUID()
        {
            var (patient, study, series) = await NewChain("Wrap");
            dynamic storedStudy = Saved(GartaNo.SEARCH_LEVEL.STUDY_LEVEL, study.UID).Single();

            // Wrapping a store object whose UID is already cached returns the same wrapper that
            // NewChain made, for the study and for its patient alike.
            Assert.Same(study, Factory.WrapCDRStudy(storedStudy));
            Assert.Same(patient, Factory.WrapCDRPatient(storedStudy.GetPatient()));

            // Passing true forces a new wrapper even though one is cached, and the next assertion
            // shows that the new one replaces the old in the cache.
            ICalmelinStudy fresh = Factory.WrapCDRStudy(storedStudy, true);
            Assert.NotSame(study, fresh);
            Assert.Same(fresh, Factory.GetReference(study.UID));
            Assert.Equal("Wrap study", fresh.Description);
            Assert.Equal("Wrap", fresh.Patient.LastName);

            // Unsaved objects have no UID: they are wrapped but not cached, and a view set without
            // one is refused.
            ICalmelinSeries unsaved = Factory.WrapCDRSeries(study.GetLegacyObject().CreateSeries());
            // Without a UID there is no cache key, so two wraps of the same unsaved object give
            // two different wrappers.
            Assert.NotSame(unsaved, Factory.WrapCDRSeries(unsaved.GetLegacyObject()));
            Assert.Throws<DalviLioFactoryException>(() => Factory.WrapCalmelinViewSet(new GartaNo.DalviLioFactory().CreateUnassignedViewSet()));
        }

        [Fact]
        public async Task QueriesTheStoreByTheUIDsOfADataset()
        {
            var (patient, study, series) = await NewChain("Query");
            // Emptying the cache means that the series found below can only have come from the
            // query, not from the wrapper NewChain made.
            Factory.ClearAllReferences();
            // The dataset carries only the study UID, so the series-level query matches the series
            // under this study.
            var ds = new DicomDataset().AddOrUpdate(DicomTag.StudyInstanceUID, study.UID);

            await Factory.CreateOnepixQuery(ds).DoQueryAsync(CalmelinQueryLevel.Series);

            var found = Assert.IsAssignableFrom<ICalmelinSeries>(Factory.GetReference(series.UID));
            Assert.Equal("IO", found.Modality);
            // A series-level query caches the series it finds but not their parent study.
            Assert.Null(Factory.GetReference(study.UID));
        }

        [Fact]
        public async Task LocksAStudyAfterTheSetNumberOfDays()
        {
            var (patient, study, series) = await NewChain("Lock");
            try
            {
                // The settings object is replaced as a whole; with a limit of 3, a study dated 3
                // days ago is old enough to lock.
                Factory.StudySettings = new StudySettings { UseLock = true, LockAfterNumberOfDays = 3 };
                Assert.False(study.Locked);

                // Exactly 3 days back with a limit of 3 already locks, so a study that has reached
                // the limit counts as locked.
                study.Date = DateTime.Today.AddDays(-3);
                Assert.True(study.Locked);
                // A locked study is not saved, and neither is a series or a view set in it.
                study.Description = "changed";
                await Assert.ThrowsAsync<CalmelinImageUpdateLockedException>(() => study.UpdateAsync());
                // The store still holds the old description, so the refused update wrote nothing.
                Assert.Equal("Lock study", Saved(GartaNo.SEARCH_LEVEL.STUDY_LEVEL, study.UID).Single().Description);
                await Assert.ThrowsAsync<CalmelinImageUpdateLockedException>(() => study.CreateViewSet().UpdateAsync());

                // Unlocked today, the study stays open for the set days again.
                ((GartaNo.ICalmelinStudy)study.GetLegacyObject()).UnlockDate = DateTime.Today;
                // With an unlock date of today the count starts again from that date, giving 0
                // days of the 3 and so no lock.
                Assert.False(study.Locked);
                ((GartaNo.ICalmelinStudy)study.GetLegacyObject()).UnlockDate = DateTime.Today.AddDays(-3);
                // An unlock date 3 days back reaches the limit again, so the study locks once
                // more.
                Assert.True(study.Locked);

                Factory.StudySettings.UseLock = false;
                // With UseLock off the study is open whatever its dates are.
                Assert.False(study.Locked);
            }
            finally
            {
                // The factory is shared by all tests, so the three-day lock must not outlive this
                // test even when an assertion fails.
                Factory.StudySettings = new StudySettings { UseLock = true, LockAfterNumberOfDays = 1 };
            }
        }

        [Fact]
        public async Task MountsImagesAndTeethInViewSetSlots()
        {
            var (patient, study, series) = await NewChain("Slots");
            var viewSet = study.CreateViewSet();
            var slot = Factory.CreateCalmelinViewSetItem();
            slot.Number = 1;
            slot.Teeth = new List<ToothInfo> { new ToothInfo(11), new ToothInfo(12) };
            viewSet.Add(slot);
            // Both images are mounted in the slot, then 1.2.3 is unmounted by its UID, which
            // leaves 1.2.4 as the active image checked below.
            slot.AddImage("1.2.3", series.UID);
            slot.AddImage("1.2.4", series.UID);
            slot.UnmountImage("1.2.3");
            await viewSet.UpdateAsync();

            Assert.NotEqual("", viewSet.UID);
            // Saving the view set also records its UID on the study in the store.
            Assert.Equal(viewSet.UID, Saved(GartaNo.SEARCH_LEVEL.STUDY_LEVEL, study.UID).Single().ViewSetUID);
            // The view set is stored as an image-level record under its own UID; wrapping it with
            // true builds a new wrapper, so the slot data below comes from the store and not from
            // the cached one.
            ICalmelinViewSet saved = Factory.WrapCalmelinViewSet(Saved(GartaNo.SEARCH_LEVEL.IMAGE_LEVEL, imageUid: viewSet.UID).Single(), true);
            var savedSlot = saved.ViewSetItems.Single();
            Assert.Equal(1, savedSlot.Number);
            Assert.Equal(new[] { 11, 12 }, savedSlot.Teeth.Select(t => t.ISONumber));
            Assert.Equal("1.2.4", savedSlot.ActiveImage.ImageUID);
            // Both mounted images named the same series, so the view set lists that one series
            // UID.
            Assert.Equal(new[] { series.UID }, saved.GetSeriesUIDs());

            // Without a UID argument, UnmountImage clears the active image and the whole image
            // list of the slot.
            savedSlot.UnmountImage();
            Assert.Null(savedSlot.ActiveImage);
            Assert.Empty(savedSlot.ImageList);
        }

        [Fact]
        public async Task DeletesWithRecurseAndPurge()
        {
            var (patient, study, series) = await NewChain("Delete");
            // Without recurse the store keeps a study that has series.
            await study.DeleteAsync();
            // Single shows that the study was kept after the delete without recurse.
            Assert.Single(Saved(GartaNo.SEARCH_LEVEL.STUDY_LEVEL, study.UID));
            // With recurse the study and its series are deleted.
            await study.DeleteAsync(recurse: true);
            Assert.Empty(Saved(GartaNo.SEARCH_LEVEL.SERIES_LEVEL, seriesUid: series.UID));

            CDRDATALib.ICDRImage image = series.GetLegacyObject().CreateImage();
            // AddNew saves the image through the store object itself, bypassing the wrapper, and
            // the recursive series delete below still removes it.
            Assert.True(image.AddNew());
            await series.DeleteAsync(recurse: true);
            Assert.Empty(Saved(GartaNo.SEARCH_LEVEL.IMAGE_LEVEL, imageUid: image.UID));

            await patient.DeleteAsync(recurse: true, purge: true);
            // Filtered by the study UID, the patient level now finds nothing, so the purge removed
            // the patient chain.
            Assert.Empty(Saved(GartaNo.SEARCH_LEVEL.PATIENT_LEVEL, study.UID));
        }

        [Fact]
        public async Task DeletingTheStudysViewSetUnlinksIt()
        {
            var (patient, study, series) = await NewChain("DeleteViewSet");
            var viewSet = study.CreateViewSet();
            await viewSet.UpdateAsync();
            Assert.Equal(viewSet.UID, Saved(GartaNo.SEARCH_LEVEL.STUDY_LEVEL, study.UID).Single().ViewSetUID);
            // A view set never saved has no UID and deletes nothing of the store.
            int images = Saved(GartaNo.SEARCH_LEVEL.IMAGE_LEVEL).Count;
            await study.CreateViewSet().DeleteAsync();
            // Comparing the count of every image-level record shows that deleting the unsaved view
            // set removed no record at all.
            Assert.Equal(images, Saved(GartaNo.SEARCH_LEVEL.IMAGE_LEVEL).Count);

            await viewSet.DeleteAsync();

            Assert.Empty(Saved(GartaNo.SEARCH_LEVEL.IMAGE_LEVEL, imageUid: viewSet.UID));
            // Deleting the view set also empties the ViewSetUID that the study held.
            Assert.Equal("", Saved(GartaNo.SEARCH_LEVEL.STUDY_LEVEL, study.UID).Single().ViewSetUID);
            // A view set the store no longer finds is left alone.
            await viewSet.DeleteAsync();
        }

        [ImageFact]
        public async Task ExportsAnImageAsDicomWithoutTheCodecLibrary()
        {
            var (patient, study, series) = await NewChain("Export");
            ICalmelinImage image = series.CreateImage();
            // The pixels are typed as object because PutPixelsSingleDim takes them by ref as an
            // object.
            object pixels = new byte[] { 1, 2, 3, 4, 5, 6 };
            image.GetLegacyObject().PutPixelsSingleDim(3, (short)8, ref pixels);
            await image.UpdateAsync();
            // One temporary file is used for both exports and is deleted at the end of the test.
            string path = Path.GetTempFileName();

            await image.ExportAsync(path, ImageExportType.Dicom);

            byte[] bytes = File.ReadAllBytes(path);
            // A DICOM Part 10 file starts with a 128-byte preamble, here all zeros, followed by
            // the four ASCII bytes DICM.
            Assert.Equal(new byte[128], bytes.Take(128));
            Assert.Equal("DICM", Encoding.ASCII.GetString(bytes, 128, 4));
            DicomDataset file = DicomFile.Open(path).Dataset;
            Assert.Equal(image.UID, file.GetString(DicomTag.SOPInstanceUID));
            // The pixel data reads back byte for byte as it was put in.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, file.GetValue<byte[]>(DicomTag.PixelData));

            // An unsaved image of an unsaved series takes the UIDs of its file, which a view set
            // slot then names.
            ICalmelinImage unsaved = study.CreateSeries().CreateImage();
            unsaved.GetLegacyObject().PutPixelsSingleDim(3, (short)8, ref pixels);
            await unsaved.ExportAsync(path, ImageExportType.Dicom);
            file = DicomFile.Open(path).Dataset;
            // The file's SOP instance UID and series UID match what the unsaved wrappers now
            // report.
            Assert.Equal(unsaved.UID, file.GetString(DicomTag.SOPInstanceUID));
            Assert.Equal(unsaved.Series.UID, file.GetString(DicomTag.SeriesInstanceUID));
            File.Delete(path);
        }

        [Fact]
        public void WrapsAnImagesChangeListAndNoteList()
        {
            // An unassigned image needs no saved chain, so this test runs synchronously.
            var image = new CDRDATALib.CDRDataFactory().CreateUnassignedImage();
            var changes = Factory.CreateOnepixChangeList(image.GetChangeList());
            var change = Factory.CreateCalmelinChangeItem();
            change.ChangeOp = 11;
            changes.Add(change);
            // The wrapper list writes through, so the image's own change list now holds the item.
            Assert.Equal(1, image.GetChangeList().Count);
            Assert.Equal((short)11, changes[0].ChangeOp);
            Assert.Equal(0, changes.IndexOf(change));
            Assert.True(changes.Remove(change));
            Assert.Empty(changes);
            // Only items over a store change item can go in.
            Assert.Throws<ArgumentException>(() => changes.Add(new CalmelinChangeItem(null)));

            // The note list wrapper also writes through, so RemoveAt below leaves the image's note
            // list empty.
            var notes = Factory.CreateOnepixNoteList(image.GetNoteList());
            var note = Factory.CreateOnepixNoteItem(new CDRDATALib.CDRNoteItem());
            note.NoteText = "caries";
            notes.Add(note);
            Assert.Equal("caries", notes.Single().NoteText);
            Assert.True(notes.Contains(note));
            notes.RemoveAt(0);
            Assert.Equal(0, image.GetNoteList().Count);
        }
    }
}
