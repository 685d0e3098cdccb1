/*
 * Describes one note: its date, text and author name, plus a short X and Y position.
 */
using System;

namespace DalviLio {
  public interface ICalmelinNoteItem : ICDRLegacy {
    DateTime NoteDate { get; set; }

    string NoteText { get; set; }

    string UserName { get; set; }

    short XCoord { get; set; }

    short YCoord { get; set; }
  }
}
