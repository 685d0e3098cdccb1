/*
 * Wraps one legacy change item, passing ChangeDate, ChangeUID and ChangeOp straight through to it
 * in both directions. GetLegacyObject hands the wrapped object back so CalmelinChangeList can
 * unwrap items before storing them.
 */
using System;

namespace DalviLio
{
    public class CalmelinChangeItem : ICalmelinChangeItem, ICDRLegacy
    {
        private CDRDATALib.ICDRChangeItem _cdrChangeItem;

        /// <summary>
        /// Throws, so instances can only be made through the public constructor with a legacy item.
        /// </summary>
        internal CalmelinChangeItem()
        {
            throw new NotImplementedException();
        }
        public CalmelinChangeItem(CDRDATALib.ICDRChangeItem cdrChangeItem)
        {
            _cdrChangeItem = cdrChangeItem;
        }

        public DateTime ChangeDate
        {
            get { return _cdrChangeItem.ChangeDate; }
            set { _cdrChangeItem.ChangeDate = value; }
        }

        public string ChangeUID
        {
            get { return _cdrChangeItem.ChangeUID; }
            set { _cdrChangeItem.ChangeUID = value; }
        }

        public short ChangeOp
        {
            get { return _cdrChangeItem.ChangeOp; }
            set { _cdrChangeItem.ChangeOp = value; }
        }

        public object GetLegacyObject()
        {
            return _cdrChangeItem;
        }
    }
}
