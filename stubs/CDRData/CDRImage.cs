// Stand-in for the image object of the imaging store's COM servers (CDR Data, CDRDATALib:
// ICDRImage, ICDRImage2, ICDRImage3, with the CDRDATADBLib facet ICDRImageDB, and DALVILIO3,
// GartaNo: IOnepixImage / ICalmelinImage): a record of the in-memory store of Store.cs with its
// attributes and row-major pixels (PutPixelsSingleDim / GetPixelsSingleDim keep the width and the
// bits per pixel of the buffer). A saved image keeps its pixels in a DICOM Part 10 file
// (ImageFileName), which LoadImageData reads and FreePixelData lets go; ExportDicomImage and
// ImportDicomImage write and read the same DICOM form, pixels and attributes, through stubs/Dicom.
// The file is always written uncompressed; Compression is kept as an attribute.
using System;
using System.IO;
using System.Reflection;
using CDRDATADBLib;
using Dicom;

namespace CDRDATALib
{
    public class CDRImage : CDREntity, GartaNo.ICalmelinImage, ICDRImageDB
    {
        private const string SecondaryCaptureImageStorage = "1.2.840.10008.5.1.4.1.1.7";

        private static readonly Field<CDRImage>[] Fields =
        {
            new Field<CDRImage>(0x0008, 0x0016, i => i.ClassUID != "" ? i.ClassUID : SecondaryCaptureImageStorage, (i, v) => i.ClassUID = v),
            new Field<CDRImage>(0x0008, 0x0018, i => i.UID, (i, v) => i.UID = v),
            new Field<CDRImage>(0x0020, 0x0013, i => i.Number.ToString(Field<CDRImage>.Inv), (i, v) => i.Number = Field<CDRImage>.ParseShort(v)),
            new Field<CDRImage>(0x0008, 0x0008, i => i.ImageType, (i, v) => i.ImageType = v),
            new Field<CDRImage>(0x0008, 0x0023, i => Field<CDRImage>.DateText(i.ImageDate)),
            new Field<CDRImage>(0x0008, 0x002A, i => Field<CDRImage>.DateTimeText(i.AcqDate), (i, v) => i.AcqDate = Field<CDRImage>.ParseDateTime(v)),
            new Field<CDRImage>(0x0020, 0x4000, i => i.Comments, (i, v) => i.Comments = v),
            new Field<CDRImage>(0x0020, 0x0062, i => i.Laterality, (i, v) => i.Laterality = v),
            new Field<CDRImage>(0x0028, 0x0004, i => i.Photometric.ToString().Replace("PHOTO_REP_", "").Replace("PALETTE_COLOR", "PALETTE COLOR"),
                (i, v) => i.Photometric = Enum.TryParse("PHOTO_REP_" + v.Replace(' ', '_'), out PHOTOMETRIC_REPRESENTATION p) ? p : PHOTOMETRIC_REPRESENTATION.PHOTO_REP_UNDEFINED),
            new Field<CDRImage>(0x0028, 0x1050, i => i._lut.WindowCenter.ToString(Field<CDRImage>.Inv), (i, v) => i._lut.WindowCenter = Field<CDRImage>.ParseInt(v)),
            new Field<CDRImage>(0x0028, 0x1051, i => i._lut.WindowWidth.ToString(Field<CDRImage>.Inv), (i, v) => i._lut.WindowWidth = Field<CDRImage>.ParseInt(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1031, i => Field<CDRImage>.DateTimeText(i.ImageDate), (i, v) => i.ImageDate = Field<CDRImage>.ParseDateTime(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1032, i => Field<CDRImage>.DateTimeText(i.ModifiedDate), (i, v) => i.ModifiedDate = Field<CDRImage>.ParseDateTime(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1033, i => i.Depth.ToString(Field<CDRImage>.Inv), (i, v) => i.Depth = Field<CDRImage>.ParseInt(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1034, i => i.Rotation.ToString(Field<CDRImage>.Inv), (i, v) => i.Rotation = Field<CDRImage>.ParseShort(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1035, i => i.HorizontalFlip ? "1" : "0", (i, v) => i.HorizontalFlip = v == "1"),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1036, i => i.AnatomicRegion, (i, v) => i.AnatomicRegion = v),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1037, i => i.AnatomicRegionMod, (i, v) => i.AnatomicRegionMod = v),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1038, i => i.AnatomicStructure, (i, v) => i.AnatomicStructure = v),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1039, i => i.AnatomicStructureMod, (i, v) => i.AnatomicStructureMod = v),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x103A, i => i.SensorType, (i, v) => i.SensorType = v),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x103B, i => i.SensorMode, (i, v) => i.SensorMode = v),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x103C, i => i.SensorNumber, (i, v) => i.SensorNumber = v),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x103D, i => i.ImageSource.ToString(Field<CDRImage>.Inv), (i, v) => i.ImageSource = Field<CDRImage>.ParseInt(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x103E, i => i.MicronsPerPixel.ToString(Field<CDRImage>.Inv), (i, v) => i.MicronsPerPixel = Field<CDRImage>.ParseShort(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x103F, i => i.MicronsPerPixelCal.ToString(Field<CDRImage>.Inv), (i, v) => i.MicronsPerPixelCal = Field<CDRImage>.ParseShort(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1040, i => ((int)i.Compression).ToString(Field<CDRImage>.Inv), (i, v) => i.Compression = (DICOM_COMPRESSION)Field<CDRImage>.ParseInt(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1041, i => i.SourceUUID, (i, v) => i.SourceUUID = v),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1042, i => i._pixelBits.ToString(Field<CDRImage>.Inv), (i, v) => i._pixelBits = Field<CDRImage>.ParseShort(v)),
            new Field<CDRImage>(Field<CDRImage>.PrivateGroup, 0x1043, i => i._lut.UseLUT ? "1" : "0", (i, v) => i._lut.UseLUT = v == "1"),
        };

        private static readonly DicomTag PlanarConfiguration = new DicomTag(0x0028, 0x0006);

        internal byte[] _pixels;

        // Bits per pixel of the buffer given to PutPixelsSingleDim (8, 16, 24...).
        internal short _pixelBits;

        internal string _fileName = "";

        internal CDRNoteList _notes = new CDRNoteList();

        internal CDRChangeList _changes = new CDRChangeList();

        internal CDRImageThumb _thumb = new CDRImageThumb();

        internal CDRImageLUTClass _lut = new CDRImageLUTClass();

        internal CDRImage(CDREntity series) : base(series)
        {
        }

        internal override int Level => 3;

        #region Attributes

        public short Number { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Depth { get; set; }

        public DateTime ImageDate { get; set; } = DateTime.Now;

        public DateTime AcqDate { get; set; } = DateTime.Now;

        public DateTime ModifiedDate { get; set; } = DateTime.Now;

        public short Rotation { get; set; }

        public bool HorizontalFlip { get; set; }

        public string Laterality { get; set; } = "";

        public string AnatomicRegion { get; set; } = "";

        public string AnatomicRegionMod { get; set; } = "";

        public string AnatomicStructure { get; set; } = "";

        public string AnatomicStructureMod { get; set; } = "";

        public string Comments { get; set; } = "";

        public string ClassUID { get; set; } = "";

        public string ImageType { get; set; } = "";

        public int ImageSource { get; set; }

        public string SensorType { get; set; } = "";

        public string SensorMode { get; set; } = "";

        public string SensorNumber { get; set; } = "";

        public short MicronsPerPixel { get; set; }

        public short MicronsPerPixelCal { get; set; }

        public short SamplesPerPixel { get; set; } = 1;

        public PHOTOMETRIC_REPRESENTATION Photometric { get; set; } = PHOTOMETRIC_REPRESENTATION.PHOTO_REP_MONOCHROME2;

        public short BitsAlloc { get; set; }

        public short BitsStored { get; set; }

        public short HighBit { get; set; }

        public short PixelRep { get; set; }

        public short PlanarConfig { get; set; }

        public DICOM_COMPRESSION Compression { get; set; }

        public string SourceUUID { get; set; } = "";

        public string ImageFileName => _fileName;

        public int ImageSize => _pixels?.Length ?? 0;

        public int NoteCount => _notes.Count;

        public int ImageNumber
        {
            get { return _number; }
            set { _number = value; }
        }

        #endregion Attributes

        public ICDRSeries GetSeries()
        {
            return (ICDRSeries)Parent;
        }

        public ICDRNoteList GetNoteList()
        {
            return _notes;
        }

        public ICDRChangeList GetChangeList()
        {
            return _changes;
        }

        public CDRImageLUT GetImageLUT()
        {
            return _lut;
        }

        public bool Delete(bool Flag)
        {
            return Delete(Flag, false);
        }

        // Mono binds every interface slot, the vtable gap placeholders of Interop's copy included.
        public virtual void _VtblGap1_5() { }
        public virtual void _VtblGap2_5() { }
        public virtual void _VtblGap4_2() { }
        public virtual void _VtblGap5_10() { }
        public virtual void _VtblGap7_2() { }
        public virtual void _VtblGap8_1() { }
        public virtual void _VtblGap9_1() { }
        public virtual void _VtblGap10_5() { }
        public virtual void _VtblGap11_2() { }

        #region Pixels

        public void PutPixelsSingleDim(int Width, short bitDepth, ref object pVar)
        {
            var data = pVar as byte[];
            if (data == null)
            {
                var array = (Array)pVar;
                data = new byte[Buffer.ByteLength(array)];
                Buffer.BlockCopy(array, 0, data, 0, data.Length);
            }
            _pixels = (byte[])data.Clone();
            _pixelBits = bitDepth;
            this.Width = Width;
            int rowBytes = Width * ((bitDepth + 7) / 8);
            Height = rowBytes > 0 ? data.Length / rowBytes : 0;
        }

        public object GetPixelsSingleDim(out int pWidth, out short pBitDepth)
        {
            pWidth = Width;
            pBitDepth = _pixelBits;
            return _pixels;
        }

        public bool IsLoaded()
        {
            return _pixels != null;
        }

        public bool LoadImageData()
        {
            if (_pixels != null)
            {
                return true;
            }
            if (!File.Exists(_fileName))
            {
                return false;
            }
            var dataset = DicomFile.Open(_fileName).Dataset;
            if (!dataset.Contains(DicomTag.PixelData))
            {
                return false;
            }
            ReadPixels(dataset);
            return true;
        }

        public void FreePixelData()
        {
            _pixels = null;
        }

        private void ReadPixels(DicomDataset dataset)
        {
            Width = dataset.GetValue<int>(DicomTag.Columns);
            Height = dataset.GetValue<int>(DicomTag.Rows);
            if (_pixelBits == 0)
            {
                _pixelBits = (short)(dataset.GetValue<int>(DicomTag.BitsAllocated) * dataset.GetValue<int>(DicomTag.SamplesPerPixel));
            }
            var data = dataset.GetValue<byte[]>(DicomTag.PixelData);
            // The file pads an odd length with one byte.
            Array.Resize(ref data, Math.Min(data.Length, Width * Height * ((_pixelBits + 7) / 8)));
            _pixels = data;
        }

        #endregion Pixels

        #region Thumbnail

        public ICDRImageThumb GetImageThumb()
        {
            return _thumb;
        }

        // Fetches the thumbnail saved with the image; true when there is one.
        public bool LoadImageThumb()
        {
            var record = Store.Record(_uid) as CDRImage;
            if (record != null)
            {
                _thumb = record._thumb.Copy();
            }
            return _thumb.IsValid();
        }

        // Saves the thumbnail with the saved image at once.
        public bool SaveImageThumb()
        {
            lock (Store.Lock)
            {
                var record = Store.Record(_uid) as CDRImage;
                if (record == null)
                {
                    return false;
                }
                record._thumb = _thumb.Copy();
                return true;
            }
        }

        #endregion Thumbnail

        #region Copy, save and DICOM

        internal override CDREntity Copy()
        {
            var copy = (CDRImage)base.Copy();
            copy._notes = _notes.Copy();
            copy._changes = _changes.Copy();
            copy._thumb = _thumb.Copy();
            copy._lut = _lut.Copy();
            return copy;
        }

        internal override void Stored()
        {
            _pixels = null;
        }

        // Copies the attributes and the pixels of another image (or of a blank one), leaving the
        // UID, the series, the database number and the file of this one.
        private void CopyFields(CDRImage source)
        {
            var keep = (_uid, _parent, _parentUid, _number, _deleted, _fileName);
            foreach (var field in typeof(CDRImage).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                field.SetValue(this, field.GetValue(source));
            }
            (_uid, _parent, _parentUid, _number, _deleted, _fileName) = keep;
            _pixels = (byte[])source._pixels?.Clone();
            _notes = source._notes.Copy();
            _changes = source._changes.Copy();
            _thumb = source._thumb.Copy();
            _lut = source._lut.Copy();
        }

        // Copies the attributes, the UID and the pixels of the image; the series stays.
        public void CopyFrom(ICDRImage pImage, int Style)
        {
            CopyFields((CDRImage)pImage);
            UID = pImage.UID;
        }

        // Puts every attribute and the pixels back to those of a new image.
        public void Clear()
        {
            CopyFields(new CDRImage(null));
        }

        // Writes the image file under the store's folder, with the saved pixels when none are loaded.
        internal override bool SaveRecord()
        {
            bool loaded = LoadImageData();
            try
            {
                string fileName = Path.Combine(Store.Folder, _uid + ".dcm");
                new DicomFile(ToDataset()).Save(fileName);
                _fileName = fileName;
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                if (!loaded)
                {
                    _pixels = null;
                }
            }
            return base.SaveRecord();
        }

        internal virtual DicomDataset ToDataset()
        {
            var dataset = new DicomDataset();
            CDRSeries.WriteChain(dataset, this);
            Field<CDRImage>.Write(dataset, this, Fields);
            dataset.AddOrUpdate(DicomTag.SOPInstanceUID, FileUID);
            dataset.AddOrUpdate(DicomTag.SamplesPerPixel, (ushort)SamplesPerPixel);
            dataset.AddOrUpdate(DicomTag.Rows, (ushort)Height);
            dataset.AddOrUpdate(DicomTag.Columns, (ushort)Width);
            dataset.AddOrUpdate(DicomTag.BitsAllocated, (ushort)BitsAlloc);
            dataset.AddOrUpdate(DicomTag.BitsStored, (ushort)BitsStored);
            dataset.AddOrUpdate(DicomTag.HighBit, (ushort)HighBit);
            dataset.AddOrUpdate(DicomTag.PixelRepresentation, (ushort)PixelRep);
            dataset.AddOrUpdate(PlanarConfiguration, (ushort)PlanarConfig);
            if (_pixels != null)
            {
                dataset.AddOrUpdate(DicomTag.PixelData, _pixels);
            }
            return dataset;
        }

        internal virtual void FromDataset(DicomDataset dataset)
        {
            _pixelBits = 0;
            Field<CDRImage>.Read(dataset, this, Fields);
            SamplesPerPixel = dataset.GetValue<short>(DicomTag.SamplesPerPixel);
            BitsAlloc = dataset.GetValue<short>(DicomTag.BitsAllocated);
            BitsStored = dataset.GetValue<short>(DicomTag.BitsStored);
            HighBit = dataset.GetValue<short>(DicomTag.HighBit);
            PixelRep = dataset.GetValue<short>(DicomTag.PixelRepresentation);
            PlanarConfig = dataset.Contains(PlanarConfiguration) ? dataset.GetValue<short>(PlanarConfiguration) : (short)0;
            _pixels = null;
            if (dataset.Contains(DicomTag.PixelData))
            {
                ReadPixels(dataset);
            }
            CDRSeries.ReadChain(dataset, this);
        }

        // Writes the image, pixels and attributes, as a DICOM file; an image without pixels is not
        // written.
        public bool ExportDicomImage(string FileName)
        {
            try
            {
                if (!LoadImageData())
                {
                    return false;
                }
                new DicomFile(ToDataset()).Save(FileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Takes the pixels and the attributes, UID included, of a DICOM file.
        public bool ImportDicomImage(string FileName)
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

        #endregion Copy, save and DICOM
    }
}
