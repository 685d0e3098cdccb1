/*
 * Decodes raw byte blocks into fixed-layout parameter structs, defines operation codes, and adapts
 * legacy CDRDATALib view sets and their items to the ICalmelinViewSet and ICalmelinViewSetItem
 * interfaces. CDRViewSet wraps each legacy item once, at construction, through DalviLioFactory,
 * and points each wrapper back at itself through ViewSet. Most properties read and write straight
 * through to the legacy objects. Sizes, unsupported setters and unsupported operations return
 * constants or throw. Saving checks the study lock first and then runs the legacy Save on the
 * thread pool; export also runs on the pool and rethrows any failure after the await.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DalviLio.Exceptions;
using System.Windows.Media;
using System.Windows;

namespace DalviLio
{
    internal class CDRImageData
    {
        /// <summary>
        /// Declares the GDI DeleteObject call, which releases a GDI handle and returns false when
        /// it cannot.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Copies Marshal.SizeOf bytes from the start of arr into a temporary unmanaged buffer and
        /// reads the struct back with the layout declared below; the four sibling helpers follow
        /// the same steps. For this struct, three doubles give a 24-byte block.
        /// </summary>
        internal static CALMELIN_FILTER_AUTOLEVELS_DATA fromAutolevelsFilterBytes(byte[] arr)
        {
            var data = new CALMELIN_FILTER_AUTOLEVELS_DATA();
            int size = Marshal.SizeOf(data);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            // arr must hold at least size bytes or Marshal.Copy throws; any bytes past size are
            // ignored.
            Marshal.Copy(arr, 0, buffer, size);
            data = (CALMELIN_FILTER_AUTOLEVELS_DATA)Marshal.PtrToStructure(buffer, data.GetType());
            Marshal.FreeHGlobal(buffer);
            return data;
        }

        /// <summary>
        /// With Pack = 4 the doubles align to 4 rather than 8, so the int sits at offset 0 and the
        /// doubles at 4, 12 and 20, and 28 bytes are read.
        /// </summary>
        internal static CALMELIN_FILTER_UNSHARPMASK_DATA fromUnsharpMaskFilterBytes(byte[] arr)
        {
            var data = new CALMELIN_FILTER_UNSHARPMASK_DATA();
            int size = Marshal.SizeOf(data);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(arr, 0, buffer, size);
            data = (CALMELIN_FILTER_UNSHARPMASK_DATA)Marshal.PtrToStructure(buffer, data.GetType());
            Marshal.FreeHGlobal(buffer);
            return data;
        }

        /// <summary>
        /// A single int, so only the first 4 bytes of arr are read.
        /// </summary>
        internal static CALMELIN_FILTER_MEDIAN_DATA fromMedianFilterBytes(byte[] arr)
        {
            var data = new CALMELIN_FILTER_MEDIAN_DATA();
            int size = Marshal.SizeOf(data);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(arr, 0, buffer, size);
            data = (CALMELIN_FILTER_MEDIAN_DATA)Marshal.PtrToStructure(buffer, data.GetType());
            Marshal.FreeHGlobal(buffer);
            return data;
        }

        /// <summary>
        /// Same 24-byte layout of three doubles as the autolevels block, decoded the same way.
        /// </summary>
        internal static CALMELIN_FILTER_HISTOGRAM_DATA fromHistogramFilterBytes(byte[] arr)
        {
            var data = new CALMELIN_FILTER_HISTOGRAM_DATA();
            int size = Marshal.SizeOf(data);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(arr, 0, buffer, size);
            data = (CALMELIN_FILTER_HISTOGRAM_DATA)Marshal.PtrToStructure(buffer, data.GetType());
            Marshal.FreeHGlobal(buffer);
            return data;
        }

        /// <summary>
        /// Two shorts at offsets 0 and 2, ints at 4 and 8, and the bool marshalled by default as a
        /// 4-byte BOOL at 12, so 16 bytes are read.
        /// </summary>
        internal static CDR_CONTRAST_BRIGHTNESS_DATA fromContrastBrightnessBytes(byte[] arr)
        {
            var data = new CDR_CONTRAST_BRIGHTNESS_DATA();
            int size = Marshal.SizeOf(data);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(arr, 0, buffer, size);
            data = (CDR_CONTRAST_BRIGHTNESS_DATA)Marshal.PtrToStructure(buffer, data.GetType());
            Marshal.FreeHGlobal(buffer);
            return data;
        }

        #region Contrast structs

        /// <summary>
        /// Same field layout as CDR_CONTRAST_BRIGHTNESS_DATA, but with private fields and an
        /// explicit 4-byte Bool mapping. That mapping matches the default for bool fields in a
        /// marshalled struct, so both structs occupy 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct CONTRAST_BRIGHTNESS_DATA
        {
            private short lowThresh;
            private short highThresh;
            private int cpos;
            private int bpos;
            [MarshalAs(UnmanagedType.Bool)]
            private bool reset;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct CDR_CONTRAST_BRIGHTNESS_DATA
        {
            public short lowThresh;
            public short highThresh;
            public int cpos;
            public int bpos;
            public bool reset;
        }

        /// <summary>
        /// A single ushort, so the block is 2 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct MAX_CONTRAST_DATA
        {
            private ushort thresh;
        }

        /// <summary>
        /// Two ints followed by a 4-byte BOOL, 12 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct CALMELIN_WINDOW_WIDTH_CENTER_DATA
        {
            public int windowWidth;
            public int windowCenter;
            public bool reset;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct CALMELIN_FILTER_UNSHARPMASK_DATA
        {
            public int radius;
            public double weight;
            public double thresh;
            public double sigma;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct CALMELIN_FILTER_MEDIAN_DATA
        {
            public int radius;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct CALMELIN_FILTER_HISTOGRAM_DATA
        {
            public double lowThresh;
            public double highThresh;
            public double gamma;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct CALMELIN_FILTER_AUTOLEVELS_DATA
        {
            public double lowThresh;
            public double highThresh;
            public double gamma;
        }

        /// <summary>
        /// A single ulong, 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct EQUALIZE_DATA
        {
            private ulong thresh;
        }

        /// <summary>
        /// Each bool flag pairs with the parameter block of the same name; the nested structs are
        /// laid out inline, in field order, after the two 4-byte flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct APPLY_CONTRAST_DATA
        {
            [MarshalAs(UnmanagedType.Bool)]
            private bool contrast_brightness;
            [MarshalAs(UnmanagedType.Bool)]
            private bool max_contrast;
            private CONTRAST_BRIGHTNESS_DATA contrast_brightness_data;
            private MAX_CONTRAST_DATA max_contrast_data;
        }

        /// <summary>
        /// The 4-byte flag is followed by the inline 12-byte window block, 16 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        internal struct APPLY_WINDOW_LEVEL_DATA
        {
            [MarshalAs(UnmanagedType.Bool)]
            private bool window_level;
            private CALMELIN_WINDOW_WIDTH_CENTER_DATA window_level_data;
        }

        #endregion Contrast structs

        /// <summary>
        /// Values are explicit and grouped by tens per family of actions, so adding or reordering
        /// members leaves existing codes unchanged. The filter codes from 1000 share names with the
        /// four CALMELIN_FILTER_* blocks above.
        /// </summary>
        internal enum CDR_PROCESS_OP
        {
            POSITIVE_OP = 11,            //Positive
            SHARPEN_OP = 12,             //Sharpen
            SPOT_REMOVE_OP = 13,         //Spot remove
            EQUALIZE_OP = 14,
            EMBOSS_OP = 15,              //Emboss

            REORIENT_NORMAL_OP = 20,     //Reorient Normal
            FLIP_LEFT_RIGHT_OP = 21,     //Flip Left/Right
            FLIP_UP_DOWN_OP = 22,        //Flip Up/Down
            ROTATE_180_OP = 23,          //Rotate 180
            ROTATE_270_OP = 24,          //Rotate 270
            ROTATE_90_OP = 25,           //Rotate 90

            CONTRAST_BRIGHTNESS_OP = 30, //Contrast/Brightness
            MAX_CONTRAST_OP = 31,        //Max Contrast
            CONTRAST_BRIGHTNESS_NORMAL_OP = 32,  //Contrast/Brightness Normal
            WINDOW_WIDTH_CENTER_OP = 35, //Window/Center

            REVEALER_OP = 40,            //Revealer
            SUBTRACT_IMAGE_OP = 41,      //Subtract
            STRETCH_OR_SHRINK_OP = 42,   //Stretch/Shrink
            PERFECT_SHOT_OP = 43,        //Perfect shot

            CONTRAST_UP = 50,            //Contrast up
            CONTRAST_DOWN = 51,          //Contrast down
            BRIGHTNESS_UP = 52,          //Brightness up
            BRIGHTNESS_DOWN = 53,        //Brightness down

            COLORIZE = 60,               //Colorize
            UNDO_COLORIZE = 61,          //Undo Colorize
            COLORIZE_OP = 62,            //Colorize lookup table operation

            FLASHLIGHT_OP = 70,          //Flashlight
            FLASHLIGHT_DOUBLE_OP = 71,   //Flashlight double
            FLASHLIGHT_HALVE_OP = 72,    //Flashlight halve
            FLASHLIGHT_SUSPEND_OP = 73,  //Flashlight suspend

            ZOOM_MODE_OP = 80,           //Zoom
            ZOOM_IN_TWICE_OP = 81,       //Zoom in twice
            ZOOM_OUT_TWICE_OP = 82,      //Zoom out twice
            ZOOM_WINDOW_MODE_OP = 83,    //Zoom window

            REFRESH_OP = 90,             //Reset

            FILTER_HISTOGRAM_OP = 1000,  //one:Pix Histogram Stretch
            FILTER_MEDIAN_OP = 1001,     //one:Pix Median
            FILTER_UNSHARPMASK_OP = 1002,//one:Pix Unsharpmask
            FILTER_AUTOLEVELS_OP = 1003, //one:Pix Autolevels
        }
    }

    internal class CDRViewSet : ICalmelinViewSet, ICDRLegacy
    {
        /// <summary>
        /// Built once in the constructor; items added to the legacy view set later do not appear
        /// here, and Add below refuses new ones.
        /// </summary>
        private List<ICalmelinViewSetItem> _viewSetItems;
        private CDRDATALib.ICDRViewSet _cdrVS;
        /// <summary>
        /// Fixed size reported by Width and Height; their setters throw instead of changing it.
        /// </summary>
        private const int _width = 1024;
        private const int _height = 768;

        // legacy constructor
        internal CDRViewSet() { }

        /// <summary>
        /// Walks the legacy view set in its own enumeration order, so ViewSetItems keeps that
        /// order; the ViewSet back-link lets each item reach this wrapper.
        /// </summary>
        public CDRViewSet(CDRDATALib.ICDRViewSet cdrVS)
        {
            _cdrVS = cdrVS;
            _viewSetItems = new List<ICalmelinViewSetItem>();
            foreach (CDRDATALib.ICDRViewSetItem cdrViewSetItem in cdrVS)
            {
                var vsItem = DalviLioFactory.Instance.WrapCDRViewSetItem(cdrViewSetItem, false);
                vsItem.ViewSet = this;
                _viewSetItems.Add(vsItem);
            }
        }

        /// <summary>
        /// Goes through Series, so each read wraps the legacy series again before reading the study
        /// date.
        /// </summary>
        public DateTime Date
        {
            get { return Series.Study.Date; }
        }

        // Height set to constant for now
        public int Height
        {
            get { return _height; }
            set { throw new NotImplementedException("set_Height not implemented for ICDRViewSet"); }
        }

        public bool IsLegacy
        {
            get { return true; }
        }

        public string Modality
        {
            get { throw new NotImplementedException("get_Modality not implemented for ICDRViewSet"); }
            set { throw new NotImplementedException("set_Modality not implemented for ICDRViewSet"); }
        }

        public string Name
        {
            get { return _cdrVS.ViewName; }
            set { _cdrVS.ViewName = value; }
        }

        private ICalmelinSeries _series;

        public ICalmelinSeries Series
        {
            get
            {
                // Asks the factory on every read and overwrites _series with the result.
                _series = DalviLioFactory.Instance.WrapCDRSeries(_cdrVS.GetSeries(), false);
                return _series;
            }
            set { throw new NotImplementedException(); }
        }

        public string TemplateUUID
        {
            get { throw new NotImplementedException("get_TemplateUUID: not supported for ICDRViewSet"); }
            set { throw new NotImplementedException("set_TemplateUID: not supported for ICDRViewSet"); }
        }

        public string UID
        {
            get { return _cdrVS.UID; }
            set { _cdrVS.UID = value; }
        }

        public IReadOnlyList<ICalmelinViewSetItem> ViewSetItems
        {
            // Read-only view over the live list: callers cannot add through it, but they see later
            // changes.
            get { return _viewSetItems.AsReadOnly(); }
        }

        public int Width
        {
            get { return _width; }
            set { throw new NotImplementedException("set_Width not implemented for ICDRViewSet"); }
        }

        public void Add(ICalmelinViewSetItem calmelinViewSetItem)
        {
            throw new CalmelinImageUpdateException("Adding ViewSetItems to CDRViewSet not supported");
        }

        public void Remove(ICalmelinViewSetItem calmelinViewSetItem)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Because the method is async, the locked-study exception is not thrown at the call; it is
        /// stored in the returned task. A missing series or study skips the check and goes straight
        /// to the save.
        /// </summary>
        public async Task UpdateAsync()
        {
            // We need to be able to save non locked study,PatientDxViewerItems
            var study = Series?.Study;
            if (study != null && study.Locked)
            {
                throw new CalmelinImageUpdateLockedException("Study is locked");
            }

            // The save runs on the thread pool; a false return and a thrown exception both surface
            // as the same CalmelinImageUpdateException when the task is awaited.
            await Task.Run(() =>
            {
                bool success;
                try
                {
                    // Any exception from the legacy save is replaced with
                    // CalmelinImageUpdateException, and the inner exception is dropped.
                    success = _cdrVS.Save();
                }
                catch (Exception)
                {
                    throw new CalmelinImageUpdateException("Failed to save CDRViewSet");
                }

                if (!success)
                {
                    throw new CalmelinImageUpdateException("Failed to save CDRViewSet");
                }
            });
        }

        public IEnumerable<String> GetSeriesUIDs()
        {
            // CDR viewsets belong to a single series and combining them is never done, so we just return an empty collection
            return new HashSet<string>();
        }

        public object GetLegacyObject()
        {
            return _cdrVS;
        }

        public async Task ExportAsync(string path, ImageExportType type = ImageExportType.Dicom)
        {
            // Set inside the pool work and thrown after the await, so callers get the
            // CalmelinImageExportException from the awaited task.
            CalmelinImageExportException ex = null;
            await Task.Run(() =>
            {
                switch (type)
                {
                    // Only DICOM is handled; a false result from the legacy export becomes an
                    // exception naming the path, e.g. "Unable to export DICOM file 'out.dcm'".
                    case ImageExportType.Dicom:
                        if (!_cdrVS.ExportDicom(path))
                            ex = new CalmelinImageExportException(String.Format("Unable to export DICOM file '{0}'", path));
                        break;
                    // Any other export type fails without touching the legacy object, and the
                    // message carries the type's name.
                    default:
                        ex = new CalmelinImageExportException(String.Format("Export type: '{0}' not supported for viewsets yet", type.ToString()));
                        break;
                }
            });
            if (ex != null)
            {
                throw ex;
            }
        }

        /// <summary>
        /// With no await, the NotImplementedException is stored in the returned task and surfaces
        /// only when that task is awaited.
        /// </summary>
        public async Task DeleteAsync(bool recurse = false, bool purge = false) // for internal use only
        {
            throw new NotImplementedException();
        }

        public void RemoveSeriesUID(string seriesUID)
        {
            throw new NotImplementedException();
        }
    }

    internal class CDRViewSetItem : ICalmelinViewSetItem
    {
        /// <summary>
        /// Starts with one entry from the constructor. Through AddImage and UnmountImage alone it
        /// never holds more than one, since each add first removes the active entry.
        /// </summary>
        private List<IImageInfo> _imageList = new List<IImageInfo>();

        private ICalmelinViewSet _viewSet;

        internal CDRDATALib.ICDRViewSetItem _viewSetItem;

        private IImageInfo _activeImage;
        public List<IImageInfo> ImageList => _imageList;
        public IImageInfo ActiveImage
        {
            get
            {
                // Returns null when the list is empty or its first entry has an empty ImageUID, so
                // a slot with a blank legacy UID reads as holding no image; otherwise returns the
                // tracked active entry.
                return _imageList.Count > 0 && _imageList[0].ImageUID != "" ? _activeImage : null;
            }
        }

        /// <summary>
        /// Mirrors the legacy item's current image and series UIDs as the first, active entry, even
        /// when they are blank.
        /// </summary>
        internal CDRViewSetItem(CDRDATALib.ICDRViewSetItem cdrViewSetItem)
        {
            _viewSetItem = cdrViewSetItem;
            var img = new ImageInfo(_viewSetItem.ImageUID, _viewSetItem.SeriesUID);
            _imageList.Add(img);
            _activeImage = img; 
        }

        public double Width
        {
            get { return _viewSetItem.ViewRectWidth; }
            set { throw new NotImplementedException("set_Width not implemented for ICDRViewSet"); }
        }

        public double Height
        {
            // Excludes the caption strip, e.g. ViewRectHeight 300 with CaptionHeight 20 gives 280.
            get { return _viewSetItem.ViewRectHeight - _viewSetItem.CaptionHeight; }
            set { throw new NotImplementedException("set_Width not implemented for ICDRViewSet"); }
        }

        public double XPos
        {
            get { return _viewSetItem.ViewRectLeft; }
            // The legacy field is a short, so fractions are dropped (12.7 becomes 12) and the
            // value must fit in a short; YPos, Order, Orientation and Number convert the same way.
            set { _viewSetItem.ViewRectLeft = (short)value; }
        }

        public double YPos
        {
            get { return _viewSetItem.ViewRectTop; }
            set { _viewSetItem.ViewRectTop = (short)value; }
        }

        public int Order
        {
            get { return _viewSetItem.Order; }
            set { _viewSetItem.Order = (short)value; }
        }

        public ICalmelinViewSet ViewSet
        {
            get { return _viewSet; }
            set { _viewSet = value; }
        }

        public int Orientation
        {
            get { return _viewSetItem.Orientation; }
            set { _viewSetItem.Orientation = (short)value; }
        }

        public short Type
        {
            get { return _viewSetItem.Type; }
            set { _viewSetItem.Type = value; }
        }

        public List<ToothInfo> Teeth
        {
            get { throw new NotImplementedException("set_Teeth not implemented for ICDRViewSet"); }
            set { throw new NotImplementedException("get_Teeth not implemented for ICDRViewSet"); }
        }

        public void AddImage(string imageUID, string seriesUID)
        {
            // Clears the current image first, so the legacy item holds only the new UIDs and the
            // old entry leaves the list.
            UnmountImage();
            _viewSetItem.ImageUID = imageUID;
            _viewSetItem.SeriesUID= seriesUID;
            var img = new ImageInfo(_viewSetItem.ImageUID, _viewSetItem.SeriesUID);
            _imageList.Add(img);
            _activeImage = img;
        }

        /// <summary>
        /// The UID argument is not consulted; whichever image is active is unmounted.
        /// </summary>
        public void UnmountImage(string imageUID)
        {
            UnmountImage();
        }

        /// <summary>
        /// Blanks the legacy UIDs even when nothing was active, leaving the slot empty on the
        /// legacy side.
        /// </summary>
        public void UnmountImage()
        {
            if (_activeImage != null)
            {
                _imageList.Remove(_activeImage);
                _activeImage = null;
            }
            _viewSetItem.ImageUID = string.Empty;
            _viewSetItem.SeriesUID = string.Empty;
        }

        public void SetActiveImage(string imageUID)
        {
            throw new NotImplementedException("SetActiveImage not implemented for CDR VSI");
        }

        public int Number
        {
            get { return _viewSetItem.Number; }
            set { _viewSetItem.Number = (short)value; }
        }

        public string Description
        {
            get { return ""; }
            set { throw new NotImplementedException("Description.set not implemented for CDR VSI"); }
        }

    }
}
