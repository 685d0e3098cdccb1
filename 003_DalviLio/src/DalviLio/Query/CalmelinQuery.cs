using Dicom;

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
    }
}
