// Stand-in for the view set and view set slot objects of the imaging store's COM servers (CDR Data,
// CDRDATALib: ICDRViewSet, ICDRViewSetItem and the coclasses CDRViewSetItem / CDRViewSetItemClass;
// DALVILIO3, GartaNo: IOnepixViewSet / ICalmelinViewSet and the slot coclasses CalmelinViewSetItem /
// OnepixViewSetItem). A view set is an image record of an "SR" series in the in-memory store of
// Store.cs, holding its slots (1-based) and the UIDs of the series it shows (0-based). A slot holds
// its geometry, its teeth (1-based) and the images mounted in it (0-based); the legacy ImageUID /
// SeriesUID of a slot are those of its active image. ExportDicom / ImportDicom write and read one
// DICOM Part 10 file through stubs/Dicom: the patient, study and series, the view set's attributes
// and, per slot, its attributes, teeth and the UIDs of its images (the images themselves travel as
// their own files, see ExportDicomImage).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dicom;
using GartaNo;

namespace CDRDATALib
{
    public class CDRViewSet : CDRImage, IOnepixViewSet, ICDRViewSet
    {
        private const string BasicTextSRStorage = "1.2.840.10008.5.1.4.1.1.88.11";

        private static readonly DicomTag ItemCount = new DicomTag(Field<CDRViewSet>.PrivateGroup, 0x108A);

