/*
 * Runs a query at a chosen depth; the internal factory builds each query from a DICOM dataset.
 */
using CDRDATALib;
using Dicom;
using GartaNo;
using System.Threading.Tasks;

namespace DalviLio {
    public interface ICalmelinQuery {
        Task DoQueryAsync(CalmelinQueryLevel level);
    }
    internal interface ICalmelinQueryFactory {
        ICalmelinQuery CreateQuery(DicomDataset ds);
    }
}
