/*
 * Exports images and view sets to DICOM temp files during an update pass and keeps the file paths
 * for the caller to read afterwards. Each image or view set with a non-null UID gets a fresh temp
 * file. Image exports are queued along with the image's original compression. Series, patient and
 * study updates go straight to the base class. Reset starts a new collection.
 */
using DalviLio;
using DalviLio.UpdateStrategy;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace RssClientWPF
{
    internal class ProxyUpdateStrategy : UpdateStrategyBase
    {
        private ConcurrentQueue<ExportedImage> _exportedImages = new ConcurrentQueue<ExportedImage>();
        private string _exportedViewSet = "";

        public void Reset()
        {
            // Replaces the queue rather than emptying it, so lists already taken from
            // ExportedImages are left as they were.
            _exportedImages = new ConcurrentQueue<ExportedImage>();
            _exportedViewSet = "";
        }

        internal class ExportedImage
        {
            private DicomCompressionType _compression;
            private string _path = "";

            internal ExportedImage(string path, DicomCompressionType compression)
            {
                _path = path;
                _compression = compression;
            }

            public string Path => _path;
            public DicomCompressionType CompressionType => _compression;
        }

        /// <summary>
        /// Returns a snapshot copy, so later exports don't show up in a list already taken.
        /// </summary>
        public List<ExportedImage> ExportedImages => _exportedImages.ToList();

        public string ExportedViewSet => _exportedViewSet;

        protected override Task UpdateExAsync(ICalmelinSeries series)
        {
            return base.UpdateExAsync(series);
        }

        protected override Task UpdateExAsync(ICalmelinPatient patient)
        {
            return base.UpdateExAsync(patient);
        }

        protected override Task UpdateExAsync(ICalmelinStudy study)
        {
            return base.UpdateExAsync(study);
        }

        protected override async Task UpdateExAsync(ICalmelinImage image)
        {
            if (image.UID != null)
            {
                string tmpFilePath = Path.GetTempFileName();
                DicomCompressionType oldCompression = image.Compression;
                // The file is exported uncompressed, and then the image's own setting is put back;
                // the original compression is recorded with the path.
                image.Compression = DicomCompressionType.Uncompressed;
                await image.ExportAsync(tmpFilePath, ImageExportType.Dicom);
                image.Compression = oldCompression;
                _exportedImages.Enqueue(new ExportedImage(tmpFilePath, oldCompression));
            }
        }

        protected override async Task UpdateExAsync(ICalmelinViewSet viewset)
        {
            if (viewset.UID != null)
            {
                string tmpFilePath = Path.GetTempFileName();
                await viewset.ExportAsync(tmpFilePath, ImageExportType.Dicom);
                // A later view set export overwrites this path, so only the most recent one is
                // reported.
                _exportedViewSet = tmpFilePath;
            }
        }


    }
}
