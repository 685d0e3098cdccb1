/*
 * Drives a native imaging SDK (the IAM_API calls) through one configuration struct that the
 * constructors fill in and that is passed by reference to NCI_OpenS and NCI_SetS. SelectBrand
 * settles the device brand first, from the current setting, the machine settings XML and an
 * optional WPF dialog. Init then opens the SDK, Update pushes patient data, and getStatus polls
 * one event per call and queues image file info. Uninit force-closes the SDK and clears the queue.
 * Init and Update also start a background thread that keeps the nci_hl process window topmost. The
 * isOpened flag gates the other calls, so the brand can only change between Uninit and Init.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Windows.Threading;
using System.Threading;
using NLog;
using TestModule = ZenviVo.TestModule;

namespace MiteVio
{
    public class IAM_Module
    {
        /// <summary>
        /// Only the brand, patient fields and parent_hwnd change after construction; every change
        /// reaches the SDK at the next NCI_OpenS or NCI_SetS call.
        /// </summary>
        IAM_API.nci_configuration module_nci;
        /// <summary>
        /// Set when NCI_OpenS succeeds or reports the API as already open, and cleared only when
        /// NCI_CloseS succeeds. SetBrand, OpenSettings, ShowAcquisitionDialog and Init all read it.
        /// </summary>
        public bool isOpened;
        /// <summary>
        /// Copied from each image-state event in getStatus.
        /// </summary>
        public int processed_image_index, processed_image_count;

        /// <summary>
        /// Static, so every instance shares it. The path-taking constructor replaces it, and the
        /// ID/name constructor keeps any logger already set.
        /// </summary>
        static NLog.ILogger _logger;
        /// <summary>
        /// Recomputed from the device state of every event that getStatus reads.
        /// </summary>
        public bool isDeviceDisconnected;
        /// <summary>
        /// Static and shared. SelectBrand sets it on entry and clears it before it returns.
        /// </summary>
        public static bool isSelectBrand = true;
        /// <summary>
        /// Cleared by Uninit. When true, SelectBrand skips its dialog as long as the settings file
        /// was read, and SelectBrand returns true.
        /// </summary>
        public bool seted = false;
        /// <summary>
        /// Static. getStatus sets it on a device-connected event and clears it when an image event
        /// is queued.
        /// </summary>
        public static bool isReady = false;

        private string _patientName;
        private string _patientId;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(
           IntPtr hWnd,
           IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        public static void WriteLog(string line)
        {
            // "hh" is the 12-hour clock and "ffffff" gives six fraction digits, so
            // 14:05:09.1234567 logs as "02.05.09.123456".
            _logger.Debug(DateTime.Now.ToString("hh.mm.ss.ffffff") + " : " + line);
        }

        /// <summary>
        /// getStatus enqueues one entry per image-state event. This class itself only adds and
        /// clears entries.
        /// </summary>
        public Queue<AcquiringImageInfo> imagesQueue = new Queue<AcquiringImageInfo>();
        public string modality = "PX";

        /// <summary>
        /// Creates imagePath when it does not exist. The patient id starts as "123" and the patient
        /// name stays unset until Update supplies other values.
        /// </summary>
        public IAM_Module(string imagePath, NLog.ILogger logger)
        {
            _logger = logger;

            module_nci = new IAM_API.nci_configuration();
            module_nci.api_version = IAM_API.NCI_API_VERSION;
            // Stores the marshalled (unmanaged) size of the struct in the struct itself.
            module_nci.struct_size = Marshal.SizeOf(module_nci);
            module_nci.application_id = "calmelin_module";
            module_nci.patient_id = "123";
            module_nci.brand = IAM_API.eNciBrand.nci_brand_undefined;
            module_nci.mode = IAM_API.eNciMode.nci_mode_template;
            module_nci.disable_multilayer_pan = IAM_API.eNciChoice.nci_choice_false;
            module_nci.disable_3d = IAM_API.eNciChoice.nci_choice_false;

            if (!System.IO.Directory.Exists(imagePath))
            {
                System.IO.Directory.CreateDirectory(imagePath);
            }
            module_nci.image_path = imagePath;
            module_nci.image_format = IAM_API.eNciFormat.nci_format_tiff;
            module_nci.volume_format = IAM_API.eNciFormat.nci_format_tiff;
            module_nci.language_iso639_1 = "en";
        }

        /// <summary>
        /// Works like the path constructor, but images go to an ICDRImages folder under the roaming
        /// application-data folder, and the patient id and name come from the arguments.
        /// </summary>
        public IAM_Module(string ID, string name)
        {
            _logger = _logger ?? LogManager.GetCurrentClassLogger();
            module_nci = new IAM_API.nci_configuration();
            module_nci.api_version = IAM_API.NCI_API_VERSION;
            module_nci.struct_size = Marshal.SizeOf(module_nci);
            module_nci.application_id = "calmelin_module";
            module_nci.patient_id = ID;
            module_nci.patient_name = name;
            module_nci.brand = IAM_API.eNciBrand.nci_brand_undefined;
            module_nci.mode = IAM_API.eNciMode.nci_mode_template;
            module_nci.disable_multilayer_pan = IAM_API.eNciChoice.nci_choice_false;
            module_nci.disable_3d = IAM_API.eNciChoice.nci_choice_false;

            if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ICDRImages\\"))
            {
                System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ICDRImages\\");
            }
            module_nci.image_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ICDRImages\\";
            module_nci.image_format = IAM_API.eNciFormat.nci_format_tiff;
            module_nci.volume_format = IAM_API.eNciFormat.nci_format_tiff;
            module_nci.language_iso639_1 = "en";
        }

        /// <summary>
        /// Only stores the values. Update sends them to the SDK whenever its own arguments are
        /// null.
        /// </summary>
        public void SetPatientNameAndId(string patientName, string patientID)
        {
            _patientName = patientName;
            _patientId = patientID;
        }

        /// <summary>
        /// Works out a brand code from 1 to 3 and writes the matching enum into the configuration.
        /// The current brand maps first, with undefined as 1. A readable settings file then
        /// overrides it. A dialog can override both when a parent window handle is given. Returns
        /// true if that dialog was confirmed or seted is true.
        /// </summary>
        public bool SelectBrand(string prevModality, bool allowModalityChange, bool checkForEmpty, bool showSettings = true, IntPtr parentHwnd = new IntPtr())
        {
            isSelectBrand = true;
            int prevBrand = 1; // instrumentariumdental

            switch (module_nci.brand)
            {
                case IAM_API.eNciBrand.nci_brand_instrumentariumdental: prevBrand = 1; break;
                case IAM_API.eNciBrand.nci_brand_soredex: prevBrand = 2; break;
                case IAM_API.eNciBrand.nci_brand_kavo: prevBrand = 3; break;
                case IAM_API.eNciBrand.nci_brand_undefined: prevBrand = 1; break;
                default: break;
            }

            bool hasReadMachineConfig = true;
            try
            {
                XmlDocument doc = new XmlDocument();
                // Without a resolver, external resources that the document refers to are not
                // fetched.
                doc.XmlResolver = null;
                string file_machine = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Schick Technologies\\CDR\\CDRSettings.xml";
                doc.LoadXml(System.IO.File.ReadAllText(file_machine));
                XmlElement root = doc.DocumentElement;
                // The verbatim backslashes in the C# literal match a category name attribute with
                // single backslashes. A missing category, setting or attribute ends in an
                // exception, which the catch below turns into hasReadMachineConfig = false.
                XmlNodeList categories = root.SelectNodes("category[@name='Software\\Schick Technologies, Inc.\\CDR\\PXIAMSDK']");
                XmlElement category = (XmlElement)categories.Item(0);
                XmlNodeList nodes = category.SelectNodes("setting[@name='Brand']");
                // Takes the third attribute. buttonOk_Click in the dialog writes name, type and
                // value in that order, so for its files this is the value.
                string brand = nodes.Item(0).Attributes.Item(2).Value;
                switch (brand)
                    {
                        case "Instrumentarium Dental": prevBrand = 1; break;
                        case "Soredex": prevBrand = 2; break;
                        case "KaVo": prevBrand = 3; break;
                        // Any unrecognised brand text maps to code 3.
                        default: prevBrand = 3; break;
                    }
            }
            catch (Exception)
            {
                // Any failure, including a missing file, keeps prevBrand from the current brand
                // and makes the dialog show whenever a parent handle is given.
                hasReadMachineConfig = false;
            }

            bool ok = false;
            int selectedValue = 1;

            WriteLog("[ShowSelectBrandDialog]");
            if (parentHwnd != IntPtr.Zero)
            {
                // && binds tighter than ||, so the dialog always shows when the file could not be
                // read. Otherwise it shows only when seted, the manual flag and checkForEmpty are
                // all false.
                if (!hasReadMachineConfig || !seted && !TestModule._isManualNow && !checkForEmpty)
                {
                    // The handle must belong to a WPF window in this process, because its
                    // RootVisual is cast to Window.
                    var hwndSource = HwndSource.FromHwnd(parentHwnd);
                    var CalmeLin = hwndSource.RootVisual as Window;

                    System.Exception exception = null;
                    // The dialog runs on the window's dispatcher. Wait blocks this thread until it
                    // finishes, so ok, selectedValue and exception are filled before they are read
                    // below.
                    var operation = CalmeLin.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The owner is disabled while the dialog is open. The finally block
                        // re-enables and refocuses it even when creating or showing the dialog
                        // throws.
                        CalmeLin.IsEnabled = false;
                        CalmeLin.ShowActivated = false;
                        
                        try
                        {
                            var dlg = new WPFSelectBrandDialog(prevModality, prevBrand, allowModalityChange, showSettings);
                            // The module reference lets the dialog's settings button reopen this
                            // SDK session.
                            if (showSettings)
                                dlg.module = this;
                            dlg.Owner = CalmeLin;
                            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            dlg.ShowDialog();
                            ok = dlg.DialogResult.Value;
                            selectedValue = dlg.SelectedValue;
                        }
                        catch (System.Exception ex)
                        {
                            exception = ex;
                        }
                        finally
                        {
                            CalmeLin.ShowActivated = true;
                            CalmeLin.IsEnabled = true;
                            CalmeLin.Focus();
                        }
                    }), DispatcherPriority.Normal, new object[0]);
                    operation.Wait();

                    if (exception != null)
                    {
                        WriteLog(exception.ToString());
                        // An exception from the dispatcher thread is carried out through a
                        // captured variable and rethrown on the caller's thread with its own
                        // stack trace.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
                    }
                }
            }

            switch (selectedValue)
            {
                case 2: module_nci.brand = IAM_API.eNciBrand.nci_brand_soredex; break;
                case 1: module_nci.brand = IAM_API.eNciBrand.nci_brand_instrumentariumdental; break;
                case 3: module_nci.brand = IAM_API.eNciBrand.nci_brand_kavo; break;
            }
            // A confirmed dialog choice replaces the brand from the file or current setting.
            if (ok) prevBrand = selectedValue;
            // prevBrand holds 1, 2 or 3 at this point, so this switch decides the final brand. For
            // example, with no dialog and a file naming brand 2, the brand becomes code 2.
            switch (prevBrand)
            {
                case 2: module_nci.brand = IAM_API.eNciBrand.nci_brand_soredex; break;
                case 1: module_nci.brand = IAM_API.eNciBrand.nci_brand_instrumentariumdental; break;
                case 3: module_nci.brand = IAM_API.eNciBrand.nci_brand_kavo; break;
            }
            isSelectBrand = false;
            return ok || seted;
        }

        /// <summary>
        /// Refused while the SDK is open. A caller must call Uninit first, as the dialog's settings
        /// button does.
        /// </summary>
        public bool SetBrand(IAM_API.eNciBrand brand)
        {
            if (isOpened)
                return false;
            module_nci.brand = brand;
            return true;
        }

        /// <summary>
        /// A 0/1 flag that lets only one topmost poller run per instance.
        /// </summary>
        private int topMostPolling;

        /// <summary>
        /// Polls every 300 ms until a process named nci_hl exists and SetWindowPos succeeds on its
        /// main window, so the thread runs until that happens; a call made while this module's
        /// poller runs returns at once.
        /// </summary>
        public void MakeWindTopMost()
        {
            // Exchange returns the previous value, so 1 means another thread is already polling.
            if (Interlocked.Exchange(ref topMostPolling, 1) == 1)
                return;
            bool result = false;
            while (!result)
            {
                Thread.Sleep(300);
                // The name has no extension, and only the first matching process is used.
                var processes = Process.GetProcessesByName("nci_hl");
                if (processes.Count() > 0)
                {
                    WriteLog("[MakeWindTopMost] doing smth!");
                    var proc = processes[0];
                    IntPtr HWND_TOPMOST = new IntPtr(-1);
                    // The flags are SWP_NOSIZE, SWP_NOMOVE and SWP_SHOWWINDOW, so position and
                    // size stay the same. If the process has no main window yet, the call fails
                    // and the loop keeps polling.
                    result = SetWindowPos(proc.MainWindowHandle, HWND_TOPMOST, 0, 0, 0, 0,
                        0x0002 | 0x0001 | 0x0040);
                }
                else
                {
                    WriteLog("[MakeWindTopMost] not doing anyth!");
                }
            }
            WriteLog("[MakeWindTopMost] thread exit");
            // Resetting the flag lets a later Init or Update start a new poller.
            topMostPolling = 0;
        }

        /// <summary>
        /// Opens the SDK once. A repeat call while open logs a message and returns false.
        /// </summary>
        public bool Init()
        {
            bool retVal = true;
            if (isOpened)
            {
                WriteLog("[Calmelin_IAM]Can't init API, it is already opened");
                retVal = false;
            }
            else
            {
                // An undefined brand is opened as code 1's enum, the same default that SelectBrand
                // uses.
                if (module_nci.brand == IAM_API.eNciBrand.nci_brand_undefined)
                {
                    module_nci.brand = IAM_API.eNciBrand.nci_brand_instrumentariumdental;
                }
                if (IAM_API.NCI_OpenS(ref module_nci) < 0)
                {
                    string err_message = GetLastError();
                    WriteLog("[IAM_sdk] Open: " + err_message);
                    retVal = false;
                    // When the SDK reports that it is already open, that counts as success and the
                    // module marks itself opened.
                    if (err_message.Contains("already"))
                    {
                        retVal = true;
                        isOpened = true;
                    }
                }
                else
                {
                    isOpened = true;
                    WriteLog("[IAM_sdk] Opening done");
                }
            }
            // A topmost thread starts on every call, even when opening failed; it ends at once
            // while an earlier one still polls.
            System.Threading.Thread thrd = new Thread(() => { MakeWindTopMost(); });
            thrd.IsBackground = true;
            thrd.Start();
            return retVal;
        }

        /// <summary>
        /// A null argument keeps the stored value, and a non-null one replaces it. For example,
        /// after SetPatientNameAndId("B", "7"), a call to Update("A", null) sends name "A" and id
        /// "7". isOpened is not checked.
        /// </summary>
        public bool Update(string PatientName = null, string PatientId = null)
        {
            bool retVal = true;
            _patientName = PatientName ?? _patientName;
            if (_patientName != null)
                module_nci.patient_name = _patientName;
            _patientId = PatientId ?? _patientId;
            if (_patientId != null)
                module_nci.patient_id = _patientId;
            if (IAM_API.NCI_SetS(ref module_nci) < 0)
            {
                WriteLog("[IAM_sdk] Update: " + GetLastError());
                retVal = false;
            }
            System.Threading.Thread thrd = new Thread(() => {MakeWindTopMost();});
            thrd.IsBackground = true;
            thrd.Start();          
            return retVal;
        }

        /// <summary>
        /// Clears seted and the image queue even when the forced close fails. In that case isOpened
        /// stays true.
        /// </summary>
        public bool Uninit()
        {
            seted = false;
            bool retVal = true;
            if (IAM_API.NCI_CloseS(IAM_API.eNciCloseArg.nci_close_force) < 0)
            {
                WriteLog("[IAM_sdk] Close: " + GetLastError());
                retVal = false;
            }
            else
            {
                isOpened = false;
                WriteLog("[IAM_sdk] Closing done");
            }
            imagesQueue.Clear();
            return retVal;
        }
        
        /// <summary>
        /// Converts the SDK's last-error pointer as an ANSI string. Any exception during the call
        /// becomes its message text.
        /// </summary>
        public string GetLastError()
        {
            string err_message = "";
            try
            {
                IntPtr message_ptr;
                IAM_API.NCI_GetLastErrorS(out message_ptr);
                err_message = Marshal.PtrToStringAnsi(message_ptr);
            }
            catch(Exception ex)
            {
                err_message = ex.Message;
            }
            return err_message;
        }

        /// <summary>
        /// The handle defaults to zero. Because || short-circuits, settings are not shown if
        /// NCI_SetS fails.
        /// </summary>
        public bool OpenSettings(IntPtr hwnd = new IntPtr())
        {
            bool retVal = true;
            if (isOpened)
            {
                // The parent handle goes to the SDK with the configuration before settings are
                // shown.
                module_nci.parent_hwnd = (ulong) hwnd;
                if (IAM_API.NCI_SetS(ref module_nci) < 0 || IAM_API.NCI_ShowS(IAM_API.eNciShowArg.nci_show_settings) < 0)
                {
                    WriteLog("[IAM_sdk] Show: " + GetLastError());
                    retVal = false;
                }
            }
            else
            {
                WriteLog("[Calmelin_IAM] Can't open settings window! Initialize api first!");
                retVal = false;
            }
            return retVal;

        }

        /// <summary>
        /// Shows the SDK's default acquisition window, and only while opened.
        /// </summary>
        public bool ShowAcquisitionDialog()
        {
            bool retVal = true;
            if (isOpened)
            {
                if (IAM_API.NCI_ShowS(IAM_API.eNciShowArg.nci_show_default) < 0)
                {
                    WriteLog("[IAM_sdk] Show: " + GetLastError());
                    retVal = false;
                }
            }
            else
            {
                WriteLog("[Calmelin_IAM] Can't open acquisition dialog! Initialize api first!");
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Exposes a raw window handle through the WinForms owner interface.
        /// </summary>
        private class WindowWrapper : System.Windows.Forms.IWin32Window
        {

            private IntPtr _hwnd;

            public WindowWrapper(IntPtr handle)
            {

                _hwnd = handle;

            }

            public IntPtr Handle
            {

                get
                {
                    return _hwnd;
                }

            }

        }

        /// <summary>
        /// The file path and image state from one image-state event.
        /// </summary>
        public struct AcquiringImageInfo
        {
            public string imageFilePath;
            public IAM_API.eNciImageState imageType;
        }

        /// <summary>
        /// Waits for one SDK event, with 100 as the timeout argument, and maps it to a status. A
        /// timeout or device event gives AA_TRIGGERING. An image event is queued and gives
        /// AA_IMAGE_AVAILABLE. A closed event or failed call gives AA_NOT_READY. A hidden GUI gives
        /// AA_NO_AUTO_ACQUIRE when oneTake is true; otherwise the acquisition window is shown again
        /// and AA_NOT_READY is returned.
        /// </summary>
        public TestModule.ImageStatus getStatus(bool oneTake = false)
        {
            IAM_API.nci_event_data eventData = new IAM_API.nci_event_data();
            int timeOut = 100;
            int retval = IAM_API.NCI_GetEventS(ref eventData, timeOut);
            // The timeout check comes before the retval >= 0 test, so a timeout is never logged as
            // a failed call.
            if (retval == (int)IAM_API.eNciCallStatus.nci_timeout)
            {
                WriteLog("[IAM_Module] retval == (int) IAM_API.eNciCallStatus.nci_timeout");
                return TestModule.ImageStatus.AA_TRIGGERING;
            }
            if (retval >= 0)
            {
                WriteLog("[Calmelin][MiteVio] event_data: ");
                WriteLog("[Calmelin][MiteVio] trigger_event: " + eventData.trigger_event);
                WriteLog("[Calmelin][MiteVio] device_state: " + eventData.device_state);
                WriteLog("[Calmelin][MiteVio] gui_state: " + eventData.gui_state);
                WriteLog("[Calmelin][MiteVio] image_count: " + eventData.image_count);
                WriteLog("[Calmelin][MiteVio] image_filename: " + eventData.image_filename);
                WriteLog("[Calmelin][MiteVio] image_id: " + eventData.image_id);
                WriteLog("[Calmelin][MiteVio] image_index: " + eventData.image_index);
                WriteLog("[Calmelin][MiteVio] image_state: " + eventData.image_state);
                WriteLog("[Calmelin][MiteVio] patient_id: " + eventData.patient_id);

                isDeviceDisconnected = (eventData.device_state == IAM_API.eNciDeviceState.nci_device_none);

                switch (eventData.trigger_event)
                {
                    case IAM_API.eNciEvent.nci_event_image_state:
                        AcquiringImageInfo acquiringImage = new AcquiringImageInfo();
                        WriteLog("[IAM_sdk] " + eventData.image_filename);
                        acquiringImage.imageFilePath = eventData.image_filename;
                        acquiringImage.imageType = eventData.image_state;
                        imagesQueue.Enqueue(acquiringImage);
                        this.processed_image_index = eventData.image_index;
                        this.processed_image_count = eventData.image_count;
                        // Once the index reaches the count, for example index 3 of 3, the SDK
                        // image is discarded by id. The queued file path stays in the queue.
                        if (eventData.image_index >= eventData.image_count)
                        {
                            WriteLog("[IAM_sdk] Discard with id: " + eventData.image_id);
                            if (IAM_API.NCI_DiscardS(eventData.image_id)<0)
                            {
                                WriteLog("[IAM_sdk] discard error " + GetLastError());
                            }
                        }
                        if (imagesQueue.Count > 0)
                        {
                            isReady = false;
                            return TestModule.ImageStatus.AA_IMAGE_AVAILABLE;
                        }
                        break;
                    case IAM_API.eNciEvent.nci_event_device_state:
                        if (eventData.device_state == IAM_API.eNciDeviceState.nci_device_connected)
                        {
                            isReady = true;
                        }
                        return TestModule.ImageStatus.AA_TRIGGERING;
                    case IAM_API.eNciEvent.nci_event_closed:
                        WriteLog("[IAM_sdk] closed");
                        return TestModule.ImageStatus.AA_NOT_READY;
                    case IAM_API.eNciEvent.nci_event_gui_state:
                        if (eventData.gui_state == IAM_API.eNciGuiState.nci_gui_hidden)
                        {
                            WriteLog("[IAM_sdk] hidden");
                            if (oneTake)
                                return TestModule.ImageStatus.AA_NO_AUTO_ACQUIRE;
                            else
                                ShowAcquisitionDialog();
                        }
                        return TestModule.ImageStatus.AA_NOT_READY;
                }
            }
            else
            {
                WriteLog("[IAM_sdk] GetEvents: " + GetLastError());
                return TestModule.ImageStatus.AA_NOT_READY;
            }
            WriteLog("[IAM_Module] getStatus return AA_NOT_READY");
            return TestModule.ImageStatus.AA_NOT_READY;


        }
    }
}
