/*
 * Serves CalmelinQuery objects from one shared, lazily built factory, and each CreateQuery call
 * wraps its dataset in a new query.
 */
using Dicom;
using System;

namespace DalviLio.Query
{
    internal sealed class CalmelinQueryFactory : ICalmelinQueryFactory
    {
        /// <summary>
        /// Lazy's default mode builds the instance once, even under concurrent first reads.
        /// </summary>
        private static readonly Lazy<CalmelinQueryFactory> lazy =
            new Lazy<CalmelinQueryFactory>(() => {
                return new CalmelinQueryFactory();
            });


        public static CalmelinQueryFactory Instance
        { get { return lazy.Value; } }



        internal CalmelinQueryFactory() { }

        public ICalmelinQuery CreateQuery(DicomDataset ds)
        {
            return new CalmelinQuery(ds);
        }
    }
}
