// Stand-in for the database behind the imaging store's COM servers (CDR Data, CDRDATALib and
// CDRDATADBLib, and DALVILIO3, GartaNo): a process-wide in-memory store of patients, studies,
// series and images, where a view set is an image of an "SR" series. Records are keyed by UID.
// A new object has the UID ""; AddNew gives it a UID, or keeps the one it took when a file was
// written for it, and saves a copy; Update saves a copy again. Queries and parent look-ups hand
// out fresh copies of what was saved, so a change to an object reaches the store only through
// AddNew, Update or Save. Image pixels are saved as DICOM Part 10 files in a folder under the temp
// directory. The DB facets (ICDRPatientDB and the rest) delete (mark, with or without the
// children) and purge (remove marked records and their files).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using Dicom;

namespace CDRDATALib
{
    internal static class Store
    {
        internal static readonly object Lock = new object();

        private static readonly Dictionary<string, CDREntity> _records = new Dictionary<string, CDREntity>();

        private static int _lastNumber;

        private static string _folder;

        // One folder per process, so that two programs running at once keep their files apart.
        internal static string Folder
        {
            get
            {
                lock (Lock)
                {
                    if (_folder == null)
                    {
                        _folder = Path.Combine(Path.GetTempPath(), "CDRData", Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
                        Directory.CreateDirectory(_folder);
                        // The records live only as long as the process, and so do their files.
                        AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(_folder, true);
                    }
                    return _folder;
                }
            }
        }

        // A DICOM UID under the UUID root 2.25 (PS3.5 B.2): a new UUID written as one decimal number.
        internal static string NewUID()
        {
            return "2.25." + new BigInteger(Guid.NewGuid().ToByteArray().Concat(new byte[] { 0 }).ToArray()).ToString(CultureInfo.InvariantCulture);
        }

        // The database number given to each saved record (PatientNumber, ImageNumber and so on).
        internal static int NextNumber()
        {
            lock (Lock)
            {
                return ++_lastNumber;
            }
        }

        internal static bool Contains(string uid)
        {
            lock (Lock)
            {
                return !string.IsNullOrEmpty(uid) && _records.ContainsKey(uid);
            }
        }

        // The saved record itself; callers change it only under Lock.
        internal static CDREntity Record(string uid)
        {
            lock (Lock)
            {
                return !string.IsNullOrEmpty(uid) && _records.TryGetValue(uid, out var record) ? record : null;
            }
        }

        // A fresh copy of what was saved under the UID, or null.
        internal static CDREntity Load(string uid)
        {
            lock (Lock)
            {
                return Record(uid)?.Copy();
            }
        }

        internal static CDREntity FindNumber(int level, int number)
        {
            lock (Lock)
            {
                return _records.Values.FirstOrDefault(r => r.Level == level && r._number == number)?.Copy();
            }
        }

        internal static void Put(CDREntity entity)
        {
            var record = entity.Copy();
            record._parent = null;
            record.Stored();
            lock (Lock)
            {
                _records[record._uid] = record;
            }
        }

        internal static List<CDREntity> Children(string uid)
        {
            lock (Lock)
            {
                return _records.Values.Where(r => r._parentUid == uid).ToList();
            }
        }

        internal static void Remove(string uid)
        {
            lock (Lock)
            {
                _records.Remove(uid);
            }
        }

        /// <summary>
        /// The saved records of one level (0 patient, 1 study, 2 series, 3 image) whose patient,
        /// study, series and image chain passes every filter given, in the order they were saved.
        /// A filter on a level below the one asked for keeps a record that has a matching record
        /// under it. Deleted records and records under them are left out.
        /// </summary>
        internal static List<CDREntity> Query(int level, string studyUids, string seriesUids, string modality, string imageUids)
        {
            var found = new List<CDREntity>();
            if (level < 0 || level > 3)
            {
                return found;
            }
            lock (Lock)
            {
                foreach (var record in _records.Values)
                {
                    // Each saved record gives one chain from its patient down to itself.
                    var chain = new CDREntity[4];
                    for (var r = record; r != null; r = r._parentUid != "" && _records.TryGetValue(r._parentUid, out var p) ? p : null)
                    {
                        chain[r.Level] = r;
                    }
                    if (chain[0] == null || chain[level] == null || chain.Any(r => r != null && r._deleted))
                    {
                        continue;
                    }
                    if (!Match(chain[1], studyUids) || !Match(chain[2], seriesUids) || !Match(chain[3], imageUids)
                        || (!string.IsNullOrEmpty(modality) && (chain[2] == null || ((CDRSeries)chain[2]).Modality != modality)))
                    {
                        continue;
                    }
                    if (!found.Contains(chain[level]))
                    {
                        found.Add(chain[level]);
                    }
                }
                return found.OrderBy(r => r._number).Select(r => r.Copy()).ToList();
            }
        }

        // An empty filter passes everything; a filter may list several UIDs separated by '\', as a
        // DICOM multiple value.
        private static bool Match(CDREntity record, string uids)
        {
            return string.IsNullOrEmpty(uids) || (record != null && uids.Split('\\').Contains(record._uid));
        }
    }

    /// <summary>
    /// What patients, studies, series and images share: the UID, the link to the parent, the
    /// database number, the deleted mark, saving and the DB facets' Delete and Purge.
    /// </summary>
    public abstract class CDREntity
    {
        internal string _uid = "";

        internal string _parentUid = "";

        internal CDREntity _parent;

        internal int _number;

        internal bool _deleted;

        internal CDREntity(CDREntity parent)
        {
            _parent = parent;
        }