        private static readonly Field<CDRViewSet>[] Fields =
        {
            new Field<CDRViewSet>(0x0008, 0x0016, v => v.ClassUID != "" ? v.ClassUID : BasicTextSRStorage, (v, s) => v.ClassUID = s),
            new Field<CDRViewSet>(0x0008, 0x0018, v => v.UID, (v, s) => v.UID = s),
            new Field<CDRViewSet>(0x0008, 0x0023, v => Field<CDRViewSet>.DateText(v.Date)),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1081, v => v.ViewName, (v, s) => v.ViewName = s),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1082, v => v.Mode.ToString(Field<CDRViewSet>.Inv), (v, s) => v.Mode = Field<CDRViewSet>.ParseInt(s)),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1083, v => v.Type.ToString(Field<CDRViewSet>.Inv), (v, s) => v.Type = Field<CDRViewSet>.ParseInt(s)),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1084, v => v.Modality, (v, s) => v.Modality = s),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1085, v => v.TemplateUUID, (v, s) => v.TemplateUUID = s),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1086, v => Field<CDRViewSet>.DateTimeText(v.Date), (v, s) => v.Date = Field<CDRViewSet>.ParseDateTime(s)),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1087, v => v.Width.ToString(Field<CDRViewSet>.Inv), (v, s) => v.Width = Field<CDRViewSet>.ParseInt(s)),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1088, v => v.Height.ToString(Field<CDRViewSet>.Inv), (v, s) => v.Height = Field<CDRViewSet>.ParseInt(s)),
            new Field<CDRViewSet>(Field<CDRViewSet>.PrivateGroup, 0x1089, v => string.Join("\\", v._seriesUids), (v, s) => v._seriesUids = CalmelinViewSetItem.Split(s, s == "" ? 0 : -1)),
        };

        internal List<CalmelinViewSetItem> _items = new List<CalmelinViewSetItem>();

        internal List<string> _seriesUids = new List<string>();

        internal CDRViewSet(CDREntity series) : base(series)
        {
        }

        public string ViewName { get; set; } = "";

        public int Mode { get; set; }

        public int Type { get; set; }

        public string Modality { get; set; } = "";

        public string TemplateUUID { get; set; } = "";

        public DateTime Date { get; set; } = DateTime.Now;

        public string ViewSetFileName => _fileName;

        // Mono binds every interface slot, the vtable gap placeholders of Interop's copy included.
        public virtual void _VtblGap1_4() { }

        #region Slots and series

        public int Count => _items.Count;

        public ICalmelinViewSetItem this[int Index]
        {
            get { return _items[Index - 1]; }
            set { _items[Index - 1] = (CalmelinViewSetItem)value; }
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)_items).GetEnumerator();
        }

        public void Add(ICalmelinViewSetItem pItem)
        {
            _items.Add((CalmelinViewSetItem)pItem);
        }

        public void Remove(int Index)
        {
            _items.RemoveAt(Index - 1);
        }

        public int SeriesCount => _seriesUids.Count;

        public string GetSeriesUID(short idx)
        {
            return _seriesUids[idx];
        }

        public void AddSeriesUID(string SeriesUID)
        {
            if (!_seriesUids.Contains(SeriesUID))
            {
                _seriesUids.Add(SeriesUID);
            }
        }

        public void RemoveSeriesUID(string SeriesUID)
        {
            _seriesUids.Remove(SeriesUID);
        }

        #endregion Slots and series

        internal override CDREntity Copy()
        {
            var copy = (CDRViewSet)base.Copy();
            copy._items = _items.Select(i => i.Copy()).ToList();
            copy._seriesUids = _seriesUids.ToList();
            return copy;
        }

        // Copies the view set's attributes, UID, slots and series UIDs; its series stays.
        public void CopyFrom(ICalmelinViewSet pViewSet)
        {
            var viewSet = (CDRViewSet)pViewSet;
            UID = viewSet.UID;
            ViewName = viewSet.ViewName;
            Mode = viewSet.Mode;
            Type = viewSet.Type;
            Modality = viewSet.Modality;
            TemplateUUID = viewSet.TemplateUUID;
            Date = viewSet.Date;
            Width = viewSet.Width;
            Height = viewSet.Height;
            _items = viewSet._items.Select(i => i.Copy()).ToList();
            _seriesUids = viewSet._seriesUids.ToList();
        }

        /// <summary>
        /// Saves the view set, and first its series when that is not saved. The first view set
        /// saved in a study becomes the study's view set (ViewSetUID and ViewSetNumber).
        /// </summary>
        public bool Save()
        {
            var series = Parent as CDRSeries;
            if (series != null && !Store.Contains(series.UID) && !(series.UID == "" ? series.AddNew() : series.Update()))
            {
                return false;
            }
            bool isNew = !Store.Contains(UID);
            if (!(UID == "" ? AddNew() : Update()))
            {
                return false;
            }
            if (isNew && series?.Parent is CDRStudy study && study.ViewSetUID == "")
            {
                study.ViewSetUID = UID;
                study.ViewSetNumber = _number;
                study.Update();
            }
            return true;
        }

        internal override DicomDataset ToDataset()
        {
            var dataset = new DicomDataset();
            CDRSeries.WriteChain(dataset, this);
            Field<CDRViewSet>.Write(dataset, this, Fields);
            dataset.AddOrUpdate(DicomTag.SOPInstanceUID, FileUID);
            dataset.AddOrUpdate(ItemCount, _items.Count.ToString(Field<CDRViewSet>.Inv));
            for (int i = 0; i < _items.Count; i++)
            {
                Field<CalmelinViewSetItem>.Write(dataset, _items[i], CalmelinViewSetItem.Fields(i));
            }
            return dataset;
        }

        internal override void FromDataset(DicomDataset dataset)
        {
            Field<CDRViewSet>.Read(dataset, this, Fields);
            int count = dataset.Contains(ItemCount) ? Field<CDRViewSet>.ParseInt(dataset.GetString(ItemCount)) : 0;
            _items = new List<CalmelinViewSetItem>();
            for (int i = 0; i < count; i++)
            {
                var item = new CalmelinViewSetItem();
                Field<CalmelinViewSetItem>.Read(dataset, item, CalmelinViewSetItem.Fields(i));
                _items.Add(item);
            }
            CDRSeries.ReadChain(dataset, this);
        }

        public bool ExportDicom(string FileName)
        {
            try
            {
                new DicomFile(ToDataset()).Save(FileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ImportDicom(string FileName)
        {
            try
            {
                FromDataset(DicomFile.Open(FileName).Dataset);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    // The legacy slot coclass; every slot of the stand-in is one class (GartaNo.CalmelinViewSetItem).
    public class CDRViewSetItem : CalmelinViewSetItem
    {
    }

    public class CDRViewSetItemClass : CDRViewSetItem
    {
    }
}

namespace GartaNo
{
    public class CalmelinViewSetItem : IOnepixViewSetItem, CDRDATALib.ICDRViewSetItem
    {
        internal List<string> _images = new List<string>();

        internal List<string> _imageSeries = new List<string>();

        internal List<short> _teeth = new List<short>();

        public short Number { get; set; }

        public short Order { get; set; }

        public short Type { get; set; }

        public short Orientation { get; set; }

        public short ViewRectLeft { get; set; }

        public short ViewRectTop { get; set; }

        public short ViewRectWidth { get; set; }

        public short ViewRectHeight { get; set; }

        public short CaptionHeight { get; set; }

        public int Source { get; set; }

        public string Description { get; set; } = "";

        // Mono binds every interface slot, the vtable gap placeholders of Interop's copy included.
        public virtual void _VtblGap1_4() { }

        #region Teeth

        public int Count => _teeth.Count;

        public short this[int Index] => _teeth[Index - 1];

        public void AddTooth(short pItem)
        {
            _teeth.Add(pItem);
        }

        public void ClearTeeth()
        {
            _teeth.Clear();
        }

        #endregion Teeth

        #region Images

        public short ImageCount => (short)_images.Count;

        public short ActiveImageIndex { get; set; }

        public void AddImage(string ImageUID, string SeriesUID)
        {
            _images.Add(ImageUID ?? "");
            _imageSeries.Add(SeriesUID ?? "");
            ActiveImageIndex = (short)(_images.Count - 1);
        }

        // Takes the image out of the slot; the active image stays the same where it can.
        public void UnmountImage(string ImageUID)
        {
            int index = _images.IndexOf(ImageUID);
            if (index < 0)
            {
                return;
            }
            _images.RemoveAt(index);
            _imageSeries.RemoveAt(index);
            if (ActiveImageIndex > index || ActiveImageIndex >= _images.Count)
            {
                ActiveImageIndex = (short)Math.Max(0, ActiveImageIndex - 1);
            }
        }

        public string GetImageUID(short idx)
        {
            return _images[idx];
        }

        public string GetSeriesUID(short idx)
        {
            return _imageSeries[idx];
        }

        // The legacy slot holds one image, the active one; "" takes every image out.
        public string ImageUID
        {
            get { return _images.Count > 0 ? _images[ActiveImageIndex] : ""; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _images.Clear();
                    _imageSeries.Clear();
                    ActiveImageIndex = 0;
                }
                else if (_images.Count > 0)
                {
                    _images[ActiveImageIndex] = value;
                }
                else
                {
                    AddImage(value, "");
                }
            }
        }

        public string SeriesUID
        {
            get { return _images.Count > 0 ? _imageSeries[ActiveImageIndex] : ""; }
            set
            {
                if (_images.Count > 0)
                {
                    _imageSeries[ActiveImageIndex] = value ?? "";
                }
            }
        }

        #endregion Images

        internal CalmelinViewSetItem Copy()
        {
            var copy = (CalmelinViewSetItem)MemberwiseClone();
            copy._images = _images.ToList();
            copy._imageSeries = _imageSeries.ToList();
            copy._teeth = _teeth.ToList();
            return copy;
        }

        // A '\'-separated list of the view set file; the count tells "" (no value) from one "".
        internal static List<string> Split(string text, int count)
        {
            return count == 0 ? new List<string>() : text.Split('\\').ToList();
        }

        // The attributes of slot index in the view set file: 16 private elements from
        // (0029,2000) + 16 * index.
        internal static CDRDATALib.Field<CalmelinViewSetItem>[] Fields(int index)
        {
            var inv = CDRDATALib.Field<CalmelinViewSetItem>.Inv;
            CDRDATALib.Field<CalmelinViewSetItem> F(int n, Func<CalmelinViewSetItem, string> get, Action<CalmelinViewSetItem, string> set) =>
                new CDRDATALib.Field<CalmelinViewSetItem>(CDRDATALib.Field<CalmelinViewSetItem>.PrivateGroup, (ushort)(0x2000 + 16 * index + n), get, set);
            short S(string text) => CDRDATALib.Field<CalmelinViewSetItem>.ParseShort(text);
            return new[]
            {
                F(0, i => i.Number.ToString(inv), (i, v) => i.Number = S(v)),
                F(1, i => i.Order.ToString(inv), (i, v) => i.Order = S(v)),
                F(2, i => i.Type.ToString(inv), (i, v) => i.Type = S(v)),
                F(3, i => i.Orientation.ToString(inv), (i, v) => i.Orientation = S(v)),
                F(4, i => i.ViewRectLeft.ToString(inv), (i, v) => i.ViewRectLeft = S(v)),
                F(5, i => i.ViewRectTop.ToString(inv), (i, v) => i.ViewRectTop = S(v)),
                F(6, i => i.ViewRectWidth.ToString(inv), (i, v) => i.ViewRectWidth = S(v)),
                F(7, i => i.ViewRectHeight.ToString(inv), (i, v) => i.ViewRectHeight = S(v)),
                F(8, i => i.CaptionHeight.ToString(inv), (i, v) => i.CaptionHeight = S(v)),
                F(9, i => i.Source.ToString(inv), (i, v) => i.Source = CDRDATALib.Field<CalmelinViewSetItem>.ParseInt(v)),
                F(10, i => i.Description, (i, v) => i.Description = v),
                F(11, i => string.Join("\\", i._teeth.Select(t => t.ToString(inv))), (i, v) => i._teeth = Split(v, v == "" ? 0 : -1).Select(S).ToList()),
                F(12, i => i._images.Count.ToString(inv), (i, v) => i._images = Enumerable.Repeat("", CDRDATALib.Field<CalmelinViewSetItem>.ParseInt(v)).ToList()),
                F(13, i => string.Join("\\", i._images), (i, v) => i._images = Split(v, i._images.Count)),
                F(14, i => string.Join("\\", i._imageSeries), (i, v) => i._imageSeries = Split(v, i._images.Count)),
                F(15, i => i.ActiveImageIndex.ToString(inv), (i, v) => i.ActiveImageIndex = S(v)),
            };
        }
    }

    public class OnepixViewSetItem : CalmelinViewSetItem
    {
    }
}
