/*
 * Wraps the native imaging SDK bound through IAM_API around one configuration struct. The
 * constructor fills that struct with defaults, SelectBrand settles its brand from a saved settings
 * file or a dialog, Init opens the SDK with it, Update and OpenSettings push later changes with
 * NCI_SetS, and Uninit force-closes it. While the SDK is open, a caller polls getStatus, which
 * reads one SDK event per call and queues each reported image in imagesQueue for the caller to
 * drain. Init and Update also start a background poller that keeps the SDK's window topmost. The
 * isOpened flag decides what Init, SetBrand, OpenSettings and ShowAcquisitionDialog may do.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Xml;
using IAM_API = MiteVio.IAM_API;

namespace ZenviVo
{
    public class IAM_Module
    {
        /// <summary>
        /// Static, so shared by every instance; SelectBrand sets it on entry and clears it just
        /// before returning.
        /// </summary>
        public static bool isSelectBrand = true;
        /// <summary>
        /// Static and shared; getStatus sets it true on a device-connected event and false when it
        /// reports an image.
        /// </summary>
        public static bool isReady = false;

        /// <summary>
        /// The configuration passed by ref to NCI_OpenS and NCI_SetS; field changes reach the SDK
        /// only through one of those calls.
        /// </summary>
        IAM_API.nci_configuration module_nci;
        public bool isOpened;

        /// <summary>
        /// Copied from the latest image-state event in getStatus, together with
        /// processed_image_count.
        /// </summary>
        public int processed_image_index;
        public int processed_image_count;
        /// <summary>
        /// Refreshed on every successful event read in getStatus, whatever the event type.
        /// </summary>
        public bool isDeviceDisconnected;
        /// <summary>
        /// Read by SelectBrand: when true, the dialog is skipped unless the settings file failed to
        /// read, and SelectBrand returns true. Uninit resets it to false.
        /// </summary>
        public bool seted = false;

        /// <summary>
        /// Win32 SetWindowPos, used only by MakeWindTopMost to raise the SDK window above others.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        string _patientName;
        string _patientId;


        /// <summary>
        /// Adapts a raw window handle to the WinForms IWin32Window interface, the form WinForms
        /// APIs take for an owner window.
        /// </summary>
        private class WindowWrapper : System.Windows.Forms.IWin32Window
        {
            public WindowWrapper(IntPtr handle)
            {
                _hwnd = handle;
            }

            public IntPtr Handle
            {
                get { return _hwnd; }
            }

            private IntPtr _hwnd;
        }

        /// <summary>
        /// Appends one timestamped line to a text log in a folder under the user's roaming
        /// application data, creating the folder when needed. Any exception, such as the file being
        /// held by another writer, is swallowed, so a logging failure cannot reach the caller.
        /// Example line: "10.05.33.123456 : [IAM_sdk] Opening done".
        /// </summary>
        public static void WriteLog(string line)
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\OnepixModuleLog\";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                // FileMode.Append creates the file if it is missing and positions the stream at
                // its end.
                FileStream fs = new FileStream(path + @"KavoIOModule.txt", FileMode.Append);
                StreamWriter streamWriter = new StreamWriter(fs);
                streamWriter.WriteLine(DateTime.Now.ToString("hh.mm.ss.ffffff") + " : " + line);
                // Closing the writer flushes its buffered text into the file stream.
                streamWriter.Close();
                fs.Dispose();
            }
            catch
            {
            }

        }

        /// <summary>
        /// One image reported by the SDK: the file it was written to and the image state from the
        /// event.
        /// </summary>
        public struct AcquiringImageInfo
        {
            public string imageFilePath;
            public IAM_API.eNciImageState imageType;
        }

        /// <summary>
        /// Filled by getStatus on image-state events and cleared by Uninit; the caller dequeues
        /// entries after getStatus returns AA_IMAGE_AVAILABLE.
        /// </summary>
        public Queue<AcquiringImageInfo> imagesQueue = new Queue<AcquiringImageInfo>();



        /// <summary>
        /// Initialize with image path
        /// Image path: where to store the resulting image that has been acquired, either an existing folder
        /// where the account has write permissions, or a filename.
        ///
        /// </summary>
        public string modality = "IO";
        /// <summary>
        /// Builds the configuration with fixed defaults and creates the image folder when missing;
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        public IAM_Module(string imagePath)
        {
            module_nci = new IAM_API.nci_configuration();
            module_nci.api_version = IAM_API.NCI_API_VERSION;

            // Records the marshalled (unmanaged) size of the struct as computed by Marshal.SizeOf,
            // not its managed size.
            module_nci.struct_size = Marshal.SizeOf(module_nci);
            module_nci.application_id = "calmelin_module";
            // Update overwrites patient_id whenever an id has been supplied through it or
            // SetPatientNameAndId.
            module_nci.patient_id = "123";
            // Stays undefined until SelectBrand or SetBrand sets it; Init replaces undefined with
            // the first brand before opening.
            module_nci.brand = IAM_API.eNciBrand.nci_brand_undefined; //Evaluate from plugin settings.
            module_nci.mode = IAM_API.eNciMode.nci_mode_template;
            module_nci.disable_multilayer_pan = IAM_API.eNciChoice.nci_choice_false;
            module_nci.disable_3d = IAM_API.eNciChoice.nci_choice_false;
            if (!Directory.Exists(imagePath))
            {
                Directory.CreateDirectory(imagePath);
            }
            module_nci.image_path = imagePath;
            module_nci.image_format = IAM_API.eNciFormat.nci_format_tiff; //tiff specified for future convenience
            module_nci.volume_format = IAM_API.eNciFormat.nci_format_tiff;//tiff specified for future convenience

            module_nci.language_iso639_1 = "en";
        }
        /// <summary>
        /// Only stores the values; they reach the SDK on the next Update call.
        /// </summary>
        public void SetPatientNameAndId(string patientName, string patientID)
        {
            _patientName = patientName;
            _patientId = patientID;
        }

        /// <summary>
        /// Shows the brand selection dialog if the previously saved brand could not be read,
        /// or if no destination is set, we are not in manual mode and checkForEmpty is false.
        /// Otherwise the previously saved brand is used.
        /// </summary>
        public bool SelectBrand(string prevModality, bool allowModalityChange, bool checkForEmpty, bool showSettings = true, IntPtr parentHwnd = default(IntPtr))
        {
            isSelectBrand = true;
            // Maps the current brand to the dialog's radio index 1 to 3; undefined maps to 1, the
            // same index as the first brand.
            int prevBrand = 1;
            switch (module_nci.brand)
            {
                case IAM_API.eNciBrand.nci_brand_undefined:
                    prevBrand = 1;
                    break;
                case IAM_API.eNciBrand.nci_brand_soredex:
                    prevBrand = 2;
                    break;
                case IAM_API.eNciBrand.nci_brand_kavo:
                    prevBrand = 3;
                    break;
            }
            // Read previosly selected brand from CDR Settings XML file, update prevBrand if succesfully read
            bool brandFileRead = true;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                string xmlPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
                doc.LoadXml(File.ReadAllText(xmlPath));
                // Takes the first IAMSDK category, its first Brand setting, and that setting's
                // third attribute (index 2), which buttonOk_Click writes as value after name and
                // type. A missing file or node throws, and the catch below marks the read as
                // failed.
                XmlNode brand = ((XmlElement)doc.DocumentElement.SelectNodes("category[@name='Software\\Schick Technologies, Inc.\\CDR\\IAMSDK']").Item(0)).SelectNodes("setting[@name='Brand']").Item(0).Attributes.Item(2);
                string value = brand.Value;
                // Any text other than the first two brand strings, including the third brand's
                // string, maps to index 3.
                if (value == "Instrumentarium Dental") prevBrand = 1;
                else if (value == "Soredex") prevBrand = 2;
                else prevBrand = 3;
            }
            catch (Exception ex)
            {
                // A failed read forces the dialog below whenever a parent window handle is given.
                brandFileRead = false;
                // Log parsing CDRSettings exception
                WriteLog("[IAM_MODULE.SelectBrand] exception in parse xml settings file: " + ex.ToString());
            }

            // ok stays false unless the dialog is confirmed; selectedValue keeps 1 if no dialog
            // runs.
            bool ok = false;
            int selectedValue = 1;
            WriteLog("[ShowSelectBrandDialog]");
            // With no parent handle no dialog is shown; the brand then comes from the file, or
            // from the current configuration if the read failed.
            if (parentHwnd != IntPtr.Zero)
            {
                // "Not seted && !TestModule._isManualNow && !checkForEmpty" means "not calling SetImageDestination and not manual mode and not empty"
                if ((!brandFileRead) || ((!seted) && !(TestModule._isManualNow) && (!checkForEmpty)))
                {

                    // Throws if parentHwnd is not a WPF root window, because source or CalmeLin is
                    // then null.
                    HwndSource source = HwndSource.FromHwnd(parentHwnd);
                    // The cast yields null when the root visual is not a Window.
                    Window CalmeLin = source.RootVisual as Window;
                    Exception ex = null;
                
                    // Runs on the window's dispatcher thread, because WPF windows may only be
                    // touched from their owning thread; a dialog exception is stored in ex so it
                    // can be rethrown on the calling thread.
                    Action showDialog = () =>
                    {
                        // The main window is disabled while the modal dialog is open; the finally
                        // block re-enables and refocuses it even if the dialog throws.
                        CalmeLin.IsEnabled = false;
                        CalmeLin.ShowActivated = false;
                        try
                        {
                            WPFSelectBrandDialog dialog = new WPFSelectBrandDialog(prevModality, prevBrand, allowModalityChange, showSettings);
                            if (showSettings)
                                dialog.module = this;
                            dialog.Owner = CalmeLin; // dialog.ShowDialog() without parent could be shown behind CalmeLin
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            dialog.ShowDialog();
                            ok = (bool)dialog.DialogResult;
                            selectedValue = dialog.SelectedValue;
                        }
                        catch (Exception dialogEx)
                        {
                            ex = dialogEx;
                        }
                        finally
                        {
                            CalmeLin.ShowActivated = true;
                            CalmeLin.IsEnabled = true;
                            CalmeLin.Focus();
                        }
                    };
                    
                    // Wait blocks this thread until the queued lambda has finished, so ok,
                    // selectedValue and ex are set before they are read below.
                    CalmeLin.Dispatcher.BeginInvoke(
                        showDialog,
                        System.Windows.Threading.DispatcherPriority.Normal).Wait();

                    if (ex != null)
                    {
                        WriteLog(ex.ToString());
                        // ExceptionDispatchInfo rethrows the dialog's exception with its original
                        // stack trace; isSelectBrand is then left as set.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
                    }

                    // Sets the brand from the radio choice even on cancel; the switch on prevBrand
                    // below decides the final value.
                    switch (selectedValue)
                    {
                        case 2:
                            module_nci.brand = IAM_API.eNciBrand.nci_brand_soredex;
                            break;
                        case 3:
                            module_nci.brand = IAM_API.eNciBrand.nci_brand_kavo;
                            break;
                        default:
                        case 1:
                            module_nci.brand = IAM_API.eNciBrand.nci_brand_instrumentariumdental;
                            break;
                    }
                    // Only a confirmed choice replaces prevBrand. Example: file holds index 2, the
                    // user picks 3 and cancels, so prevBrand stays 2 and the second brand is used.
                    if (ok) prevBrand = selectedValue;
                }
            }
            // Final brand for every path; any index other than 2 or 3 gives the first brand.
            switch (prevBrand)
            {
                case 2:
                    module_nci.brand = IAM_API.eNciBrand.nci_brand_soredex;
                    break;
                case 3:
                    module_nci.brand = IAM_API.eNciBrand.nci_brand_kavo;
                    break;
                default:
                case 1:
                    module_nci.brand = IAM_API.eNciBrand.nci_brand_instrumentariumdental;
                    break;
            }
            isSelectBrand = false;
            // True after a confirmed dialog or when seted is true; when no dialog ran and seted is
            // false it returns false even though a brand was loaded.
            return ok || this.seted;
        }

        /// <summary>
        /// Returns false without changing the brand while the SDK is open; settingBtn_Click calls
        /// Uninit first for that reason.
        /// </summary>
        public bool SetBrand(IAM_API.eNciBrand brand)
        {
            if (isOpened) return false;
            module_nci.brand = brand;
            return true;
        }

        /// <summary>
        /// 0 while no poller runs, 1 while one does; changed atomically by MakeWindTopMost.
        /// </summary>
        int topMostPolling;

        /// <summary>
        /// Polls every 300 ms until SetWindowPos succeeds on the nci_hl main window. If that
        /// process never appears, the loop never ends and the thread stays alive; a call made while
        /// this module's poller runs returns at once.
        /// </summary>
        public void MakeWindTopMost()
        {
            // Atomic swap: the first caller sees 0 and polls, a concurrent caller sees 1 and
            // returns at once.
            if (Interlocked.Exchange(ref topMostPolling, 1) == 1) return;
            bool result = false;
            while (!result)
            {
                // Sleeps before each attempt, so the first try comes at least 300 ms after the
                // poller starts.
                Thread.Sleep(300);
                var processes = System.Diagnostics.Process.GetProcessesByName("nci_hl");
                if(processes.Count() > 0)
                {
                    WriteLog("[MakeWindTopMost] doing smth!");
                    // Only the first process with the matching name is used.
                    var nciProc = processes[0];
                    IntPtr HWND_TOPMOST = new IntPtr(-1);
                    
                    // HWND_TOPMOST (-1) with SWP_NOSIZE, SWP_NOMOVE and SWP_SHOWWINDOW keeps size
                    // and position and only changes z-order; a zero MainWindowHandle, as before
                    // the window exists, makes the call fail and the loop retry.
                    result = SetWindowPos(nciProc.MainWindowHandle, HWND_TOPMOST,
                        0, 0, 0, 0,
                        0x0002 | 0x0001 | 0x0040);
                }
                else
                {
                    WriteLog("[MakeWindTopMost] not doing anyth!");
                }
            }
            WriteLog("[MakeWindTopMost] thread exit");
            // Clearing the flag lets a later Init or Update start a new poller.
            topMostPolling = 0;
        }
 



        /// <summary>
        /// Opens the SDK with the current configuration unless already opened; returns false on
        /// refusal or failure.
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
                // Defaults an unset brand to the first brand so the SDK is never opened with an
                // undefined one.
                if (module_nci.brand == IAM_API.eNciBrand.nci_brand_undefined) module_nci.brand = IAM_API.eNciBrand.nci_brand_instrumentariumdental;

                if (IAM_API.NCI_OpenS(ref module_nci) < 0)
                {
                    string msg = GetLastError();
                    WriteLog("[IAM_sdk] Open: " + msg);
                    retVal = false;
                    // An open failure whose message contains "already" is treated as success and
                    // marks the module opened.
                    if (msg.Contains("already"))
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
            // Starts a topmost poller on every call, even when opening failed; it ends at once
            // while an earlier one still polls.
            Task t = new Task(() =>
            {
                MakeWindTopMost();
            });
            // Runs on the thread pool; Init returns without waiting for the poller.
            t.Start();
            return retVal;
         }

        /// <summary>
        /// Null arguments keep earlier values. Example: SetPatientNameAndId("A","1") then
        /// Update(null,"42") sends name A and id 42. The whole configuration is sent with NCI_SetS.
        /// </summary>
        public bool Update(string PatientName = null, string PatientId = null)
        {
            bool retVal = true;
            _patientName = PatientName ?? _patientName;
            if (_patientName != null)
            {
                module_nci.patient_name = _patientName;
            }
            _patientId = PatientId ?? _patientId;
            if (_patientId != null)
            {
                module_nci.patient_id = _patientId;
            }

            if (IAM_API.NCI_SetS(ref module_nci) < 0)
            {
                WriteLog("[IAM_sdk] Update: " + GetLastError());
                retVal = false;
            }

            // Each update starts a topmost poller thread, which ends at once while an earlier one
            // still polls.
            Thread t = new Thread(() =>
            {
                MakeWindTopMost();
            });
            // A background thread does not keep the process alive at exit while it is still
            // polling.
            t.IsBackground = true;
            t.Start();
            return retVal;
        }

        /// <summary>
        /// Force-closes the SDK; seted and imagesQueue are cleared even when closing fails, but
        /// isOpened is cleared only on success.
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
        /// Copies the SDK's last error text as an ANSI string; if that call throws, the exception
        /// message is returned instead.
        /// </summary>
        public string GetLastError()
        {
            string msg = "";
            try
            {
                IntPtr pMsg;
                IAM_API.NCI_GetLastErrorS(out pMsg);
                msg = Marshal.PtrToStringAnsi(pMsg);
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            return msg;
        }

        /// <summary>
        /// hwnd defaults to zero, giving a parent_hwnd of 0; settings are shown only after NCI_SetS
        /// succeeds, because || short-circuits.
        /// </summary>
        public bool OpenSettings(IntPtr hwnd = default(IntPtr))
        {
            bool retVal = true;
            if (isOpened)
            {
                // Sent to the SDK with the configuration before settings are shown.
                module_nci.parent_hwnd = (ulong)hwnd.ToInt64();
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
        /// Asks the SDK to show its default acquisition window; fails when the SDK is not open.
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
        /// Reads at most one SDK event, waiting up to 100 ms, and maps it to an ImageStatus. A
        /// timeout returns AA_TRIGGERING, an image event returns AA_IMAGE_AVAILABLE, and errors,
        /// closing and GUI events return AA_NOT_READY, or AA_NO_AUTO_ACQUIRE for a hidden GUI when
        /// oneTake is true.
        /// </summary>
        public TestModule.ImageStatus getStatus(bool oneTake = false)
        {
            IAM_API.nci_event_data event_data = new IAM_API.nci_event_data();
            int timeout_msec = 100;
            int retval = IAM_API.NCI_GetEventS(ref event_data, timeout_msec);
            if (retval == (int)IAM_API.eNciCallStatus.nci_timeout)
            {
                WriteLog("[IAM_Module] retval == (int) IAM_API.eNciCallStatus.nci_timeout");
                return TestModule.ImageStatus.AA_TRIGGERING;
            }
            else if (retval >= 0)
            {
                WriteLog("[Calmelin] event_data: ");
                WriteLog("[Calmelin] trigger_event: " + event_data.trigger_event);
                WriteLog("[Calmelin] device_state: " + event_data.device_state);
                WriteLog("[Calmelin] gui_state: " + event_data.gui_state);
                WriteLog("[Calmelin] image_count: " + event_data.image_count);
                WriteLog("[Calmelin] image_filename: " + event_data.image_filename);
                WriteLog("[Calmelin] image_id: " + event_data.image_id);
                WriteLog("[Calmelin] image_index: " + event_data.image_index);
                WriteLog("[Calmelin] image_state: " + event_data.image_state);
                WriteLog("[Calmelin] patient_id: " + event_data.patient_id);
                isDeviceDisconnected = (event_data.device_state == IAM_API.eNciDeviceState.nci_device_none);
                switch (event_data.trigger_event)
                {
                    case IAM_API.eNciEvent.nci_event_image_state:
                        WriteLog("[IAM_sdk] " + event_data.image_filename);
                        AcquiringImageInfo imageinfo = new AcquiringImageInfo();
                        imageinfo.imageFilePath = event_data.image_filename;
                        imageinfo.imageType = event_data.image_state;
                        imagesQueue.Enqueue(imageinfo);
                        processed_image_index = event_data.image_index;
                        processed_image_count = event_data.image_count;
                        int discardStatus = -1;
                        // Example: image_index 3 with image_count 3 calls NCI_DiscardS with that
                        // event's image id; the image stays queued either way.
                        if (event_data.image_index >= event_data.image_count)
                        {
                            
                            WriteLog("[IAM_sdk] Discard with id: " + event_data.image_id);
                            discardStatus = IAM_API.NCI_DiscardS(event_data.image_id);
                            if(discardStatus < 0) WriteLog("[IAM_sdk] discard error " + GetLastError());
                        }
                        // An entry was just enqueued, so this returns AA_IMAGE_AVAILABLE and
                        // clears isReady.
                        if (imagesQueue.Count > 0)
                        {
                            isReady = false;
                            return TestModule.ImageStatus.AA_IMAGE_AVAILABLE;
                        }
                        break;
                    case IAM_API.eNciEvent.nci_event_device_state:
                        // Only the connected state sets isReady; other device states leave it
                        // unchanged.
                        if (event_data.device_state == IAM_API.eNciDeviceState.nci_device_connected)
                        {
                            isReady = true;
                        }
                        return TestModule.ImageStatus.AA_TRIGGERING;
                    case IAM_API.eNciEvent.nci_event_closed:
                        WriteLog("[IAM_sdk] closed");
                        return TestModule.ImageStatus.AA_NOT_READY;
                    case IAM_API.eNciEvent.nci_event_gui_state:
                        if (event_data.gui_state == IAM_API.eNciGuiState.nci_gui_hidden)
                        {
                            WriteLog("[IAM_sdk] hidden");
                            if (oneTake) return TestModule.ImageStatus.AA_NO_AUTO_ACQUIRE;
                            // Without oneTake, a hidden GUI is shown again so acquisition can go
                            // on.
                            ShowAcquisitionDialog();
                        }
                        return TestModule.ImageStatus.AA_NOT_READY;
                }
            }
            else
            {
                // Negative results other than a timeout are errors and are logged with the SDK's
                // message.
                WriteLog("[IAM_sdk] GetEvents: " + GetLastError());
                return TestModule.ImageStatus.AA_NOT_READY;
            }
            // Reached for event types not handled above.
            WriteLog("[IAM_Module] getStatus return AA_NOT_READY");
            return TestModule.ImageStatus.AA_NOT_READY;
        }
    }
}
