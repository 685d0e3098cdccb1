using System;
using System.Collections;
using System.Runtime.InteropServices;
namespace CDRDATALib
{
	/// <summary>
	/// The notes of an image (ICDRImage.GetNoteList). No copy of the type library in the tree
	/// declares it and its IID is unknown, so it is a plain interface with the members callers use,
	/// shaped like ICDRChangeList.
	/// </summary>
	public interface ICDRNoteList : IEnumerable
	{
		/// <summary>
		/// The index base is set by the COM server, and this code does not fix it.
		/// </summary>
		ICDRNoteItem this[int Index] { get; set; }

		int Count { get; }

		void Add(ICDRNoteItem pItem);

		void Remove(int Index);

		void Clear();
	}

	/// <summary>
	/// One note on an image: text, author, date and the point it is pinned to. IID unknown, so a
	/// plain interface.
	/// </summary>
	public interface ICDRNoteItem
	{
		DateTime NoteDate { get; set; }

		string NoteText { get; set; }

		string UserName { get; set; }

		/// <summary>
		/// The coordinates are 16-bit, as the wrapper's comment says of the COM fields.
		/// </summary>
		short XCoord { get; set; }

		short YCoord { get; set; }
	}
}