        internal abstract int Level { get; }

        public string UID
        {
            get { return _uid; }
            set { _uid = value ?? ""; }
        }

        // The UID written into a file. An unsaved object without one takes a new UID as its own,
        // so that it, and the images of an unsaved series, are named as in the file.
        internal string FileUID => _uid != "" ? _uid : (_uid = Store.NewUID());

        // The parent object; one that is saved and not yet fetched is read from the store.
        internal CDREntity Parent
        {
            get
            {
                if (_parent == null && _parentUid != "")
                {
                    _parent = Store.Load(_parentUid);
                }
                return _parent;
            }
        }

        internal virtual CDREntity Copy()
        {
            return (CDREntity)MemberwiseClone();
        }

        // Called on the copy that the store keeps.
        internal virtual void Stored()
        {
        }

        // Saves a copy in the store; images write their file first.
        internal virtual bool SaveRecord()
        {
            Store.Put(this);
            return true;
        }

        // A record below a patient is saved only under a saved parent.
        private bool LinkParent()
        {
            if (Level == 0)
            {
                return true;
            }
            var parent = Parent;
            if (parent == null || !Store.Contains(parent._uid))
            {
                return false;
            }
            _parentUid = parent._uid;
            return true;
        }

        public virtual bool AddNew()
        {
            if ((_uid != "" && Store.Contains(_uid)) || !LinkParent())
            {
                return false;
            }
            if (_uid == "")
            {
                _uid = Store.NewUID();
            }
            _number = Store.NextNumber();
            return SaveRecord();
        }

        public virtual bool Update()
        {
            if (_uid == "" || !LinkParent())
            {
                return false;
            }
            if (_number == 0)
            {
                _number = Store.NextNumber();
            }
            return SaveRecord();
        }

        /// <summary>
        /// Marks the saved record deleted (or, with false, not deleted). Without recurse a record
        /// that still has children that are not deleted stays as it is.
        /// </summary>
        public bool Delete(bool bDeleteFlag, bool bRecurse)
        {
            lock (Store.Lock)
            {
                var record = Store.Record(_uid);
                if (record == null || (!bRecurse && Store.Children(_uid).Any(c => !c._deleted)))
                {
                    return false;
                }
                Mark(record, bDeleteFlag, bRecurse);
                _deleted = bDeleteFlag;
                return true;
            }
        }

        private static void Mark(CDREntity record, bool flag, bool recurse)
        {
            record._deleted = flag;
            if (recurse)
            {
                foreach (var child in Store.Children(record._uid))
                {
                    Mark(child, flag, true);
                }
            }
        }

        /// <summary>
        /// Removes a record marked deleted, with everything under it, from the store; with
        /// bDeleteImages other than 0 the image files go too.
        /// </summary>
        public bool Purge(int bDeleteImages)
        {
            lock (Store.Lock)
            {
                var record = Store.Record(_uid);
                if (record == null || !record._deleted)
                {
                    return false;
                }
                Remove(record, bDeleteImages != 0);
                return true;
            }
        }

        private static void Remove(CDREntity record, bool deleteFiles)
        {
            foreach (var child in Store.Children(record._uid))
            {
                Remove(child, deleteFiles);
            }
            Store.Remove(record._uid);
            if (deleteFiles && record is CDRImage image && File.Exists(image.ImageFileName))
            {
                File.Delete(image.ImageFileName);
            }
        }
    }

    /// <summary>
    /// One attribute in the DICOM form of a record: its tag and how its text is read from and
    /// written to the object. A field without a setter is written only.
    /// </summary>
    internal sealed class Field<T>
    {
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // The private block of the store's own attributes (creator at (0029,0010)).
        internal const ushort PrivateGroup = 0x0029;

        private readonly DicomTag _tag;

        private readonly Func<T, string> _get;

        private readonly Action<T, string> _set;

        internal Field(ushort group, ushort element, Func<T, string> get, Action<T, string> set = null)
        {
            _tag = new DicomTag(group, element);
            _get = get;
            _set = set;
        }

        internal static void Write(DicomDataset dataset, T obj, Field<T>[] fields)
        {
            dataset.AddOrUpdate(new DicomTag(PrivateGroup, 0x0010), "CDRData");
            foreach (var field in fields)
            {
                dataset.AddOrUpdate(field._tag, field._get(obj) ?? "");
            }
        }

        internal static void Read(DicomDataset dataset, T obj, Field<T>[] fields)
        {
            foreach (var field in fields)
            {
                if (field._set != null && dataset.Contains(field._tag))
                {
                    field._set(obj, dataset.GetString(field._tag));
                }
            }
        }

        // Dates go as DICOM date-times (YYYYMMDDHHMMSS.FFFFFF) and dates (YYYYMMDD).
        internal static string DateTimeText(DateTime value) => value.ToString("yyyyMMddHHmmss.ffffff", Inv);

        internal static string DateText(DateTime value) => value.ToString("yyyyMMdd", Inv);

        internal static DateTime ParseDateTime(string text)
        {
            return string.IsNullOrEmpty(text) ? default(DateTime) : DateTime.ParseExact(text, new[] { "yyyyMMddHHmmss.ffffff", "yyyyMMddHHmmss", "yyyyMMdd" }, Inv, DateTimeStyles.None);
        }

        internal static short ParseShort(string text) => string.IsNullOrEmpty(text) ? (short)0 : short.Parse(text, Inv);

        internal static int ParseInt(string text) => string.IsNullOrEmpty(text) ? 0 : int.Parse(text, Inv);
    }
}
