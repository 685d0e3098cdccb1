/*
 * Presents a legacy change list as a list of ICalmelinChangeItem. Items are unwrapped on the way
 * in and rewrapped through DalviLioFactory on the way out. Reads create fresh wrappers each time,
 * so lookups compare the underlying legacy objects rather than the wrappers. Items whose legacy
 * object is not a CDRDATALib.CDRChangeItem are refused with ArgumentException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalviLio
{
    /// <summary>
    /// The generic ICalmelinChangeList does not contain the AddNoOp method, so only non generic legacy lists can be passed
    /// to the UpdatePatientDxViewerItem
    /// </summary>
    internal class CalmelinChangeList : ICalmelinChangeList, ICDRLegacy
    {
        private CDRDATALib.ICDRChangeList _cdrChangeList;

        internal CalmelinChangeList()
        {
            throw new NotImplementedException();
        }

        internal CalmelinChangeList(CDRDATALib.ICDRChangeList cdrChangeList)
        {
            _cdrChangeList = cdrChangeList;
        }

        /// <summary>
        /// Unwraps by casting the legacy object, so a wrapper holding any other type, or null,
        /// fails here.
        /// </summary>
        private CDRDATALib.CDRChangeItem GetCDRChangeItem(ICalmelinChangeItem calmelinChangeItem)
        {
            var cdrChangeItem = calmelinChangeItem.GetLegacyObject() as CDRDATALib.CDRChangeItem;
            if (cdrChangeItem == null)
                throw new ArgumentException("Interface not supported", "calmelinChangeItem");
            return cdrChangeItem;
        }

        public ICalmelinChangeItem this[int index]
        {
            // Each read builds a new wrapper around the legacy item at that index.
            get { return DalviLioFactory.Instance.CreateCalmelinChangeItem(_cdrChangeList[index]); }
            set { _cdrChangeList[index] = GetCDRChangeItem(value); }
        }

        public int Count
        {
            get { return _cdrChangeList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(ICalmelinChangeItem item)
        {
            _cdrChangeList.Add(GetCDRChangeItem(item));
        }

        public void Clear()
        {
            _cdrChangeList.Clear();
        }

        /// <summary>
        /// Unwraps item once per element and matches with == on the legacy objects. On an empty
        /// list, any item returns false without throwing, even an unsupported one; IndexOf likewise
        /// returns -1.
        /// </summary>
        public bool Contains(ICalmelinChangeItem item)
        {
            foreach (CDRDATALib.CDRChangeItem cdrChangeItem in _cdrChangeList)
            {
                if (cdrChangeItem == GetCDRChangeItem(item))
                    return true;
            }
            return false;
        }

        public void CopyTo(ICalmelinChangeItem[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the whole list into wrappers before enumeration starts, so later changes to the
        /// legacy list do not show up in a running loop.
        /// </summary>
        public IEnumerator<ICalmelinChangeItem> GetEnumerator()
        {
            var list = new List<ICalmelinChangeItem>();
            foreach (CDRDATALib.CDRChangeItem cdrChangeItem in _cdrChangeList)
            {
                list.Add(DalviLioFactory.Instance.CreateCalmelinChangeItem(cdrChangeItem));
            }
            return list.GetEnumerator();
        }

        public int IndexOf(ICalmelinChangeItem item)
        {
            for (int i = 0; i < _cdrChangeList.Count; i++)
            {
                if (_cdrChangeList[i] == GetCDRChangeItem(item))
                    return i;
            }
            return -1;
        }

        public void Insert(int index, ICalmelinChangeItem item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Finds the position through IndexOf and passes that index to the legacy Remove, as
        /// RemoveAt does.
        /// </summary>
        public bool Remove(ICalmelinChangeItem item)
        {
            var index = IndexOf(item);
            if (index >= 0)
            {
                _cdrChangeList.Remove(index);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void RemoveAt(int index)
        {
            _cdrChangeList.Remove(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public object GetLegacyObject()
        {
            return _cdrChangeList;
        }
    }
}
