/*
 * Adapts a COM note list to the ICalmelinNoteList collection interface. Items are wrapped through
 * the factory on each read and unwrapped back to the CDRNoteItem they carry on each write, so only
 * items backed by a CDRNoteItem can be stored. Insert and CopyTo throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CDRDATALib;

namespace DalviLio
{
	public class OnepixNoteList : ICalmelinNoteList
	{
		private ICDRNoteList _cdrNoteList = null;

		/// <summary>
		/// Throws ArgumentException when the item's legacy object is not a CDRNoteItem, so Add and
		/// the indexer setter reject such items.
		/// </summary>
		private CDRNoteItem GetCDRNoteItem(ICalmelinNoteItem onepixNoteItem)
		{
			CDRNoteItem cdrNoteItem = onepixNoteItem.GetLegacyObject() as CDRNoteItem;
			if (cdrNoteItem == null)
			{
				throw new ArgumentException("Interface not supported", nameof(onepixNoteItem));
			}
			else
			{
				return cdrNoteItem;
			}
		}

		public ICalmelinNoteItem this[int index] 
		{ 
			get
			{
				return DalviLioFactory.Instance.CreateOnepixNoteItem(_cdrNoteList[index]);
			} 
			set
			{
				_cdrNoteList[index] = GetCDRNoteItem(value);
			} 
		}

		public int Count 
		{ 
			get
			{
				return _cdrNoteList.Count;
			}
		}

		public bool IsReadOnly 
		{ 
			get
			{
				return false;
			} 
		}

		public void Add(ICalmelinNoteItem item)
		{
			_cdrNoteList.Add(GetCDRNoteItem(item));
		}

		public void Clear()
		{
			_cdrNoteList.Clear();
		}

		public bool Contains(ICalmelinNoteItem item)
		{
			// Compares the unwrapped item by reference. On an empty list the item is never
			// unwrapped, so false is returned even for an unsupported item.
			foreach( var cdrNoteItem in _cdrNoteList)
			{
				if ((CDRNoteItem)cdrNoteItem == GetCDRNoteItem(item))
				{
					return true;
				}
			}
			return false;
		}

		public void CopyTo(ICalmelinNoteItem[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Builds a full list of fresh wrappers before returning, so later changes to the
		/// underlying list do not affect an enumeration that has already started.
		/// </summary>
		public IEnumerator<ICalmelinNoteItem> GetEnumerator()
		{
			List<ICalmelinNoteItem> list = new List<ICalmelinNoteItem>();
			foreach (CDRNoteItem cdrNoteItem in _cdrNoteList)
			{
				list.Add(DalviLioFactory.Instance.CreateOnepixNoteItem(cdrNoteItem));
			}
			return list.GetEnumerator();
		}

		public int IndexOf(ICalmelinNoteItem item)
		{
			for (int i = 0; i < _cdrNoteList.Count; i++)
			{
				if (_cdrNoteList[i] == GetCDRNoteItem(item))
				{
					return i;
				}
			}
			return -1;
		}

		public void Insert(int index, ICalmelinNoteItem item)
		{
			throw new NotSupportedException();
		}

		public bool Remove(ICalmelinNoteItem item)
		{
			// Removal goes by the position IndexOf finds, which is the first reference-equal
			// entry. A result of -1 leaves the list unchanged.
			int index = IndexOf(item);
			if(index >= 0)
			{
				_cdrNoteList.Remove(index);
				return true;
			}
			return false;
		}

		public void RemoveAt(int index)
		{
			_cdrNoteList.Remove(index);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public object GetLegacyObject()
		{
			return _cdrNoteList;
		}

		public OnepixNoteList(CDRDATALib.ICDRNoteList cdrNoteList)
		{
			_cdrNoteList = cdrNoteList;
		}

	}
}
