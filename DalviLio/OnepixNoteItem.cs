/*
 * Wraps a COM note item so that every property read or write goes straight to it, with no cached
 * copy, and GetLegacyObject hands back that same wrapped object.
 */
using System;
using CDRDATALib;

namespace DalviLio
{
	public class OnepixNoteItem : ICalmelinNoteItem
	{
		private ICDRNoteItem _cdrNoteItem = null;

		public DateTime NoteDate 
		{ 
			get 
			{
				return _cdrNoteItem.NoteDate;
			} 
			set
			{
				_cdrNoteItem.NoteDate = value;
			}
		}

		public string NoteText 
		{ 
			get 
			{
				return _cdrNoteItem.NoteText;
			} 
			set 
			{
				_cdrNoteItem.NoteText = value;
			} 
		}

		public string UserName 
		{ 
			get
			{
				return _cdrNoteItem.UserName;
			} 
			set
			{
				_cdrNoteItem.UserName = value;
			} 
		}

		public short XCoord 
		{ 
			get
			{
				return _cdrNoteItem.XCoord;
			} 
			set
			{
				_cdrNoteItem.XCoord = value;

			} 
		}

		public short YCoord 
		{ 
			get
			{
				return _cdrNoteItem.YCoord;

			} 
			set
			{
				_cdrNoteItem.YCoord = value;
			} 
		}

		public object GetLegacyObject()
		{
			return _cdrNoteItem;
		}

		/// <summary>
		/// No null check is made, so a null item only fails on the first property access.
		/// </summary>
		public OnepixNoteItem(ICDRNoteItem cdrNoteItem)
		{
			_cdrNoteItem = cdrNoteItem;
		}
	}
}
