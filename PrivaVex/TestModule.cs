/*
 * Implements the CDR acquisition COM interface over an IAM_Module device wrapper and turns the
 * files that the module queues into host images. Setting AutoAcquire to true has the module select
 * a device, initialise it and show its dialog; setting it to false shuts the device down and
 * empties the image folder. The host drives the flow through GetImageStatus and AcquireImage: the
 * first AcquireImage call only passes the patient name and ID to the module, and each later call
 * dequeues one TIFF path. For each such file it rotates, inverts, tags and copies the pixels into
 * the host image. Volume files also get a child CT series with one DICOM image per TIFF frame, and
 * every file operation and failure is logged to a text file under the user's application data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using stdole;
using CDRXrayLib;
using System.IO;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Dynamic;
using CDRDATALib;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Xml;
using ZenviVo.Properties;
using IAM_API = MiteVio.IAM_API;


namespace ZenviVo
{
    /// <summary>
    /// Отладочный модуль с имитацией получения сигналов об изменениях состояния получения снимка
    /// </summary>
    [Guid("63073363-A0B6-43BE-BF64-9C05409B7372"),
        ProgId("CalmelinIAM.TestModule")]
    [ComVisible(true)]
    public class TestModule : ICDRAcquire
    {
        #region fields

        /// <summary>
        /// Constant returned by the mode property; its meaning is listed beside that property.
        /// </summary>
        const short MODE = 42;
        /// <summary>
        /// Folder under the roaming application data, with a trailing backslash, that is handed to
        /// IAM_Module for its output; the AutoAcquire setter deletes every file in it when
        /// acquisition is turned off.
        /// </summary>
        private static string IMAGE_OUTPUT_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ICDRImages\\";

        // Задание Английских имен меню
        const string MENU_NAME = "&Kavo";
        /// <summary>
        /// Resource keys looked up through LocRM; only MENU_TAKE_NAME, TYPE_NAME_MAXILLARY,
        /// TYPE_NAME_MANDIBULAR and VIEW_SET_NAME are used, while the other type names are built
        /// from the smaller keys in get_TypeName.
        /// </summary>
        const string MENU_TAKE_NAME = "TakeKavo";
        const string TYPE_NAME_LEFT_MAX = "Left Max";
        const string TYPE_NAME_MAXILLARY = "Maxillary";
        const string TYPE_NAME_RIGHT_MAX = "Right Max";
        const string TYPE_NAME_LEFT_BITE = "Left Bite";
        const string TYPE_NAME_RIGHT_BITE = "Right Bite";
        const string TYPE_NAME_LEFT_MAND = "Left Mand";
        const string TYPE_NAME_MANDIBULAR = "Mandibular";
        const string TYPE_NAME_RIGHT_MAND = "Right Mand";
        /// <summary>
        /// Key for the localized view set name returned by ViewSetName.
        /// </summary>
        const string VIEW_SET_NAME = "KavoSeries";


        // State vars

        private IAM_Module _module = new IAM_Module(IMAGE_OUTPUT_PATH);

        /// <summary>
        /// False until AcquireImage has passed the patient to an opened module; it gates
        /// GetImageStatus and the first AcquireImage call, and the AutoAcquire setter clears it on
        /// shutdown.
        /// </summary>
        private bool IsPatientInit;

        /// <summary>
        /// Starts as intra-oral and is replaced by _module.modality after each SelectBrand call, in
        /// the AutoAcquire setter and in ShowPropertiesDialog.
        /// </summary>
        private string _modality = "IO";

        /// <summary>
        /// Lazily created application icon, shared by the Icon property and the default branch of
        /// get_ViewTypeIcon so the conversion runs at most once.
        /// </summary>
        private IPictureDisp _icon;

        // Resource Managers для русских имен
        private System.Resources.ResourceManager LocRM = new System.Resources.ResourceManager("ZenviVo.WinFormStrings",
            typeof(TestModule).Assembly);

		// Properties defined by ICDRAcquire
        // Mode is the required numerical value corresponding to the CDRX_MODE value
        // CDRX_MODE_PANO           = 42
        // CDRX_MODE_PANO_CEPH      = 44
        // CDRX_MODE_TOTAL_CEPH     = 99
        // CDRXS_MODE_PANO_CEPH_AEG = 166
		public short mode
		{
			// Always the MODE constant; nothing in this class changes it.
			get { return MODE; }
		}


		// Modality is the acquistion mode being used IO = Intra Oral; PX = Panoramic
		public string Modality
		{
            // Reflects the modality of the last device chosen through SelectBrand, not the
            // per-image modality that AutoAcquireImage reads from each file.
            get { return _modality; }
		}

        // определение иконок для каждого раздела для раздела "Фотографии"
        private IPictureDisp LeftMaxIcon = PictureDispConverter.ToIPictureDisp(Resources.LeftMax);
        /// <summary>
        /// All eight view icons are converted from resources once, when the object is constructed,
        /// and get_ViewTypeIcon returns the same instances on every call.
        /// </summary>
        private IPictureDisp MaxillaryIcon = PictureDispConverter.ToIPictureDisp(Resources.Maxillary);
        private IPictureDisp RightMaxIcon = PictureDispConverter.ToIPictureDisp(Resources.RightMax);
        private IPictureDisp LeftBiteIcon = PictureDispConverter.ToIPictureDisp(Resources.LeftBite);
        private IPictureDisp RightBiteIcon = PictureDispConverter.ToIPictureDisp(Resources.RightBite);
        private IPictureDisp LeftMandIcon = PictureDispConverter.ToIPictureDisp(Resources.LeftMand);
        private IPictureDisp MandibularIcon = PictureDispConverter.ToIPictureDisp(Resources.Mandibular);
        private IPictureDisp RightMandIcon = PictureDispConverter.ToIPictureDisp(Resources.RightMand);

        /// <summary>
        /// Construction starts a fresh log, so each new COM instance removes the previous session's
        /// log file.
        /// </summary>
        public TestModule()
        {
            // Deletes the old log file and writes an OS header before any other logging.
            ClearLog();
        }

        /// <summary>
        /// Pairs a source and a destination path so that addTiffToSeries can copy the edited DICOM
        /// files over the series image files only after every frame has been processed.
        /// </summary>
        public class CopyPast
        {
            public string from;
            public string to;
            public CopyPast(string _from, string _to)
            {
                from = _from;
                to = _to;
            }

        }
        // Return the Menu Name
        public string MenuName
		{
            // Returned as a constant and, unlike the other names, not looked up through the
            // resource manager.
            get { return MENU_NAME; }
		}

        // Return the Take submenu name
        public string MenuTakeName
        {
            get
            {
                // ResourceManager picks the string for the current UI culture, so the menu text
                // follows the host's language.
                return LocRM.GetString(MENU_TAKE_NAME);
            }
        }

        // Return the name of the type of X-ray to be taken
        public string get_TypeName(short type)
        {
            // Type codes 1 to 8 match get_ViewTypeIcon and the rotation switch in
            // AutoAcquireImage; any other code gives an empty string.
            WriteLog("[Calmelin]get_TypeName" + type);
            switch (type)
            {
                //АНГЛИЙСКИЕ ИМЕНА
                case 1:
                    // Composed names are two resource lookups joined by a space, so type 1 is the
                    // localized "Left" followed by the localized "Max".
                    return LocRM.GetString("Left") + " " + LocRM.GetString("Max");
                case 2:
                    return LocRM.GetString(TYPE_NAME_MAXILLARY);
                case 3:
                    return LocRM.GetString("Right") + " " + LocRM.GetString("Max");
                case 4:
                    return LocRM.GetString("Left") + " " + LocRM.GetString("Bite");
                case 5:
                    return LocRM.GetString("Right") + " " + LocRM.GetString("Bite");
                case 6:
                    return LocRM.GetString("Left") + " " + LocRM.GetString("Mand");
                case 7:
                    return LocRM.GetString(TYPE_NAME_MANDIBULAR);
                case 8:
                    return LocRM.GetString("Right") + " " + LocRM.GetString("Mand");
                default:
                    return "";
            }
        }

        // Return the view set name to be applied to acquired images
        public string ViewSetName
		{
            // Localized through the same resource set as the menu and type names.
            get { return LocRM.GetString(VIEW_SET_NAME); }
		}

        /// <summary>
        /// Opens the log for append, writes one line and closes it on every call, so no handle
        /// stays open between calls; any error, such as a locked file, is swallowed and the line is
        /// lost.
        /// </summary>
        public static void WriteLog(string line)
        {
            try
            {
                // The folder is created on first use, which lets logging work before anything else
                // has created it.
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmelinModuleLog\\";
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                FileStream fs = new FileStream(folderPath + "KavoIOModule.txt", FileMode.Append);
                StreamWriter writer = new StreamWriter(fs);
                // "hh" is the 12-hour clock and no date is written, so lines from morning and
                // evening of the same session carry identical-looking times.
                writer.WriteLine(DateTime.Now.ToString("hh.mm.ss.ffffff") + " : " + line);
                writer.Close();
                fs.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the line after the given prefix; WPFSettingWindow logs through it with an empty
        /// prefix.
        /// </summary>
        public static void WriteLog(string line, string prefix)
        {
            // The prefix goes first; a call with line "x" and prefix "[A]" writes "[A]x".
            WriteLog(prefix + line);
        }

        /// <summary>
        /// Binning mode (1 or 2) chosen in WPFSettingWindow; the window's combo shows it when the
        /// settings file has none.
        /// </summary>
        public static int BinMode { get; set; } = 1;

        /// <summary>
        /// Whether 16-bit raw images are used, as set in WPFSettingWindow.
        /// </summary>
        public static bool Use16BitRawImage { get; set; } = true;

        /// <summary>
        /// Removes the previous log file and starts a new one with a separator, the OS version and
        /// another separator; a failed delete is not caught here, unlike in WriteLog.
        /// </summary>
        public static void ClearLog()
        {
            // Must match the folder and file name built in WriteLog, or the old log would never be
            // removed.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmelinModuleLog\\KavoIOModule.txt";
            if (File.Exists(path))
                File.Delete(path);
            WriteLog("------------------------------------------------------------------------------");
            WriteLog("OS INFO:" + Environment.OSVersion.VersionString);
            WriteLog("------------------------------------------------------------------------------");
        }

        // Return the icon for the software, needs to be 16x16 white outline on transparent background
        // See http://support.microsoft.com/kb/291887 for info on available colors
        public IPictureDisp Icon
        {
            get
            {
                // The image is converted on the first read and the cached object is returned after
                // that.
                WriteLog("[Calmelin]Icon");
                if (_icon == null)
                    _icon = PictureDispConverter.ToIPictureDisp(Resources.Icon1);
                return _icon;
            }
        }
        /// <summary>
        /// Owner window handle supplied by the host; it is passed to SelectBrand so the device
        /// selection dialog opens over the host window.
        /// </summary>
        private IntPtr _parentWindow;
        public Int32 ParentWindow
        {
            get { return (Int32)_parentWindow; }
            set { _parentWindow = new IntPtr(value); }
        }

        // Returns an icon associated with the type of X-ray
        public IPictureDisp get_ViewTypeIcon(short type)
        {
            // Codes 1 to 8 give the per-view icons created at construction; any other code falls
            // back to the shared application icon.
            switch (type)
            {
                case 1:
                    return LeftMaxIcon;
                case 2:
                    return MaxillaryIcon;
                case 3:
                    return RightMaxIcon;
                case 4:
                    return LeftBiteIcon;
                case 5:
                    return RightBiteIcon;
                case 6:
                    return LeftMandIcon;
                case 7:
                    return MandibularIcon;
                case 8:
                    return RightMandIcon;
                default:
                    if (_icon == null)
                        _icon = PictureDispConverter.ToIPictureDisp(Resources.Icon1);
                    return _icon;
            }
        }

        // Returns the short name that is inserted next to a tooth image.
        // It is only shown if the Capture menu is showing
        public string get_ShortTypeName(short type)
        {
            // Shares get_TypeName's mapping, so the short and long names are the same localized
            // text.
            return get_TypeName(type);
        }

        /// <summary>
        /// Setting true turns on automatic acquisition and setting false turns it off; only a real
        /// change between the stored and new value triggers either branch.
        /// </summary>
        public Boolean AutoAcquire
        {
            set
            {
                // The module's flag is updated on every set, even when the value is unchanged,
                // before either branch runs.
                _module.seted = value;
                if (value == true && _AutoAcquire == false)
                {
                    // Starts the device only on a false-to-true change; if SelectBrand or Init
                    // fails, _AutoAcquire still becomes true at the end of the setter, so setting
                    // true again does nothing until it is set false first.
                    if (_module.SelectBrand(_modality, true, true, true, _parentWindow))
                    {
                        // Takes the modality of the device the user chose in the selection dialog.
                        _modality = _module.modality;
                        if (_module.Init())
                        {
                            WriteLog("[Calmelin][MiteVio]UpdateImageStatus");
                            // The acquisition dialog appears only after a successful Init.
                            _module.ShowAcquisitionDialog();
                        }
                    }
                   
                }
                WriteLog("[Calmelin]put_AutoAcquire" + value);
                // выключить сенсор, если до этого был запущен
                if (value == false && _AutoAcquire == true && _module.isOpened)
                {
                    // Clearing the flag makes the next AcquireImage call after a restart pass the
                    // patient again instead of dequeuing an image.
                    IsPatientInit = false;
                    _module.Uninit();
                    // Each file is deleted on its own so that a locked file does not stop the
                    // rest; the log records how many were removed.
                    int deleted = 0;
                    DirectoryInfo imageFolder = new DirectoryInfo(IMAGE_OUTPUT_PATH);
                    if (imageFolder.Exists)
                    {
                        FileInfo[] files = imageFolder.GetFiles();
                        foreach (FileInfo file in files)
                        {
                            try
                            {
                                file.Delete();
                                deleted++;
                            }
                            catch { }
                        }
                        WriteLog("[Autoacquire] Deleted " + deleted + " files");
                    }
                    else
                        WriteLog(String.Format("[Autoacquire] did not find IMAGE_OUTPUT_PATH {0}", IMAGE_OUTPUT_PATH));
                }
                // Stored last, so both branches above compare against the value from before this
                // call.
                _AutoAcquire = value;
            }
            get
            {
                // The getter also writes a log line on every read.
                WriteLog("[Calmelin]get_AutoAcquire:" + _AutoAcquire);
                return _AutoAcquire;
            }
        }

        #endregion
        #region methods

         /// <summary>
        /// Возвращает действительно ли отладочный драйвер загружен
        /// </summary>
        /// <returns>true или false</returns>
        public bool IsDriverLoaded()
        {
            // Reports the driver as loaded unconditionally.
            WriteLog("[Calmelin]IsDriverLoaded");
            return true;
        }

        /// <summary>
        /// Отображает информацию об оборудовании
        /// </summary>
        public void DisplayHardwareInfo()
        {
            WriteLog("[Calmelin]DisplayHardwareInfo");
        }

        /// <summary>
        /// Backing field of AutoAcquire; AcquireImage reads it to choose between the automatic and
        /// manual paths.
        /// </summary>
        private bool _AutoAcquire = false;
        private bool _isDriverLoaded = false;

        private bool _isFirstTime = true;

        private bool isOpening;

        /// <summary>
        /// Public static flag that every instance shares.
        /// </summary>
        public static bool _isManualNow = false;

        /// <summary>
        /// Windows message that asks a window to close; CloseBadWindow posts it.
        /// </summary>
        const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// FindWindow here is called with a null class name, so only the window title is matched.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(IntPtr ZeroOnly, string lpWindowName);

        /// <summary>
        /// PostMessage queues the message and returns without waiting for the target window to
        /// handle it.
        /// </summary>
        [DllImport("user32.Dll")]
        static extern int PostMessage(IntPtr hWnd, UInt32 msg, int wParam, int lParam);

        /// <summary>
        /// Message filter that stops the left-button and system-key messages listed below from
        /// being dispatched.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public class TestMessageFilter : IMessageFilter
        {
            // Filter out left mouse button, non-client left button and system key messages
            public bool PreFilterMessage(ref Message m)
            {

                // Returning true keeps the message from reaching its window; every other message
                // returns false and is dispatched normally.
                if ((m.Msg >= 513 && m.Msg <= 515) ||
                    m.Msg == 0xA1 || m.Msg == 260 || m.Msg == 261)//WM_SYSKEYDOWN = 260 | WM_SYSKEYUP = 261
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Polls every 100 ms for a top-level window titled "Calmelin", then "Calmelin 2.0", and
        /// posts WM_CLOSE to the first one found; if neither window ever appears, the loop never
        /// ends.
        /// </summary>
        public void CloseBadWindow()
        {
            try
            {
                // Becomes false only after a close request has been posted, which ends the loop.
                bool next = true;
                while (next)
                {
                    IntPtr windowHandle = FindWindow(IntPtr.Zero, "Calmelin");
                    if (windowHandle == IntPtr.Zero)
                        windowHandle = FindWindow(IntPtr.Zero, "Calmelin 2.0");
                    if (windowHandle != IntPtr.Zero)
                    {
                        PostMessage(windowHandle, WM_CLOSE, 0, 0);
                        next = false;
                        WriteLog("CloseBadWindow done");
                    }
                    else
                        Thread.Sleep(100);

                }
            }
            catch (Exception ex)
            {
                // Errors from the API calls are only logged, and the thread then ends.
                WriteLog(ex.Message);
            }

        }

		// Used to Acquire an Image
        public void AcquireImage([In, MarshalAs(UnmanagedType.IDispatch)] object pImage, [In, MarshalAs(UnmanagedType.IDispatch)] object pViewSetItem)
        {
            // The host image is cast up front; it is null if the host passed something that does
            // not implement ICDRImage2.
            ICDRImage2 image = pImage as ICDRImage2;
            WriteLog("[AcquireImage] started");
            // Automatic mode works in two stages: the first call only sends the patient to the
            // module, and each later call fills the host image from the queue.
            if (_AutoAcquire)
            {
                if (!IsPatientInit)
                {
                    // With no usable image object, the call returns without sending a patient, so
                    // IsPatientInit stays false and the next call tries again.
                    if (image != null)
                    {
                        string fName = null;
                        string lName = null;
                        string ID = null;
                        try
                        {
                            // Patient and study are reached through series and study; if any link
                            // is null, the member access on patient throws, and the catch below
                            // only logs it.
                            CDRDATALib.ICDRPatient patient = image.GetSeries()?.GetStudy()?.GetPatient();
                            CDRDATALib.ICDRStudy study = image.GetSeries()?.GetStudy();
                            fName = patient.FirstName;
                            lName = patient.LastName;
                            ID = patient.IDNumber;
                        }
                        catch (Exception)
                        {

                            WriteLog("[Calmelin][MiteVio] Trying to getPatient. Failed");
                        }
                        // An empty ID, whether from a missing patient or a failed lookup, is
                        // replaced by the fixed ID "111" with the name "Remote Sensor", so the
                        // module always receives a name and an ID.
                        if (string.IsNullOrEmpty(ID))
                        {
                            ID = "111";
                            fName = "Remote";
                            lName = "Sensor";
                        }
                        WriteLog("[Calmelin][MiteVio] Trying to getPatient. Name: " + fName + " " + lName + " ID: " + ID);
                        // The name is sent as "first last" in one string.
                        _module.SetPatientNameAndId(fName + " " + lName, ID);
                        // IsPatientInit is set only when the module is open, so with a closed
                        // module each call repeats this stage.
                        if (_module .isOpened)
                        {
                            _module.Update(null, null);
                            IsPatientInit = true;
                        }
                    }
                    // The first-stage call returns without filling pImage and without clearing
                    // _module.seted.
                    return;
                }
                WriteLog("[AcquireImage] AutoAcquireImage");
                // From here on, each call takes exactly one queued file.
                AutoAcquireImage(pImage, pViewSetItem);
            }
            else
            {
                WriteLog("[AcquireImage] ManualAcquireImage");
                // The background thread closes the window titled "Calmelin" or "Calmelin 2.0",
                // then the host is refused with an exception. The loop ends only once one of those
                // windows is found.
                Thread th = new Thread(() => {
                    // The lambda runs CloseBadWindow on a background thread, so it cannot keep the
                    // process alive at exit.
                    CloseBadWindow();
                });
                th.IsBackground = true;
                th.Start();
                // This exception is the manual path's answer to the host; the window search keeps
                // running after the throw.
                throw new Exception("Manual take not available for this module");
            }
            // Reached only after a successful automatic acquisition; the patient stage and every
            // exception leave the flag set.
            _module.seted = false;
        }

        public void ManualAcquireImage([In, MarshalAs(UnmanagedType.IDispatch)]object pImage, [In, MarshalAs(UnmanagedType.IDispatch)] object pViewSetItem)
        {
            // Does nothing; manual acquisition is handled by the else branch of AcquireImage.
            return;

        }

        /// <summary>
        /// Turns each frame of a multi-page TIFF into one image of the given series and gives each
        /// image slice position, spacing and orientation tags by running dcmodify.exe on an
        /// exported DICOM copy. The edited copies are written over the series' image files only
        /// after all frames are done. mpp is the pixel size in microns and is used both as the
        /// image resolution and as the slice spacing.
        /// </summary>
        private static void addTiffToSeries(CDRDATALib.ICDRSeries series, string tiffPath, short mpp)
        {
            using FileStream tiffStream = new FileStream(tiffPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // The default cache option lets frames be decoded on demand, so the stream must stay
            // open for the whole method, which the using declaration ensures.
            System.Windows.Media.Imaging.BitmapDecoder decoder = new System.Windows.Media.Imaging.TiffBitmapDecoder(tiffStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            int oneFrameWidth = decoder.Frames[0].PixelWidth;
            int oneFrameHeight = decoder.Frames[0].PixelHeight;
            // Row stride in whole bytes, rounded up: 512 pixels at 16 bits give (8192 + 7) / 8 =
            // 1024 bytes.
            int oneFrameStride = (oneFrameWidth * decoder.Frames[0].Format.BitsPerPixel + 7) / 8;
            // The buffer size comes from frame 0, so every frame is taken to share its width,
            // height and format.
            int oneFrameStrideHeight = oneFrameHeight * oneFrameStride;

            // The progress form advances once per frame and is closed at the end; an exception in
            // between leaves it open.
            ProgressBarForm progressForm = new ProgressBarForm(decoder.Frames.Count);
            progressForm.Show();

            int frameCount = decoder.Frames.Count;
            if (!System.IO.Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CDRDicomFiles\\"))
            {
                System.IO.Directory.CreateDirectory(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CDRDicomFiles\\");
            }

            string appPath = "";
            // The CodeBase that COM registration stores for this class gives the assembly's path;
            // dcmodify.exe is looked for in the same folder.
            appPath = Registry.GetValue("HKEY_CLASSES_ROOT\\CLSID\\{63073363-A0B6-43BE-BF64-9C05409B7372}\\InprocServer32", "CodeBase", "").ToString();
            WriteLog("ADDING1: " + appPath);
            // CodeBase is a file URI, so LocalPath turns it into an ordinary path before the
            // folder is taken.
            Uri codeBase = new Uri(appPath);
            string assemblyPath = codeBase.LocalPath;
            WriteLog("ADDING1: " + assemblyPath);
            appPath = Path.GetDirectoryName(assemblyPath);
            WriteLog("ADDING1: " + appPath);
            appPath = Path.Combine(appPath, "dcmodify.exe");
            // The .bak files that dcmodify leaves next to edited files are collected here and
            // deleted after the loop.
            List<string> filesToDelete = new List<string>();
            List<CopyPast> filesToCopyPast = new List<CopyPast>();
            for (int i = 0; i < decoder.Frames.Count; i++)
            {
                progressForm.Add1();
                BitmapFrame oneFrame = decoder.Frames[i];
                // Each frame gets its own new image in the target series.
                CDRDATALib.ICDRImage2 img = series.CreateImage() as CDRDATALib.ICDRImage2;
               


                Byte[] oneFramePixelData = new byte[oneFrameStrideHeight];


                // Copies the frame's rows into the buffer at the stride worked out from frame 0.
                oneFrame.CopyPixels(oneFramePixelData, oneFrameStride, 0);
                img.Comments = Path.GetFileName(tiffPath);
                img.Width = oneFrameWidth;
                img.Height = oneFrameHeight;
                img.Depth = oneFrame.Format.BitsPerPixel;
                img.BitsAlloc = (short)oneFrame.Format.BitsPerPixel;
                img.BitsStored = (short)oneFrame.Format.BitsPerPixel;
                // Bits are stored unchanged: 16-bit frames give BitsAlloc 16, BitsStored 16 and
                // HighBit 15.
                img.HighBit = (short)(oneFrame.Format.BitsPerPixel - 1);
                // Unsigned samples, one per pixel, where zero is displayed as black.
                img.PixelRep = 0;
                img.SamplesPerPixel = 1;
                img.Photometric = CDRDATALib.PHOTOMETRIC_REPRESENTATION.PHOTO_REP_MONOCHROME2;
                img.Rotation = 0;
                img.MicronsPerPixel = mpp;
                img.MicronsPerPixelCal = mpp;
                img.ClassUID = "1.2.840.10008.5.1.4.1.1.2";
                img.SensorType = "IAM SDK";
                img.SensorMode = "CBCT";
                img.Comments = Path.GetFileName(tiffPath);
                img.ImageDate = DateTime.Now;
                img.AcqDate = DateTime.Now;


                object pixels = oneFramePixelData;
                // Images are numbered from 1 in frame order.
                img.Number = (short)(i+1);
                img.PutPixelsSingleDim(oneFrameWidth, (short)oneFrame.Format.BitsPerPixel, ref pixels);

                // AddNew has to run before ImageFileName is read below, because that name is used
                // to build the cache file name.
                img.AddNew();

                string filename = Path.GetFileNameWithoutExtension(img.ImageFileName);
                // The file name without its extension loses its first four characters and the
                // remaining digits are lowered by one: "ABCD0005" gives "0004" and then
                // "DCT0004.dcm". int.Parse throws if anything other than digits remains.
                filename = filename.Substring(4);
                filename = (int.Parse(filename) - 1).ToString("D4");
                filename = @"DCT" + filename + ".dcm";
                // The cache folder is per series, named by the series UID, under the common
                // application data.
                string cacheFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Belvoto\\vatech3dcache\\" +
                        img.GetSeries().UID + "\\";
                string outfilename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Belvoto\\vatech3dcache\\" +
                        img.GetSeries().UID + "\\" + filename;
                string toOutfilename = img.ImageFileName;

                if (!System.IO.Directory.Exists(cacheFolder))
                {
                    System.IO.Directory.CreateDirectory(cacheFolder);
                }
              
                // Exports the frame to the cache, where dcmodify edits it in place.
                img.ExportDicomImage(cacheFolder + filename);
                // The stub is a fresh unassigned image, used only to read back the edited file.
                CDRDATALib.ICDRImage2 imgstub = ((CDRDATALib.CDRDataFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("169591B7-5A92-11D5-81EA-00B0D0403E92")))).CreateUnassignedImage() as CDRDATALib.ICDRImage2;

                WriteLog("ADDING NEW TAGS: ");
                string filePath = cacheFolder + filename;
                WriteLog("ADDING NEW TAGS: Path to dcmodify.exe: " + appPath);
                WriteLog("ADDING NEW TAGS: File name: " + filePath);


                // Slice spacing in millimetres with three decimals: mpp 125 gives "0.125"; it is
                // written for both pixel spacing values and for the spacing tag.
                string sliceSpacing = (mpp / 1000.0).ToString("F3");
                // Slice position in millimetres counts down from the top, so frame 0 sits highest.
                // With frameCount = 400 and mpp = 125, frame 0 gives 399 * 125 / 1000 = "49.875" and the
                // last frame gives "0.000". The product is taken in int before dividing by 1000.0.
                string slicePosition = ((frameCount - i - 1) * mpp / 1000.0).ToString("F3");
               




                //make second number with 0 in the first letter if needed
                if (slicePosition.Split(new[] { '.', ',' })[0].Length == 1)
                {
                    slicePosition = "0" + slicePosition;
                }

                //comands to execute
                //dcmodify.exe VTC0001.DCM -i "(0020,0032)=0\0\25,7" -i "(0020,1041)=25.7" -i "(0018,0050)=1"  -i "(0020,0037)=1\0\0\0\1\0 " -i "(0018,5101)=AP " -i "(0028,0030)=0.125\0.125"
                try
                {
                    // Arguments quote the file path after removing any quotes in it, and every
                    // number has ',' replaced by '.' so the tag values are the same under any
                    // culture.
                    if (appPath != "")
                    {
                        ProcessStartInfo procStartInfo = new ProcessStartInfo();
                        procStartInfo.FileName = appPath;
                        procStartInfo.UseShellExecute = false;
                        procStartInfo.CreateNoWindow = true;
                        // The tags set position (0\0\slice position), slice location, spacing,
                        // orientation (1\0\0\0\1\0), view position AP and pixel spacing; the slice
                        // location drops the last character, so "49.875" is written as "49.87".
                        procStartInfo.Arguments = "\"" + filePath.Replace("\"", "") + "\""
                                                      + " -i \"(0020,0032)=0\\0\\" + slicePosition.Replace(',', '.') + " \"" +
                                                      " -i \"(0020,1041)=" + slicePosition.Substring(0, slicePosition.Length - 1).Replace(',', '.') + " \" " +
                                                      "-i \"(0018,0050)=" + sliceSpacing.Replace(',', '.') + " \" " +
                                                      "-i \"(0020,0037)=1\\0\\0\\0\\1\\0 \" " +
                                                      "-i \"(0018,5101)=AP \" " +
                                                      "-i \"(0028,0030)=" + sliceSpacing.Replace(',', '.') + "\\" + sliceSpacing.Replace(',', '.');
                        // Waits for dcmodify to finish before the file is read back, so the import
                        // sees the edited tags.
                        Process.Start(procStartInfo).WaitForExit();
                        WriteLog("ADDING NEW TAGS: (0020,0032)=0\\0\\" + slicePosition.Replace(',', '.') + "     (0020, 1041)=" + slicePosition.Substring(0, slicePosition.Length - 1).Replace(',', '.'));
                        WriteLog("ADDING1 NEW TAGS: " + procStartInfo.Arguments);
                        // Reads the edited file back into the stub image; if this or dcmodify
                        // fails, the catch logs it and the frame keeps its first export.
                        imgstub.ImportDicomImage(cacheFolder + filename);
                        filesToDelete.Add(cacheFolder + filename + ".bak");

                    }

                }
                catch (Exception ee)
                {
                    WriteLog("ADDING NEW TAGS: " + "exePath or filePath is not correct " + ee.Message);
                }

                // The copy pair is added even when editing failed, so the exported cache file
                // still replaces the series image file.
                filesToCopyPast.Add(new CopyPast(outfilename, toOutfilename));
            }
            // The copy overwrites each series image file with its cache file; failures are ignored
            // one file at a time.
            foreach (var copy in filesToCopyPast)
            {
                try
                {
                    System.IO.File.Copy(copy.from, copy.to, true);
                }
                catch { }
            }
            // Only the dcmodify backups are removed; the edited DICOM files stay in the cache
            // folder.
            foreach (var fileToDelete in filesToDelete)
            {
                try
                {
                    System.IO.File.Delete(fileToDelete);
                }
                catch { }
            }
            progressForm.Close();
        }

        //// rotate method
        public static BitmapSource RotateImage(BitmapSource source, int angle)
        {
            // Wraps the source in a TransformedBitmap without copying pixels; the angles used here
            // are multiples of 90 degrees.
            var rotatedBitmap = new TransformedBitmap();
            rotatedBitmap.BeginInit();
            rotatedBitmap.Source = source;
            var rotateTransform = new System.Windows.Media.RotateTransform(angle);
            rotatedBitmap.Transform = rotateTransform;
            rotatedBitmap.EndInit();
            return rotatedBitmap;
        }

        /// <summary>
        /// Path of the file being processed by the latest AutoAcquireImage call.
        /// </summary>
        private string currentImage;
        /// <summary>
        /// Fills the host image with the next queued file. The steps run in this order: dequeue,
        /// decode the first frame, rotate by view type, detect the modality from the file's last
        /// text line, stretch low-contrast images, find the brightest value, invert into a new
        /// buffer, read device and pixel size from embedded XML, set the image attributes, and copy
        /// the result into the host image. Volume files also get a child CT series filled by
        /// addTiffToSeries.
        /// </summary>
        public void AutoAcquireImage([In, MarshalAs(UnmanagedType.IDispatch)]object pImage, [In, MarshalAs(UnmanagedType.IDispatch)] object pViewSetItem)
        {
            if (pImage == null || pViewSetItem == null)
            {
                WriteLog("[AcquireImage] error: null input");
                throw new Exception("Null pointers");
            }
            WriteLog("[AcquireImage]AcquireImage start");
            // An empty queue throws before anything is dequeued; once dequeued, the entry is gone
            // even if a later step throws.
            if (_module.imagesQueue.Count == 0)
            {
                WriteLog("[AcquireImage] error: no Images");
                throw new Exception("No Images to process");
            }
            // The queue entry supplies both the file path and the image type that decides whether
            // rotation applies.
            var info = _module.imagesQueue.Dequeue();
            string imagePath = info.imageFilePath;
            currentImage = imagePath;
            WriteLog("[AcquireImage] imagePath: " + imagePath);
            ICDRImage2 image = pImage as ICDRImage2;


            ICDRViewSetItem viewsetitem = pViewSetItem as ICDRViewSetItem;

            // image flags needed
            WriteLog("[AcquireImage] viewsetitem imageUID: " + viewsetitem.ImageUID);
            WriteLog("[AcquireImage] viewsetitem number: " + viewsetitem.Number);
            WriteLog("[AcquireImage] viewsetitem order: " + viewsetitem.Order);
            WriteLog("[AcquireImage] viewsetitem orientation: " + viewsetitem.Orientation);
            WriteLog("[AcquireImage] viewsetitem seriesUID: " + viewsetitem.SeriesUID);
            WriteLog("[AcquireImage] viewsetitem Source: " + viewsetitem.Source);
            WriteLog("[AcquireImage] viewsetitem Type: " + viewsetitem.Type);

            WriteLog("[AcquireImage] image ImageSource: " + image.ImageSource);
            WriteLog("[AcquireImage] image ImageType: " + image.ImageType);
            WriteLog("[AcquireImage] image PlanarCongig: " + image.PlanarConfig);
            WriteLog("[AcquireImage] image SensorMode: " + image.SensorMode);
            WriteLog("[AcquireImage] image SensorNumber: " + image.SensorNumber);
            WriteLog("[AcquireImage] image SensorType: " + image.SensorType);
            WriteLog("[AcquireImage] image UID: " + image.UID);

            // The series may be null; this is only logged here, and later steps check it before
            // use.
            ICDRSeries series = image.GetSeries();
            if (series == null)
            {
                WriteLog("[AcquireImage] no series for you, sir!");
            }
            else
            {
                WriteLog("[AcquireImage] series UID " + series.UID);
            }

            if (image == null || viewsetitem == null)
            {
                // just stop if we didn't get both
                WriteLog("[AcquireImage] error: null queryInterface");
                throw new Exception("QueryInterface error");
            }
            WriteLog("[AcquireImage] QueryInterface");

            // Create an unassigned image 
            CDRDATALib.CDRDataFactory factory = (CDRDATALib.CDRDataFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("169591B7-5A92-11D5-81EA-00B0D0403E92")));
            WriteLog("[AcquireImage] Factory");
            ICDRImage2 CDRimage = factory.CreateUnassignedImage() as ICDRImage2;
            WriteLog("[AcquireImage] CreateUnassigned");
            if (CDRimage == null)
            {
                // just stop if we didn't get an image object
                WriteLog("[AcquireImage] AcquireImage invalid unassigned image from factory");
                throw new Exception("Invalid anassigned image from factory");
            }
            // Clears any content in the scratch image before attributes are set.
            CDRimage.Clear();
            // Acquire image data
            WriteLog("[AcquireImage] AcquireNewImage");
            BitmapSource oneframe = null;


            {
                // OnLoad decodes the frame fully while the stream is open, so frame 0 is still
                // usable after the using block closes the file.
                using (Stream file = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    WriteLog("[AcquireImage] Read");
                    TiffBitmapDecoder decoder = new TiffBitmapDecoder(file, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    WriteLog("[AcquireImage] Decode");
                    oneframe = decoder.Frames[0];
                    if (decoder.Metadata != null)
                    {
                        WriteLog("[AcquireImage] image metadata: " + decoder.Metadata.Title);
                    }
                    else
                    {
                        WriteLog("[AcquireImage] No metadata :( ");
                    }
                }
            }




            // ROTATE
            int angle = 0;
            // Panoramic images keep angle 0; the others rotate by view type and, for some types,
            // by orientation.
            if (info.imageType != IAM_API.eNciImageState.nci_image_panoramic)
            {
                switch (viewsetitem.Type)
                {
                    case 1://Left Max
                        angle = 0;
                        break;
                    case 7://Mandibular
                        // Orientation 1 swaps the angle for these types: Mandibular turns 270
                        // degrees instead of 0.
                        angle = viewsetitem.Orientation == 1 ? 270 : 0;
                        break;
                    case 2://Maxillary
                        angle = viewsetitem.Orientation == 1 ? 90 : 0;
                        break;
                    case 4://Left Bite
                        angle = viewsetitem.Orientation == 1 ? 270 : 180;
                        break;
                    case 5://Right Bite
                        angle = viewsetitem.Orientation == 1 ? 270 : 0;
                        break;
                    case 6://Left Mand
                        angle = 180;
                        break;
                    case 8://Right Mand
                        angle = 180;
                        break;
                    default:
                        break;
                }

            }
            // Rotation is always applied, even for 0; the angle is also stored later in the
            // image's Rotation attribute.
            oneframe = RotateImage(oneframe, angle);

            WriteLog("[AcquireImage] oneframe");
            int oneFrameWidth = oneframe.PixelWidth;
            int oneFrameHeight = oneframe.PixelHeight;
            // The stride comes from the rotated frame, so a 90 or 270 degree turn swaps the width
            // and height used for the buffers.
            int oneFrameStride = (oneFrameWidth * oneframe.Format.BitsPerPixel + 7) / 8;
            int oneFrameStrideHeight = oneframe.PixelHeight * oneFrameStride;
            Byte[] oneFramePixelData = new byte[oneFrameStrideHeight];
            // A second buffer of the same size receives the inverted pixels, while the original
            // buffer keeps the uninverted data for the CBCT and RGB cases.
            Byte[] oneFramePixelDataNew = new byte[oneFrameStrideHeight];


            oneframe.CopyPixels(oneFramePixelData, oneFrameStride, 0);
            // "OT" is replaced in every case where the file exists; if the file is missing, it
            // stays "OT" and the contrast step still runs.
            string modality = "OT";
            WriteLog("Find modality of picture");
            string lastLine = "";

            if (File.Exists(imagePath))
            {
                // The TIFF is read as text and the last line is kept, which holds a modality name
                // after the image data.
                StreamReader reader = new StreamReader(imagePath);
                string line;
                while ((line = reader.ReadLine()) != null) { lastLine = line; }
                lastLine = lastLine.Trim().ToLower();
                string letters = "";
                foreach (char ch in lastLine)
                {
                    // Keeps only lowercase letters, spaces and hyphens, so a trailing "Computed
                    // Tomography\r" matches "computed tomography" and gives CT.
                    if ((ch >= 'a' && ch <= 'z') || ch == ' ' || ch == '-')
                        letters += ch;
                }
                switch (letters)
                {
                    case "audio":
                        modality = "AU";
                        break;
                    case "biomagnetic imaging":
                        modality = "BI";
                        break;
                    case "color flow doppler":
                        modality = "CD";
                        break;
                    case "computed radiography":
                        modality = "CR";
                        break;
                    case "computed tomography":
                        modality = "CT";
                        break;
                    case "duplex doppler":
                        modality = "DD";
                        break;
                    case "diaphanography":
                        modality = "DG";
                        break;
                    case "digital subtraction angiography":
                        modality = "DSA";
                        break;
                    case "digital radiography":
                        modality = "DX";
                        break;
                    case "electrocardiography":
                        modality = "ECG";
                        break;
                    case "cardiac electrophysiology":
                        modality = "EPS";
                        break;
                    case "endoscopy":
                        modality = "ES";
                        break;
                    case "general microscopy":
                        modality = "GM";
                        break;
                    case "hard copy":
                        modality = "HC";
                        break;
                    case "hemodynamic waveform":
                        modality = "HD";
                        break;
                    case "intraoral":
                        modality = "IO";
                        break;
                    case "intravascular ultrasound":
                        modality = "IVUS";
                        break;
                    case "laser surface scan":
                        modality = "LS";
                        break;
                    case "mammography":
                        modality = "MG";
                        break;
                    case "magnetic resonance":
                        modality = "MR";
                        break;
                    case "nuclear medicine":
                        modality = "NM";
                        break;
                    case "optical coherence tomography":
                        modality = "OCT";
                        break;
                    case "ophthalmic photography":
                        modality = "OP";
                        break;
                    case "ophthalmic mapping":
                        modality = "OPM";
                        break;
                    case "ophthalmic refraction":
                        modality = "OPR";
                        break;
                    case "ophthalmic visual field":
                        modality = "OPV";
                        break;
                    case "presentation state":
                        modality = "PR";
                        break;
                    case "positron emission tomography":
                        modality = "PET";
                        break;
                    case "panoramic":
                        modality = "PX";
                        break;
                    case "registration":
                        modality = "REG";
                        break;
                    case "radio fluoroscopy":
                        modality = "RF";
                        break;
                    case "radiographic imaging":
                        modality = "RG";
                        break;
                    case "thermography":
                        modality = "TG";
                        break;
                    case "ultrasound":
                        modality = "US";
                        break;
                    case "external - camera photography":
                        modality = "XC";
                        break;
                    // "volume" is mapped to CBCT, which later picks the uninverted data and
                    // creates the child CT series.
                    case "volume":
                        modality = "CBCT";
                        break;
                    // Any text that matches no name is treated as intra-oral.
                    default:
                        modality = "IO";
                        break;
                }
                if (modality == "")
                {
                    modality = "IO";
                }
                reader.Dispose();
                reader.Close();
                WriteLog("Modality : " + modality);
            }

            // The contrast check looks only at the red channel, through GetPixel on a second
            // decode of the file, and is skipped for volumes.
            if (modality != "CBCT")
            {
                int min = 255, max = 0;
                using System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(imagePath);
                for (int i = 0; i < bmp.Width; i++)
                {
                    for (int j = 0; j < bmp.Height; j++)
                    {
                        int pixval = bmp.GetPixel(i, j).R;
                        if (max < pixval)
                            max = pixval;
                        if (min > pixval)
                            min = pixval;
                    }
                }
                // Contrast is the red range as a fraction of 255; a range of 50 to 200 gives 150 /
                // 255 = 0.59, below 0.8, so the data is widened.
                double contrast = (max - min) / (double)255;
                if (contrast < 0.8)
                {
                    // Writes a darkest and a brightest value into the first bytes of the first
                    // row: at 8 bits, pixel 0 becomes 0 and pixel 1 becomes 255, and at 16 bits
                    // pixel 0 becomes 0 and pixel 1 becomes 65535.
                    if (oneframe.Format.BitsPerPixel <= 8)
                    {
                        // These writes go into the buffer before the brightness scan below, so the
                        // scan's maximum includes them.
                        oneFramePixelData[0] = 0;
                        oneFramePixelData[1] = 255;
                    }
                    else if (oneframe.Format.BitsPerPixel <= 12)
                    {
                        oneFramePixelData[0] = 0;
                        oneFramePixelData[1] = 16;
                        oneFramePixelData[2] = 255;
                    }
                    else if (oneframe.Format.BitsPerPixel <= 16)
                    {
                        oneFramePixelData[0] = 0;
                        oneFramePixelData[1] = 0;
                        oneFramePixelData[2] = 255;
                        oneFramePixelData[3] = 255;
                    }
                    else if (oneframe.Format.BitsPerPixel <= 24)
                    {
                        oneFramePixelData[0] = 0;
                        oneFramePixelData[1] = 0;
                        oneFramePixelData[2] = 0;
                        oneFramePixelData[3] = 255;
                        oneFramePixelData[4] = 255;
                        oneFramePixelData[5] = 255;
                    }
                    else if (oneframe.Format.BitsPerPixel <= 32)
                    {
                        oneFramePixelData[0] = 0;
                        oneFramePixelData[1] = 0;
                        oneFramePixelData[2] = 0;
                        oneFramePixelData[3] = 0;
                        oneFramePixelData[4] = 255;
                        oneFramePixelData[5] = 255;
                        oneFramePixelData[6] = 255;
                        oneFramePixelData[7] = 255;
                    }


                }
            }
         
            CDRimage.Width = oneFrameWidth;
            CDRimage.Height = oneFrameHeight;
            // Bytes per pixel rounded up: 8 bits give 1, 12 or 16 bits give 2, and 24 bits give 3.
            int bytesperpixel = (oneframe.Format.BitsPerPixel + 7) / 8;
            // Multi-byte samples are read as little-endian 16-bit values from the first two bytes
            // of each pixel; only the maximum is used afterward.
            UInt16 min1 = UInt16.MaxValue, max1 = 0;
            if (bytesperpixel > 1)
            {
                unsafe
                {
                    for (int y = 0; y < oneFrameHeight; y++)
                    {
                        int index = oneFrameStride * y;
                        for (int x = 0; x < oneFrameWidth; x++)
                        {
                            UInt16 val = (UInt16)(oneFramePixelData[index + x * bytesperpixel] | (oneFramePixelData[index + x * bytesperpixel + 1] << 8));
                            if (val > max1)
                                max1 = val;
                            else if (val < min1)
                                min1 = val;
                        }
                    }
                }
            }
            else
            {
                unsafe
                {
                    for (int y = 0; y < oneFrameHeight; y++)
                    {
                        int index = oneFrameStride * y;
                        for (int x = 0; x < oneFrameWidth; x++)
                        {
                            byte val = oneFramePixelData[index + x];
                            if (val > max1)
                                max1 = val;
                            else if (val < min1)
                                min1 = val;
                        }
                    }
                }
            }
            // The bit depth written to the image: 12 for multi-byte input and 8 for single-byte
            // input.
            short newBitsPerPixel = 8;
            // Inversion ceiling from the brightest value: q is the fewest bits that hold max1, and
            // val_max is 2^q - 1 >= max1. For max1 = 4000, q = 12 and val_max = 4095. For an
            // 8-bit max1 of 200, q = 8 and val_max = 255.
            int q = 0;
            while ((1 << q) - 1 < max1) q++;
            // When max1 is 0, the loop leaves q at 0 and val_max at 0.
            UInt16 val_max = (UInt16)((1 << q) - 1); // 2 pow q - 1;
            // Multi-byte pixels are inverted against val_max and shifted right by 4: with val_max
            // 4095, a raw 1000 gives 3095 and then 193, stored little-endian in the new buffer.
            if (bytesperpixel > 1)
            {
                unsafe
                {
                    for (int y = oneFrameHeight - 1; y >= 0; y--)
                    {
                        int index = oneFrameStride * y;
                        for (int x = 0; x < oneFrameWidth; x++)
                        {


                            UInt16 val = (UInt16)(val_max - (UInt16)(oneFramePixelData[index + x * bytesperpixel] | (oneFramePixelData[index + x * bytesperpixel + 1] << 8)));
                            val = (UInt16)(val >> 4);
                            oneFramePixelDataNew[index + x * bytesperpixel] = (Byte)(val & 0x00FF);
                            oneFramePixelDataNew[index + x * bytesperpixel + 1] = (Byte)((val & 0xFF00) >> 8);
                        }
                    }
                }
                // After the shift, values fit in 12 bits only when val_max is 65535; the depth is
                // set to 12 regardless.
                newBitsPerPixel = 12;
            }
            else
            {
                unsafe
                {
                    for (int y = oneFrameHeight - 1; y >= 0; y--)
                    {
                        int index = oneFrameStride * y;
                        for (int x = 0; x < oneFrameWidth; x++)
                        {

                            // Single-byte pixels are inverted without a shift: with val_max 255, a
                            // raw 40 becomes 215.
                            Byte val = (Byte)((Byte)val_max - oneFramePixelData[index + x]);

                            oneFramePixelDataNew[index + x] = val;
                        }
                    }
                }
                newBitsPerPixel = 8;
            }
            // Default pixel size in microns, used when the embedded XML is missing or has no pixel
            // size element.
            short micronsPerPixel = 19;
            try
            {
                using System.Drawing.Image myimage = new System.Drawing.Bitmap(imagePath);
                System.Drawing.Imaging.PropertyItem[] myPropertyItems = myimage.PropertyItems;
                string xmlString = "";
                // Every property item is logged as text, and the last one longer than ten
                // characters is taken as the XML document.
                foreach (System.Drawing.Imaging.PropertyItem _propertyItem in myPropertyItems)
                {
                    WriteLog("METODATA: " + Encoding.UTF8.GetString(_propertyItem.Value));
                    if (Encoding.UTF8.GetString(_propertyItem.Value).Length > 10)
                    {
                        xmlString = Encoding.UTF8.GetString(_propertyItem.Value);
                    }

                }
                XmlDocument doc = new XmlDocument();
                // Without a resolver, external entities and DTDs named in the embedded XML are not
                // fetched.
                doc.XmlResolver = null;
                try
                {
                    doc.LoadXml(xmlString);
                }
                catch
                {
                }
                // If the XML failed to load, DocumentElement is null. Enumerating it then throws
                // into the outer catch, and all metadata-derived values keep their defaults,
                // including micronsPerPixel 19.
                XmlNode root = doc.DocumentElement;
                string pixelType = "";
                // Only the root's direct children and their direct children are examined.
                foreach (XmlNode node in root)
                {
                    if (node.Name.Contains("device"))
                    {
                        // A device element must have all four attributes; a missing one gives a
                        // null item, and the exception skips the rest of the metadata.
                        string manufacturer = node.Attributes.GetNamedItem("manufacturer").Value;
                        string deviceType = node.Attributes.GetNamedItem("TYPE").Value;
                        string deviceName = node.Attributes.GetNamedItem("name").Value;
                        string deviceSN = node.Attributes.GetNamedItem("SN").Value;

                        CDRimage.SensorType = deviceType;
                        CDRimage.SensorNumber = deviceSN;

                        WriteLog("deviceManufacturer: " + manufacturer);
                        WriteLog("deviceType: " + deviceType);
                        WriteLog("deviceName: " + deviceName);
                        WriteLog("DeviseSN: " + deviceSN);
                    }
                    if (node.Name.Contains("pixeldata"))
                    {
                        string digits = "";
                        // Keeps only the digits of the pixel type, so "uint16" becomes "16 bits no
                        // LUT "; a type without digits leaves it empty.
                        pixelType = node.Attributes.GetNamedItem("type").Value;
                        foreach (char cc in pixelType)
                        {
                            if (Char.IsDigit(cc))
                                digits += cc;
                        }
                        pixelType = digits;
                        if (pixelType != "")
                            pixelType += " bits no LUT ";
                    }
                    foreach (XmlNode child in node)
                    {
                        if (child.Name.Contains("pixel_size_mm") || child.Name.Contains("voxel_size_mm"))
                        {
                            string xx = child.Attributes.GetNamedItem("x").Value;
                            string yy = child.Attributes.GetNamedItem("y").Value;
                            string psize = xx + @"\" + yy;
                            // Only x is used: a pixel size of "0.019" mm gives 19 microns; the
                            // value is parsed with the invariant culture so a '.' separator works
                            // under any locale.
                            micronsPerPixel = (short)(Convert.ToDouble(xx.Trim(), System.Globalization.CultureInfo.InvariantCulture) * 1000.0);

                            CDRimage.MicronsPerPixel = micronsPerPixel;
                            CDRimage.MicronsPerPixelCal = micronsPerPixel;
                            // SamplesPerPixel is set to 1 again with the other attributes after
                            // this block, so this value does not last.
                            CDRimage.SamplesPerPixel = micronsPerPixel;
                            WriteLog("Pixel_size_mm: " + psize);
                        }
                        if (child.Name.Contains("xray"))
                        {
                            string kv = child.Attributes.GetNamedItem("kv").Value;
                            string mA = child.Attributes.GetNamedItem("ma").Value;
                            string msec = child.Attributes.GetNamedItem("msec").Value;

                            // The dap attribute is optional: when it is missing, the null item
                            // throws, and the catch builds the same text without the dose part.
                            try
                            {
                                string dap = child.Attributes.GetNamedItem("dap").Value;

                                string xray = "";
                                if (kv != "" && mA != "")
                                {
                                    xray = kv + "kV " + mA + "mA";
                                }
                                if (msec != "")
                                {
                                    // Exposure time is converted from milliseconds to whole
                                    // seconds by truncation: "1500" gives 1sec and "250" gives
                                    // 0sec.
                                    xray += " " + (int)(Convert.ToDouble(msec.Trim(), System.Globalization.CultureInfo.InvariantCulture) / 1000.0) + "sec";
                                }
                                if(dap != "")
                                {
                                    xray += " "+ dap+ "mGyCm2";
                                }
                                // The result looks like "16 bits no LUT (70kV 7mA 0sec 12mGyCm2)".
                                CDRimage.SensorMode = pixelType + "(" + xray + ")";
                            }
                            catch
                            {
                                string xray = "";
                                if (kv != "" && mA != "")
                                {
                                    xray = kv + "kV " + mA + "mA";
                                }
                                if (msec != "")
                                {
                                    xray += " " + (int)(Convert.ToDouble(msec.Trim(), System.Globalization.CultureInfo.InvariantCulture) / 1000.0) + "sec";
                                }
                                CDRimage.SensorMode = pixelType + "(" + xray + ")";
                            }
                        }
                    }
                    if (node.Name.Contains("exam"))
                    {
                        myimage.Dispose();
                    }
                }

            }
            catch
            {
                WriteLog("METADATA: not correct mtadata");
            }
            CDRimage.Comments = Path.GetFileName(imagePath);
            CDRimage.ImageDate = DateTime.Now;
            CDRimage.AcqDate = DateTime.Now;
            CDRimage.Width = oneFrameWidth;
            CDRimage.Height = oneFrameHeight;
            // Depth and BitsStored take the new bit depth, while BitsAlloc keeps the decoded
            // width: 16-bit input gives 16 allocated, 12 stored and high bit 11.
            CDRimage.Depth = newBitsPerPixel;
            CDRimage.BitsAlloc = (short)oneframe.Format.BitsPerPixel;
            CDRimage.BitsStored = newBitsPerPixel;
            CDRimage.HighBit = (short)(newBitsPerPixel - 1);
            CDRimage.PixelRep = 0;
            CDRimage.SamplesPerPixel = 1;
            // Inverted data is flagged MONOCHROME1; the CBCT branch below sets MONOCHROME2 again
            // and uses the uninverted buffer.
            CDRimage.Photometric = CDRDATALib.PHOTOMETRIC_REPRESENTATION.PHOTO_REP_MONOCHROME1;
            CDRimage.Rotation = (short)angle;
            CDRimage.HorizontalFlip = true;

            // A null sensor type, left when the metadata had no device element, becomes an empty
            // string.
            CDRimage.SensorType = CDRimage.SensorType ?? "";
            object pixels = oneFramePixelDataNew;
            if (modality == "CBCT")
            {
                CDRimage.Photometric = CDRDATALib.PHOTOMETRIC_REPRESENTATION.PHOTO_REP_MONOCHROME2;
                pixels = oneFramePixelData;
            }
            // 24-bit frames are stored as 8-bit RGB with three samples per pixel, from the
            // uninverted buffer; this overrides the CBCT and inversion choices above.
            if (oneframe.Format.BitsPerPixel == 24)
            {
                WriteLog("[AcquireImage] bitsper pixel");
                CDRimage.BitsAlloc = 8;
                CDRimage.BitsStored = 8;
                CDRimage.Depth = 8;
                CDRimage.HighBit = 8-1;
                CDRimage.Photometric = CDRDATALib.PHOTOMETRIC_REPRESENTATION.PHOTO_REP_RGB;
                CDRimage.SamplesPerPixel = 3;

                // Swaps the first and third byte of each triple, turning BGR order into RGB; the
                // loop runs over the whole buffer, row padding included.
                for (int i = 0; i < oneFrameStrideHeight; i += 3)
                {
                    byte temp = oneFramePixelData[i];
                    oneFramePixelData[i] = oneFramePixelData[i + 2];
                    oneFramePixelData[i + 2] = temp;
                }
                pixels = oneFramePixelData;
            }
            // Pixels are written at the decoded bit width, with the bit depth given by the
            // attributes set above.
            CDRimage.PutPixelsSingleDim(oneFrameWidth, (short)oneframe.Format.BitsPerPixel, ref pixels);
            // Copies the finished scratch image into the host's image object.
            image.CopyFrom(CDRimage, 0);

            // An unassigned host image has no series: then only the pixels and attributes are set.
            if (series != null) series.Modality = modality;
            if (modality == "CBCT" && series != null)
            {
                // The parent series of a volume is marked "OT", and its slices go to the new child
                // series.
                series.Modality = "OT";
            }
            // Create a child series
            if (modality == "CBCT" && series != null)
            {
                CDRDATALib.ICDRStudy study = series.GetStudy();
                CDRDATALib.ICDRSeries child_series = study.CreateSeries();
                child_series.Modality = "CT";
                child_series.Number = "1";
                WriteLog("[Calmelin---] Modality == CBCT");
                // Every frame of the same TIFF is added to the child series with the pixel size
                // read from the metadata.
                addTiffToSeries(child_series, imagePath, micronsPerPixel);
                study.Update();
                // The host image's comment holds the child series UID, which links the projection
                // to its volume.
                image.Comments = child_series.UID;
            }
            WriteLog("[AcquireImage] finished");

        }

		// Return the acquisition status from the sample module
        public int GetImageStatus()
        {
            // Until the patient has been sent, the status is reported as image available; after
            // that it comes from _module.getStatus(false).
            if (!IsPatientInit)
                return (int)ImageStatus.AA_IMAGE_AVAILABLE;
            return (int)_module.getStatus(false);
        }
 
                // Used to modify then Viewset to be used or used as a sample

        public Boolean EditViewSet([In, MarshalAs(UnmanagedType.IDispatch)] object pViewSet, [In] Boolean bFlipped = false)
        {
            // Accepts any view set unchanged and always reports success.
            WriteLog("[Calmelin]EditViewSet");
            return true;
        }

        /// <summary>
        /// Shows the device selection dialog
        /// </summary>
        public void ShowPropertiesDialog()
        {
            WriteLog("[Calmelin]ShowPropertiesDialog");
            // Same selection call as in the AutoAcquire setter, but with the third flag false; the
            // module's modality is taken whether or not selection succeeds.
            _module.SelectBrand(_modality, true, false, true, _parentWindow);
            _modality = _module.modality;
        }

        #endregion

        /// <summary>
        /// Values are implicit and count from 0, so AA_IMAGE_AVAILABLE is 5; GetImageStatus returns
        /// these as ints, and reordering the members would change what the host receives.
        /// </summary>
        public enum ImageStatus
        {
            AA_NO_AUTO_ACQUIRE,		// Non-CDR acquisition mode, no need to check
            AA_NO_HARDWARE,			// Power Off 
            AA_NO_FIRMWARE,			// Power On
            AA_WRONG_SENSOR,		// Wrong sensor and XRayGenerator
            AA_BAD_FIRMWARE,		// Wrong Firmware

            AA_IMAGE_AVAILABLE,		// Image has been acquired
            AA_NOT_READY,			// Not ready for shot
            AA_TRIGGERING,			// Sensor XRay is triggered and waiting for Image
            AA_PARAMS_SET,			// Set the parameter when Sensor is ready
            AA_READY,				// Ready to take a new image
            AA_PROCESSING,			// Processing
            AA_NO_CALIBDATA
        }
    }
}
