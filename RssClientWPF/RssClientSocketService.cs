/*
 * Runs a socket server that drives image acquisition devices and image plugins for a remote
 * client. Each connection first sends a channel name (COMMVC, STATVC, DATAVC or PLUGVC). After
 * that, its '#'-separated text messages go to OnCommandReceived, OnStatusReceived or
 * OnPluginReceived. File uploads are tracked in _receiveMap and written until the announced byte
 * count arrives. Large replies are split into MAX_SEND_SIZE chunks held in _sendMap and continued
 * from OnSent. Module and plugin tokens come from the register commands and must come before
 * initialize, getimagesize or run. A connection reset arms a timer that releases every acquisition
 * module unless another command arrives first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows.Threading;
using CDRDATALib;
using CDRImportPlugInLib;
using CDRXrayLib;
using Microsoft.Win32;
using NLog;
using GartaNo;
using DalviLio;
using OnepixPlugins;
using OnepixPlugins.Study;
using Melretra.CDRSettings;
using ALAZ.SystemEx.NetEx.SocketsEx;
using System.Runtime.CompilerServices;
using System.Windows;
using IOnepixStudyPlugin = OnepixPlugins.Study.IOnepixStudyPlugin;
using System.Threading.Tasks;
using System.Threading;

namespace RssClientWPF
{
    /// <summary>
    /// OnConnected, OnReceived, OnSent, OnDisconnected and OnException override the socket
    /// library's callbacks and are the entry points. All command handling runs from inside
    /// OnReceived, so everything here runs on whatever thread the socket library raises its events
    /// on, except work explicitly marshalled to the WPF dispatcher.
    /// </summary>
    internal class RssClientSocketService : BaseSocketService
    {
        private static Logger _logger = LogManager.GetLogger("RssClientSocketService");
        /// <summary>
        /// Static one-shot timer. OnException creates it when a connection is aborted or reset. The
        /// first command on the command channel stops it, and _cleanupTimer_Tick releases all
        /// modules when it fires.
        /// </summary>
        private static DispatcherTimer _cleanupTimer = null;
        /// <summary>
        /// Delay in milliseconds between a broken connection and the module cleanup. 10000 gives
        /// the 10 s reported in the cleanup log line.
        /// </summary>
        private const int CLEANUP_TIMEOUT_MS = 10000;
        private static List<long> _cleanupIDList = new List<long>();

        /// <summary>
        /// Values returned by the control's GetImageStatus that OnStatusReceived rewrites while a
        /// calibration file sync is in progress.
        /// </summary>
        private const int STATUS_READY = 2;
        private const int STATUS_CALIBRATION_LOADED = 6;
        private const int STATUS_CALIBRATION_NOT_LOADED = 7;
        private const int STATUS_NEED_TO_READ_COR = 11;
        /// <summary>
        /// COM error code compared against COMException.ErrorCode in AcquireImage. A match makes
        /// the acquisition report -2 instead of -3.
        /// </summary>
        private const int COULD_NOT_ACQUIRE_IMAGE = -2147221503;

        /// <summary>
        /// Set when a status reply tells the client that a calibration file is missing. While it is
        /// set, getimagestatus reports STATUS_NEED_TO_READ_COR as STATUS_READY. It is cleared when
        /// the control reports a calibration loaded or not loaded, or by "autoacquire off".
        /// </summary>
        private bool _syncInProgress = false;

        /// <summary>
        /// Parent window handle from the second constructor. It is given to every acquisition
        /// control as ParentWindow, passed to study plugin contexts, and brought to the foreground
        /// before device dialogs.
        /// </summary>
        private nint _hwnd;
        private static int _modCounter = 1;

        private bool _showProperties = false;

        /// <summary>
        /// Chunk size for outgoing data, shared by all instances because it is static. A payload
        /// longer than this is sent as MAX_SEND_SIZE pieces, with the rest tracked in _sendMap.
        /// </summary>
        private static int MAX_SEND_SIZE;
        public int MaxSendSize
        {
            get { return MAX_SEND_SIZE; }
            set { MAX_SEND_SIZE = value; }
        }

        /// <summary>
        /// Number of acquisition controls created by InitializeModule and not yet released. It is
        /// incremented only on a fresh creation (result 1) and decremented only when
        /// UninitializeModule finds a control. Reaching zero triggers CoFreeUnusedLibraries.
        /// </summary>
        private int _nbrOfModules = 0;
        /// <summary>
        /// Static because the nested Acquisition class reads it to locate the "tmpdicom" exchange
        /// file. Both constructors set it from Path.GetTempPath(), which ends with a directory
        /// separator, so plain concatenation with a file name stays inside the temp folder.
        /// </summary>
        private static string _tmpPath = null;

        /// <summary>
        /// Asks COM to unload in-process server DLLs whose objects have all been released.
        /// UninitializeModule calls it once the module count reaches zero.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern void CoFreeUnusedLibraries();

        /// <summary>
        /// Used to remember the focused window before a device dialog or plugin UI runs, and to
        /// restore it afterwards. Window handles are passed as 32-bit integers throughout this
        /// class.
        /// </summary>
        [DllImport("User32.dll")]
        static extern Int32 GetForegroundWindow();

        [DllImport("User32.dll")]
        static extern Int32 GetTopWindow(Int32 hwnd);

        [DllImport("User32.dll")]
        static extern Int32 GetDesktopWindow();

        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(int hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern nint SetActiveWindow(int hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern nint FindWindow(string strClassName, string strWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SetParent(int hWndChild, int hWndNewParent);

        /// <summary>
        /// Image list produced by "run" or "runplugin" and read by index in "go". Each run replaces
        /// the whole list, so "go" indices always refer to the most recent run.
        /// </summary>
        private List<TMPIMAGEHEADER> _tmpImageHeaders;
        /// <summary>
        /// Image list produced by "run2" and read by index in "go2". It uses the wider header that
        /// also carries size, pixel format, DPI and source name.
        /// </summary>
        private List<TMPTWAINIMAGEHEADER> _tmpTwainImageHeaders;

        /// <summary>
        /// Installed as the update strategy of DalviLioFactory by the second constructor. After a
        /// study plugin runs, "runplugin" reads the images and viewset path it collected and then
        /// calls Reset on it.
        /// </summary>
        private ProxyUpdateStrategy _proxyUpdateStrategy = new ();
        /// <summary>
        /// Culture used for study plugin UI and context. The optional fourth field of "regplugin"
        /// overwrites it, and it stays in effect for all later plugin runs.
        /// </summary>
        private string _pluginCultureName = "en" ;

        /// <summary>
        /// Upper-case DLL file names that LoadPlugins never loads. The comparison upper-cases the
        /// candidate's file name, so entries here must be upper case.
        /// </summary>
        private HashSet<string> SKIP_FILES = new () { "COMMONCONTROLS.DLL" };

        /// <summary>
        /// Outgoing buffer being sent in chunks. Offset counts bytes whose send has completed.
        /// OnSent advances it by the length of each completed chunk and sends the next piece until
        /// SendSize is reached.
        /// </summary>
        private class SendInfo
        {
            private byte[] _sendBuff;
            private int _offset;
            private int _sendSize;
            /// <summary>
            /// Marks the buffer of the last image of a "go" series, so OnSent hides the progress
            /// window once the final chunk is queued.
            /// </summary>
            private bool _lastSend;

            public SendInfo(byte[] sendBuff, bool lastSend = false)
            {
                _sendBuff = sendBuff;
                _offset = 0;
                _sendSize = sendBuff.Length;
                _lastSend = lastSend;
            }

            public bool IsLastSend
            {
                get { return _lastSend; }
            }

            public byte[] SendBuffer
            {
                get { return _sendBuff; }
            }

            public int SendSize
            {
                get { return _sendSize; }
            }

            public int Offset
            {
                get { return _offset; }
                set { _offset = value; }
            }
        }

        /// <summary>
        /// Incoming upload that is written to a new temp file as bytes arrive. When ReceivedSize
        /// equals ReceiveSize, OnReceived calls CloseWriter to move the file to its final path. It
        /// then sends CustomAckMessage, or "ack" when that is null, on AckConnection. AckConnection
        /// can differ from the connection carrying the bytes, as with "putcor".
        /// </summary>
        private class ReceiveInfo
        {
            private FileStream fs;
            private string finalPath;
            private string tmpPath;
            private BinaryWriter bw;
            private int receivedSize;
            private int receiveSize;
            private string customAckMessage;
            private ISocketConnection ackConnection;
            private int moduleNbr = -1;

            public ReceiveInfo(string finalPath, int receiveSize, ISocketConnection ackConnection)
            {
                // Path.GetTempFileName creates an empty file, which is why FileMode.Truncate can
                // be used here: Truncate requires the file to exist.
                tmpPath = Path.GetTempFileName();
                fs = new FileStream(tmpPath, FileMode.Truncate, FileAccess.Write, FileShare.None);
                this.finalPath = finalPath;
                this.bw = new BinaryWriter(fs);
                this.receiveSize = receiveSize;
                this.receivedSize = 0;
                this.ackConnection = ackConnection;
            }

            public ReceiveInfo(string finalPath, int receiveSize, ISocketConnection ackConnection, string ackMessage)
            {
                tmpPath = Path.GetTempFileName();
                fs = new FileStream(tmpPath, FileMode.Truncate, FileAccess.Write, FileShare.None);
                this.finalPath = finalPath;
                this.bw = new BinaryWriter(fs);
                this.receiveSize = receiveSize;
                this.receivedSize = 0;
                this.ackConnection = ackConnection;
                this.customAckMessage = ackMessage;
            }

            public ReceiveInfo(string finalPath, int receiveSize, ISocketConnection ackConnection, string ackMessage, int moduleNbr)
            {
                tmpPath = Path.GetTempFileName();
                fs = new FileStream(tmpPath, FileMode.Truncate, FileAccess.Write, FileShare.None);
                this.finalPath = finalPath;
                this.bw = new BinaryWriter(fs);
                this.receiveSize = receiveSize;
                this.receivedSize = 0;
                this.ackConnection = ackConnection;
                this.customAckMessage = ackMessage;
                this.moduleNbr = moduleNbr;
            }

            /// <summary>
            /// Finalizes an upload. Both streams are closed first so the file can be moved.
            /// File.Move fails if finalPath already exists, which is why every caller deletes the
            /// target before creating the ReceiveInfo. The moved file then gets a full-control
            /// allow rule for the world group.
            /// </summary>
            public void CloseWriter()
            {
                bw.Close();
                fs.Close();
                File.Move(tmpPath, finalPath);
                // The world SID is translated to an account object rather than named by text, so
                // the rule does not depend on the language of the system's account names.
                NTAccount tmpAccount = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount;

                FileSecurity tmpSecurity = File.GetAccessControl(finalPath);
                tmpSecurity.AddAccessRule(new FileSystemAccessRule(tmpAccount, FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(finalPath, tmpSecurity);
            }

            public ISocketConnection AckConnection
            {
                get { return ackConnection; }
            }

            public string CustomAckMessage
            {
                get { return customAckMessage; }
            }

            public BinaryWriter BWriter
            {
                get { return bw; }
            }

            public int ReceiveSize
            {
                get { return receiveSize; }
            }

            public int ReceivedSize
            {
                get { return receivedSize; }
                set { receivedSize = value; }
            }


            public string ReceiveFile
            {
                get { return finalPath; }
            }

            public int ModuleNumber
            {
                get { return moduleNbr; }
            }
        }

        /// <summary>
        /// ProgID registered by "regmodule" with the COM acquisition control created for it. The
        /// control stays null until InitializeModule creates it and goes back to null in
        /// UninitializeModule.
        /// </summary>
        private class AcquisitionInfo
        {
            private ICDRAcquire acqControl;
            private string progID;

            public AcquisitionInfo(ICDRAcquire acqControl, string progID)
            {
                this.acqControl = acqControl;
                this.progID = progID;
            }

            public ICDRAcquire AcquisitionControl
            {
                get { return acqControl; }
                set { acqControl = value; }
            }

            public string ProgramID
            {
                get { return progID; }
            }
        }


        /// <summary>
        /// ProgID registered by "regplugin" with its COM plugin instance. InitializePlugin creates
        /// the instance on first use, and it stays cached for later runs of the same token.
        /// </summary>
        private class PluginInfo
        {
            private ICDRPlugIn plugin;
            private string progID;

            public PluginInfo(ICDRPlugIn plugin, string progID)
            {
                this.plugin = plugin;
                this.progID = progID;
            }

            public ICDRPlugIn Plugin
            {
                get { return plugin; }
                set { plugin = value; }
            }

            public string ProgramID
            {
                get { return progID; }
            }
        }

        /// <summary>
        /// Module token to acquisition entry. Tokens are taken from _moduleCounter, which starts at
        /// 1, so a token of 0 in a request means "not yet registered".
        /// </summary>
        private ConcurrentDictionary<int, AcquisitionInfo> _AcquisitionInfo = new ConcurrentDictionary<int, AcquisitionInfo>();

        /// <summary>
        /// Plugin token to plugin entry, filled by "regplugin" from _pluginCounter, which also
        /// starts at 1.
        /// </summary>
        private ConcurrentDictionary<int, PluginInfo> _PluginInfo = new ConcurrentDictionary<int, PluginInfo>();

        private int _moduleCounter = 1;
        private int _pluginCounter = 1;

        /// <summary>
        /// Connections displaced by a newer connection of the same channel type, kept until they
        /// disconnect so the disconnect can be logged with their old type.
        /// </summary>
        private ConcurrentDictionary<long, ChannelTypes> _closingConnectionMap = new ConcurrentDictionary<long, ChannelTypes>();
        /// <summary>
        /// Connection id to channel type. Every new connection starts as UNKNOWN until its first
        /// message names the channel. A replaced connection is removed from here at once.
        /// </summary>
        private ConcurrentDictionary<long, ChannelTypes> _connectionMap = new ConcurrentDictionary<long, ChannelTypes>();
        /// <summary>
        /// Channel type to the id of the connection currently serving it, so only one connection
        /// per type is reachable. "putcor" uses it to find the DATA connection.
        /// </summary>
        private ConcurrentDictionary<ChannelTypes, long> _reverseConnectionMap = new ConcurrentDictionary<ChannelTypes, long>();

        /// <summary>
        /// Pending chunked sends, keyed by connection id. A connection can have only one entry at a
        /// time because TryAdd keeps an existing entry.
        /// </summary>
        private ConcurrentDictionary<long, SendInfo> _sendMap = new ConcurrentDictionary<long, SendInfo>();
        /// <summary>
        /// Pending uploads, keyed by the connection whose incoming bytes form the file. OnReceived
        /// checks this map before treating a message as a command.
        /// </summary>
        private ConcurrentDictionary<long, ReceiveInfo> _receiveMap = new ConcurrentDictionary<long, ReceiveInfo>();

        /// <summary>
        /// Command connections that must not start receiving after their next send completes.
        /// "putcor" adds the command connection so it waits while the calibration file arrives on
        /// the DATA connection. The entry is removed when that upload finishes.
        /// </summary>
        private ConcurrentDictionary<long, bool> _noReceiveList = new ConcurrentDictionary<long, bool>();

        /// <summary>
        /// Every connected connection, added in OnConnected and removed on disconnect.
        /// </summary>
        private List<ISocketConnection> _connectionList = new List<ISocketConnection>();

        /// <summary>
        /// Role of a connection, set from the channel name in its first message: COMMVC, STATVC,
        /// DATAVC or PLUGVC.
        /// </summary>
        private enum ChannelTypes
        {
            COMM = 0,
            STAT = 1,
            DATA = 2,
            PLUG = 3,
            UNKNOWN = 4
        }

        /// <summary>
        /// Single progress window reused for every "runplugin" export. It is always shown, updated
        /// and hidden through the WPF dispatcher because it belongs to the UI thread.
        /// </summary>
        private readonly ProgressBarWindow _progressWindow = new ProgressBarWindow();
        /// <summary>
        /// Guards the creation of _cleanupTimer in OnException, so that concurrent connection
        /// errors create at most one timer.
        /// </summary>
        private readonly object _cleanupLock = new object();

        /// <summary>
        /// Selects where GetCorFilePath reads SYSTEM_PATH: the XML settings store when true, the
        /// local machine registry when false.
        /// </summary>
        private bool _useXMLConfig = true;

        /// <summary>
        /// One image acquisition on a background thread started by "getimagesize". The reply is the
        /// long result as decimal text plus a newline, sent on the connection that asked. The
        /// result is the byte length of the exported DICOM file, or -1, -2 or -3.
        /// </summary>
        public class Acquisition
        {
            private ICDRAcquire acquisitionControl;
            private ISocketConnection responseSocket;
            private short imageType;
            private short imageOrientation;
            private short imageCompression;

            public Acquisition(ISocketConnection responseSocket, ICDRAcquire acquisitionControl, short imageType, short imageOrientation, short imageCompression)
            {
                this.responseSocket = responseSocket;
                this.acquisitionControl = acquisitionControl;
                this.imageType = imageType;
                this.imageOrientation = imageOrientation;
                this.imageCompression = imageCompression;
            }

            /// <summary>
            /// Blocks for as long as the device acquisition takes, which is why it runs on its own
            /// thread instead of the socket callback.
            /// </summary>
            public void DoAcquisition()
            {
                long result = AcquireImage(imageType, imageOrientation, imageCompression);
                string reply = result.ToString() + "\n";
                responseSocket.BeginSend(GetByteArray(reply));
            }

            /// <summary>
            /// Result codes: -3 means no control or a failed acquisition or export; -2 means the
            /// device reported it could not acquire, or returned a zero-width image; -1 means the
            /// image UID did not change from the previous tmpdicom file. Any other value is the
            /// size in bytes of the new tmpdicom file, which the client then passes to
            /// "getimagedata".
            /// </summary>
            private long AcquireImage(short imageType, short imageOrientation, short imageCompression)
            {
                if (acquisitionControl == null)
                {
                    return -3;
                }

                CDRDATALib.ICDRImage2 image;
                CDRDATALib.ICDRViewSetItem viewSetItem;

                try
                {
                    image = (CDRDATALib.ICDRImage2)new CDRDATALib.CDRDataFactoryClass().CreateUnassignedImage();
                    viewSetItem = new CDRViewSetItemClass();
                    viewSetItem.Orientation = imageOrientation;
                    viewSetItem.Type = imageType;
                    // Exchange file shared with "getimagedata", which reads and deletes it after
                    // the client asks for the bytes.
                    string tmpFilePath = _tmpPath + "tmpdicom";

                    string tmpUID = "";
                    // A leftover file from an earlier acquisition is imported so its UID is known,
                    // then deleted. If the control hands back the same image, the UID check below
                    // returns -1 instead of sending the old image again.
                    if (File.Exists(tmpFilePath))
                    {
                        image.ImportDicomImage(tmpFilePath);
                        tmpUID = image.UID;
                        if (File.Exists(tmpFilePath))
                            File.Delete(tmpFilePath);
                    }

                    // Focus is saved before the device may show its own UI and restored on each
                    // path out of the inner try, including both failure paths.
                    int tmpFG = GetForegroundWindow();

                    try
                    {
                        _ = acquisitionControl.mode;
                        acquisitionControl.AcquireImage(image, viewSetItem);
                        SetForegroundWindow(tmpFG);
                    }
                    catch (COMException e)
                    {
                        SetForegroundWindow(tmpFG);

                        int error = e.ErrorCode;
                        if (error.Equals(COULD_NOT_ACQUIRE_IMAGE))
                        {
                            return -2;
                        }

                        StringBuilder s = new StringBuilder();
                        s.Append("------------------------------------------------\r\n");
                        s.Append("AcquireImage() - Acquisition failed, imagesize == 0\r\n");
                        s.Append("------------------------------------------------\r\n");
                        _logger.Error(s.ToString());

                        return -3;
                    }
                    catch
                    {
                        SetForegroundWindow(tmpFG);

                        StringBuilder s = new StringBuilder();
                        s.Append("------------------------------------------------\r\n");
                        s.Append("AcquireImage() - Acquisition failed, imagesize == 0\r\n");
                        s.Append("------------------------------------------------\r\n");
                        _logger.Error(s.ToString());

                        return -3;
                    }

                    // A zero width after a call that did not throw is treated as an acquisition
                    // stopped by the device or the user.
                    if (image.Width == 0)
                    {
                        StringBuilder s = new StringBuilder();
                        s.Append("------------------------------------------------\r\n");
                        s.Append("AcquireImage() - Acquisition stopped, imageWidth == 0\r\n");
                        s.Append("------------------------------------------------\r\n");
                        _logger.Error(s.ToString());
                        return -2;
                    }
                    else
                    {
                        // Example: the old file had UID "1.2.3" and the image still reports
                        // "1.2.3" after AcquireImage, so nothing new was captured and -1 is
                        // returned. An empty tmpUID means there was no old file, and this check is
                        // skipped.
                        if (!tmpUID.Equals("") && image.UID.Equals(tmpUID))
                        {
                            return -1;
                        }

                        // The compression code comes straight from the client's "getimagesize"
                        // request and is cast to the DICOM compression enum without range
                        // checking.
                        image.Compression = (DICOM_COMPRESSION)imageCompression;

                        if (!image.ExportDicomImage(tmpFilePath))
                        {
                            StringBuilder s = new StringBuilder();
                            s.Append("------------------------------------------------\r\n");
                            s.Append("AcquireImage() - Could not export dicomimage\r\n");
                            s.Append("------------------------------------------------\r\n");
                            _logger.Error(s.ToString());
                            return -3;
                        }
                    }

                    // Example: an export of 524288 bytes returns 524288. The client then sends
                    // "module#getimagedata#524288" to fetch exactly that many bytes.
                    return new FileInfo(tmpFilePath).Length;
                }
                catch (Exception e)
                {
                    StringBuilder s = new StringBuilder();
                    s.Append("------------------------------------------------\r\n");
                    s.Append("AcquireImage() - " + e.ToString() + "\r\n");
                    s.Append("------------------------------------------------\r\n");
                    _logger.Error(s.ToString());
                }
                return -3;
            }
        }
        /// <summary>
        /// Constructor without a parent window. It sets the temp path and the properties flag only,
        /// so it does not load study plugins or install the update strategy.
        /// </summary>
        public RssClientSocketService()
        {
            _tmpPath = Path.GetTempPath();
            try
            {
                // A missing or unreadable application setting leaves property dialogs disabled,
                // which makes "showproperties" a no-op that only acks.
                _showProperties = Properties.Settings.Default.showProperties;
            }
            catch (Exception)
            {
                _showProperties = false;
            }
        }

        /// <summary>
        /// Must run on the UI thread because it touches Application.Current.MainWindow and the
        /// window's controls. "runplugin" inlines the same steps inside a dispatcher call.
        /// </summary>
        private void ShowProgressWindow()
        {
            _progressWindow.Owner = Application.Current.MainWindow;
            _progressWindow.ProgressBar.IsIndeterminate = true;
            _progressWindow.ProgressBar.Minimum = 0;
            _progressWindow.Show();
        }
        /// <summary>
        /// Main constructor. It stores the parent window handle used by all device and plugin UI,
        /// installs the shared update strategy before any study plugin can run, and loads study
        /// plugins synchronously.
        /// </summary>
        public RssClientSocketService(nint parentHandle)
        {
            _hwnd = parentHandle;
            _tmpPath = Path.GetTempPath();

            try
            {
                _showProperties = Properties.Settings.Default.showProperties;
            }
            catch (Exception)
            {
                _showProperties = false;
            }

            DalviLio.DalviLioFactory.Instance.UpdateStrategy = _proxyUpdateStrategy;

            LoadPlugins();
        }

        /// <summary>
        /// Matches an interface by its simple type name only. Any interface called
        /// IOnepixStudyPlugin in any namespace satisfies FindInterfaces.
        /// </summary>
        private static bool OnepixPluginInterfaceFilter(Type typeObj, Object criteriaObj)
        {
            if (typeObj.Name == criteriaObj.ToString())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Every loaded study plugin, one per UUID. It is consulted only to reject a second plugin
        /// with the same UUID.
        /// </summary>
        private ConcurrentBag<IOnepixStudyPlugin> _studyPlugins = new ConcurrentBag<IOnepixStudyPlugin>();
        /// <summary>
        /// Study plugin lookup by plugin Name. "runplugin" indexes it with the ProgID registered
        /// for the token, so a registered ProgID must equal a loaded plugin's Name.
        /// </summary>
        private ConcurrentDictionary<string, IOnepixStudyPlugin> _studyPluginNameToPlugin = new ConcurrentDictionary<string, IOnepixStudyPlugin>();

        /// <summary>
        /// Finds the folder of the in-process COM server registered for the data query ProgID, then
        /// loads DLLs from each subfolder of its Plugins\Study directory. From each DLL, the first
        /// type implementing the plugin interface is instantiated and kept unless a plugin with the
        /// same UUID is already loaded. Any missing registry key or directory ends the search after
        /// logging, leaving no study plugins.
        /// </summary>
        private void LoadPlugins()
        {
            _logger.Debug("Begin LoadPlugins().");

            // The 32-bit view of HKEY_CLASSES_ROOT is opened explicitly, so the lookup reads the
            // 32-bit COM registration even when this process runs as 64-bit.
            RegistryKey classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);

            // Open the requested subkey.
            RegistryKey registry = classesRoot.OpenSubKey(@"CDRData.CDRDataQuery\CLSID", false);
            if (registry == null)
            {
                classesRoot.Close();
                _logger.Error("Shared files (CDRData.CDRDataQuery\\CLSID) path not found aborting.");
                return;
            }

            // The unnamed default value of the ProgID's CLSID key holds the class id string used
            // to build the next key path.
            string clsid = (string)registry.GetValue("");
            registry.Close();

            if (clsid == null)
            {
                classesRoot.Close();
                _logger.Error("Shared files (CDRData.CDRDataQuery\\CLSID) path not found aborting.");
                return;
            }

            // Example: a class id value X gives the key CLSID\X\InprocServer32, whose default
            // value is the full path of the server DLL.
            string keyName = string.Format(@"CLSID\{0}\InprocServer32", clsid);
            registry = classesRoot.OpenSubKey(keyName, false);
            if (registry == null)
            {
                classesRoot.Close();
                _logger.Error("FindOnepixPathCustomAction: cannot open key {0}, aborting", keyName);
                return;
            }

            var serverPath = (string)registry.GetValue("");
            registry.Close();

            classesRoot.Close();

            // Example: a server at C:\App\Data.dll gives the plugin root C:\App\Plugins\Study.
            // Each folder below it is searched for *.dll files.
            var imageViewPath = Path.GetDirectoryName(serverPath);
            var pluginDir = imageViewPath + "\\Plugins\\Study";

            _logger.Info("Loading Onepix Study plugins from '{0}'", pluginDir);

            if (!Directory.Exists(pluginDir))
            {
                _logger.Warn("Plugins directory not found in {0}", Directory.GetParent(pluginDir));
                return;
            }

            string[] pluginRootDirs = Directory.GetDirectories(pluginDir);

            string[] pluginInterfaces = new string[] { "IOnepixStudyPlugin" };

            TypeFilter delegatePluginInterfaceFilter = new TypeFilter(OnepixPluginInterfaceFilter);
            foreach (var dir in pluginRootDirs)
            {
                _logger.Debug("Loading plugin from {0}:", dir);
                foreach (var pluginFile in Directory.GetFiles(dir, "*.dll"))
                {
                    if (!SKIP_FILES.Contains(Path.GetFileName(pluginFile).ToUpper()))
                    {
                        try
                        {
                            // LoadFrom or GetTypes can throw for a DLL that is not a loadable
                            // assembly, or whose dependencies fail. The catch below logs the
                            // message and moves on to the next file.
                            Type[] exportedAssemblyTypes = Assembly.LoadFrom(pluginFile).GetTypes();
                            Type foundPluginType = null;
                            Type[] foundPluginInterfaces = null;
                            // The inner break stops at the first matching type, so each DLL
                            // contributes at most one plugin even if it exports several plugin
                            // types.
                            foreach (string pluginInterface in pluginInterfaces)
                            {
                                foreach (Type exportedType in exportedAssemblyTypes)
                                {
                                    foundPluginInterfaces = exportedType.FindInterfaces(delegatePluginInterfaceFilter, pluginInterface);
                                    if (foundPluginInterfaces != null && foundPluginInterfaces.Length != 0)
                                    {
                                        foundPluginType = exportedType;
                                        break;
                                    }
                                }
                            }

                            if (null != foundPluginType)
                            {
                                var plugin = OnepixPluginFactory.Instance.CreateOnepixStudyPlugin(foundPluginType);
                                var version = FileVersionInfo.GetVersionInfo(foundPluginType.Assembly.Location).FileVersion;
                                var currentPluginFileName = pluginFile.ToUpper();

                                // UUIDs are compared case-insensitively by upper-casing both
                                // sides. When two folders ship the same plugin, the first one
                                // enumerated is kept and the other is only logged.
                                var loadedPlugin = _studyPlugins.FirstOrDefault(p => p.UUID.ToUpper() == plugin.UUID.ToUpper());
                                if (loadedPlugin == null)
                                {
                                    _logger.Info("Loaded Study plugin '{0}' v{1}", currentPluginFileName, version);
                                    _studyPlugins.Add(plugin);
                                    // TryAdd keeps the first plugin registered under a given Name,
                                    // so a later plugin with a different UUID but the same Name is
                                    // in _studyPlugins but not reachable by name.
                                    _studyPluginNameToPlugin.TryAdd(plugin.Name, plugin);
                                }
                                else
                                {
                                    _logger.Debug("Unable to load '{0}' v{1} (plugin already loaded)", currentPluginFileName, version);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error("Plugin error: {0}", e.Message);
                        }
                    }
                }
            }

            _logger.Debug("End LoadPlugins().");
        }

        /// <summary>
        /// Applies a settings string whose fields are separated by '&lt;': a root, a key path, then
        /// repeated name, type and value triples. HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER open or
        /// create that registry key. GLOBAL and USER write only to the XML settings store. Example:
        /// "HKEY_CURRENT_USER&lt;Software\A&lt;Count&lt;DWORD&lt;5" splits into five fields and
        /// writes DWORD Count=5 under HKCU\Software\A. Returns false on an empty root or key path,
        /// a key that cannot be created, an unknown root or an unknown value type.
        /// </summary>
        private bool SetClientRegistry(string regEntries)
        {
            // Split always returns at least one field, so an empty input yields one empty root
            // field, which the next check rejects.
            string[] cols = regEntries.Split('<');

            if (cols.Length != 0)
            {
                if (cols[0].Length == 0)
                {
                    StringBuilder tmpSb = new StringBuilder();
                    tmpSb.Append("------------------------------------------------\r\n");
                    tmpSb.Append("SetClientRegistry() - Root entry has 0 length \r\n");
                    tmpSb.Append("------------------------------------------------\r\n");
                    _logger.Error(tmpSb.ToString());

                    return false;
                }
            }
            else
            {
                StringBuilder tmpSb = new StringBuilder();
                tmpSb.Append("------------------------------------------------\r\n");
                tmpSb.Append("SetClientRegistry() - registry entries has 0 length \r\n");
                tmpSb.Append("------------------------------------------------\r\n");
                _logger.Error(tmpSb.ToString());
                return false;
            }

            // A root without a key path, such as "GLOBAL" alone, is rejected before anything is
            // written.
            if (cols.Length > 1)
            {
                if (cols[1].Length == 0)
                {
                    StringBuilder tmpSb = new StringBuilder();
                    tmpSb.Append("------------------------------------------------\r\n");
                    tmpSb.Append("SetClientRegistry() - Sub entry has 0 length\r\n");
                    tmpSb.Append("------------------------------------------------\r\n");
                    _logger.Error(tmpSb.ToString());
                    return false;
                }
            }
            else
            {
                StringBuilder tmpSb = new StringBuilder();
                tmpSb.Append("------------------------------------------------\r\n");
                tmpSb.Append("SetClientRegistry() - registry entries has 1 length\r\n");
                tmpSb.Append("------------------------------------------------\r\n");
                _logger.Error(tmpSb.ToString());
                return false;
            }

            CDRSettingsXML tmpSettings = new CDRSettingsXML();

            // True for the XML store roots. tmpKey then stays null, and the registry Close calls
            // after the loop are skipped.
            bool tmpGlobalOrUser = false;
            RegistryKey tmpKey = null;

            if (cols[0].Equals("HKEY_LOCAL_MACHINE"))
            {
                tmpKey = Registry.LocalMachine.OpenSubKey(cols[1], true);

                if (tmpKey == null)
                {
                    tmpKey = Registry.LocalMachine.CreateSubKey(cols[1], RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (tmpKey == null)
                    {
                        StringBuilder tmpSb = new StringBuilder();
                        tmpSb.Append("------------------------------------------------\r\n");
                        tmpSb.Append("SetClientRegistry() - Unable to create key:  " + cols[0] + cols[1] + "\r\n");
                        tmpSb.Append("------------------------------------------------\r\n");
                        _logger.Error(tmpSb.ToString());
                        return false;
                    }
                }
            }
            else if (cols[0].Equals("HKEY_CURRENT_USER"))
            {
                tmpKey = Registry.CurrentUser.OpenSubKey(cols[1], true);

                if (tmpKey == null)
                {
                    tmpKey = Registry.CurrentUser.CreateSubKey(cols[1], RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (tmpKey == null)
                    {
                        StringBuilder tmpSb = new StringBuilder();
                        tmpSb.Append("------------------------------------------------\r\n");
                        tmpSb.Append("SetClientRegistry() - Unable to create key:  " + cols[0] + cols[1] + "\r\n");
                        tmpSb.Append("------------------------------------------------\r\n");
                        _logger.Error(tmpSb.ToString());

                        return false;
                    }
                }

            }
            else if (cols[0].Equals("GLOBAL"))
            {
                tmpGlobalOrUser = true;
            }
            else if (cols[0].Equals("USER"))
            {
                tmpGlobalOrUser = true;
            }
            else
            {
                StringBuilder tmpSb = new StringBuilder();
                tmpSb.Append("------------------------------------------------\r\n");
                tmpSb.Append("SetClientRegistry() - Invalid root key:  " + cols[0] + "\r\n");
                tmpSb.Append("------------------------------------------------\r\n");
                return false;
            }

            // A BASE_DISABLED entry is not written under the given key path. Its value is held
            // back and written after the loop to a fixed location.
            bool tmpBase_Disabled = false;
            bool tmpIsBaseField = false;
            int tmpBase_Disabled_Value = 0;

            int tmpLength = cols.Length;
            int tmpCounter = 2;
            // Each pass consumes exactly three fields starting at index 2. Example: seven fields
            // give one pass over fields 2 to 4 and a second pass starting at field 5.
            for (; tmpCounter < tmpLength;)
            {
                string tmpStrName = cols[tmpCounter++];
                string tmpStrType = cols[tmpCounter++];
                string tmpStrValue = cols[tmpCounter++];

                if (cols[1].Equals(@"SOFTWARE\Melretra Technologies, Inc.\CDR\CDRDI\Sensors"))
                {
                    if (!tmpIsBaseField)
                    {
                        tmpIsBaseField = true;
                    }
                }

                if (tmpStrName.ToUpper().Equals("BASE_DISABLED"))
                {
                    tmpBase_Disabled = true;
                    // Int32.Parse throws FormatException for a non-integer value, and that
                    // exception is not caught in this method.
                    tmpBase_Disabled_Value = Int32.Parse(tmpStrValue);
                }
                else
                {
                    // DWORD and SZ write to the opened registry key. numerical, boolean and string
                    // go to the XML store, using the key path as the section name. A failed XML
                    // write is only logged and does not stop the loop.
                    if (tmpStrType.Equals("DWORD"))
                    {
                        tmpKey.SetValue(tmpStrName, Int32.Parse(tmpStrValue), RegistryValueKind.DWord);
                    }
                    else if (tmpStrType == "SZ")
                    {
                        tmpKey.SetValue(tmpStrName, tmpStrValue, RegistryValueKind.String);
                    }
                    else if (tmpStrType == "numerical")
                    {
                        if (!tmpSettings.WriteSetting(cols[1], tmpStrName, "numerical", tmpStrValue))
                        {
                            _logger.Debug("Error trying to write setting.");
                        }
                    }
                    else if (tmpStrType == "boolean")
                    {
                        if (!tmpSettings.WriteSetting(cols[1], tmpStrName, "boolean", tmpStrValue))
                        {
                            _logger.Debug("Error trying to write setting.");
                        }
                    }
                    else if (tmpStrType == "string")
                    {
                        if (!tmpSettings.WriteSetting(cols[1], tmpStrName, "string", tmpStrValue))
                        {
                            _logger.Debug("Error trying to write setting.");
                        }
                    }
                    else
                    {
                        // The key is closed before the early return, so an unknown type leaves no
                        // open registry handle. Values written by earlier triples remain in place.
                        tmpKey?.Close();
                        StringBuilder tmpSb = new StringBuilder();
                        tmpSb.Append("------------------------------------------------\r\n");
                        tmpSb.Append("SetClientRegistry() - Unknown key type:  " + tmpStrType + "\r\n");
                        tmpSb.Append("------------------------------------------------\r\n");
                        _logger.Error(tmpSb.ToString());
                        return false;
                    }
                }
            }

            if (!tmpGlobalOrUser)
            {
                tmpKey.Close();
            }

            // For a registry root, including HKEY_CURRENT_USER, the held-back BASE_DISABLED value
            // goes to the fixed local machine key as a DWORD. For the XML roots, it goes to the
            // fixed XML section as a numerical setting.
            if (tmpBase_Disabled)
            {
                if (!tmpGlobalOrUser)
                {
                    tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Melretra Technologies, Inc.\CDR\CDRDI", true);
                    if (tmpKey == null)
                    {
                        tmpKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Melretra Technologies, Inc.\CDR\CDRDI", RegistryKeyPermissionCheck.ReadWriteSubTree);
                        if (tmpKey == null)
                        {
                            StringBuilder tmpSb = new StringBuilder();
                            tmpSb.Append("------------------------------------------------\r\n");
                            tmpSb.Append("SetClientRegistry() - Unable to create key: HKEY_LOCAL_MACHINE\\\\SOFTWARE\\\\Melretra Technologies, Inc.\\\\CDR\\\\CDRDI\r\n");
                            tmpSb.Append("------------------------------------------------\r\n");
                            _logger.Error(tmpSb.ToString());
                            return false;
                        }
                    }
                    tmpKey.SetValue("Base_Disabled", tmpBase_Disabled_Value, RegistryValueKind.DWord);
                    tmpKey.Close();
                }
                else
                {
                    if (!tmpSettings.WriteSetting(@"Software\Melretra Technologies, Inc.\CDR\CDRDI", "BASE_DISABLED", "numerical", tmpBase_Disabled_Value.ToString()))
                    {
                        _logger.Error("SetClientRegistry()> Error trying to write setting BASE_DISABLED.");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Converts a reply string to bytes for BeginSend. ASCIIEncoding replaces any character
        /// outside 7-bit ASCII with '?'.
        /// </summary>
        public static byte[] GetByteArray(string inString)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            return (enc.GetBytes(inString));
        }

        #region private methods
        /// <summary>
        /// Case-sensitive, ordinal suffix test: "a.cor" matches, "A.COR" and null do not.
        /// </summary>
        private static bool IsCorFile(string f)
        {
            return ((f != null) && f.EndsWith(".cor", StringComparison.Ordinal));
        }

        /// <summary>
        /// Tells whether filePath resolves to a location strictly inside folder, after both are
        /// made absolute. Example with folder C:\Sys: C:\Sys\a.cor gives true; C:\Sys\..\x.cor
        /// resolves to C:\x.cor and gives false; C:\SysOld\a.cor gives false because the root
        /// compared is "C:\Sys\" with the trailing separator. The folder itself gives false because
        /// of the length check.
        /// </summary>
        private static bool IsWithinFolder(string folder, string filePath)
        {
            // An empty or null folder means the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(filePath);
            // The comparison ignores case, so C:\SYS\a.cor counts as inside C:\Sys.
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the SYSTEM_PATH folder where calibration files are written, or null. The XML
        /// branch accepts the value only when the stored type is "string" and does not check that
        /// the folder exists. The registry branch also returns null when the folder does not exist.
        /// </summary>
        private string GetCorFilePath()
        {
            string sysPath = null;
            if (_useXMLConfig)
            {
                // xml file
                var settings = new CDRSettingsXML();
                if (settings.DoesSettingExist(@"Software\Melretra Technologies, Inc.\CDR\CDR", "SYSTEM_PATH"))
                {
                    string type = "";
                    string value = "";
                    if (settings.ReadSetting(@"Software\Melretra Technologies, Inc.\CDR\CDR", "SYSTEM_PATH", ref type, ref value))
                    {
                        if (type.Equals("string"))
                        {
                            sysPath = value;
                        }
                    }
                }
            }
            else
            {
                //registry
                RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Melretra Technologies, Inc.\CDR\CDR");
                if (tmpKey != null)
                {
                    sysPath = tmpKey.GetValue("SYSTEM_PATH")?.ToString();
                    tmpKey.Close();
                    if (sysPath != null)
                    {
                        if (!Directory.Exists(sysPath))
                        {
                            StringBuilder tmpSb = new StringBuilder();
                            tmpSb.Append("------------------------------------------------\r\n");
                            tmpSb.Append("GetCorFilePath() - Path '" + sysPath + "' does not exist!\r\n");
                            tmpSb.Append("------------------------------------------------\r\n");
                            _logger.Error(tmpSb.ToString());
                            return null;
                        }
                    }
                    else
                    {
                        StringBuilder tmpSb = new StringBuilder();
                        tmpSb.Append("------------------------------------------------\r\n");
                        tmpSb.Append("GetCorFilePath() - Unable to Open key 'SOFTWARE\\Melretra Technologies, Inc.\\CDR\\CDR\\SYSTEM_PATH'\r\n");
                        tmpSb.Append("------------------------------------------------\r\n");
                        _logger.Error(tmpSb.ToString());
                        return null;
                    }
                }
                else
                {
                    StringBuilder tmpSb = new StringBuilder();
                    tmpSb.Append("------------------------------------------------\r\n");
                    tmpSb.Append("GetCorFilePath() - Unable to Open key 'SOFTWARE\\Melretra Technologies, Inc.\\CDR\\CDR'\r\n");
                    tmpSb.Append("------------------------------------------------\r\n");
                    _logger.Error(tmpSb.ToString());
                    return null;
                }
            }

            return sysPath;
        }

        /// <summary>
        /// Creates the COM plugin for a registered token from its ProgID the first time it is
        /// needed, and reuses the cached instance afterwards. Returns false when the ProgID has no
        /// registered type or creation throws, and the run commands then skip to the plain ack.
        /// </summary>
        private bool InitializePlugin(int currentPlugin)
        {
            PluginInfo tmpInfo = null;
            if (this._PluginInfo.TryGetValue(currentPlugin, out tmpInfo))
            {
                string sProgID = tmpInfo.ProgramID;
                _logger.Debug("Initialize() plugin: " + currentPlugin.ToString() + " progID: " + sProgID);
                if (tmpInfo.Plugin != null)
                {
                    return true;
                }
                Type oType = Type.GetTypeFromProgID(sProgID);
                if (oType != null)
                {
                    try
                    {
                        // Creation runs on the WPF dispatcher thread. Invoke blocks until it
                        // finishes, so the entry's Plugin is set before this method returns.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                this._PluginInfo[currentPlugin].Plugin = (ICDRPlugIn)Activator.CreateInstance(oType);
                            }));
                    }
                    catch
                    {
                        StringBuilder tmpSb = new StringBuilder();
                        tmpSb.Append("------------------------------------------------\r\n");
                        tmpSb.Append("InitializePlugin() - Failed to create  " + sProgID + "\r\n");
                        tmpSb.Append("------------------------------------------------\r\n");
                        _logger.Error(tmpSb.ToString());
                        return false;
                    }
                }
                else
                {
                    StringBuilder tmpSb = new StringBuilder();
                    tmpSb.Append("------------------------------------------------\r\n");
                    tmpSb.Append("InitializePlugin() - Failed to create  " + sProgID + " , GetTypeFromProgID() failed\r\n");
                    tmpSb.Append("------------------------------------------------\r\n");
                    _logger.Error(tmpSb.ToString());
                    return false;
                }

            }
            else
            {
                _logger.Error("This should never happen!!!!");
            }

            return true;
        }

        /// <summary>
        /// Releases a module's COM control. First it switches off USB auto-detection when the
        /// control exposes that property. Then it fully releases the runtime callable wrapper and
        /// clears the entry. Failures in the first two steps are logged and do not stop the rest.
        /// </summary>
        private void UninitializeModule(int moduleToken)
        {
            try
            {
                // An unknown token makes this indexer throw KeyNotFoundException. It is caught and
                // logged, as is the same lookup in the next block, and the ContainsKey check below
                // logs it once more.
                var acqCtrl = this._AcquisitionInfo[moduleToken].AcquisitionControl as IAcquireCtrl;
                // The property is looked up by reflection on the runtime type before being set, so
                // controls without USBAutoDetect are left alone.
                if(null != acqCtrl && acqCtrl.GetType().GetProperty(nameof(acqCtrl.USBAutoDetect)) is not null)
                {
                    acqCtrl.USBAutoDetect = false;
                    Marshal.ReleaseComObject(acqCtrl);
                    acqCtrl = null;
                    _logger.Debug($"Disabled Autodetect");
                }
            }
            catch (InvalidCastException)
            {
            }
            catch (Exception e)
            {
                _logger.Error("ex: " + e.ToString());
            }

            try
            {
                if (Marshal.IsComObject(this._AcquisitionInfo[moduleToken].AcquisitionControl))
                {
                    Marshal.FinalReleaseComObject(this._AcquisitionInfo[moduleToken].AcquisitionControl);
                }
            }
            catch (Exception e)
            {
                _logger.Error("ex: " + e.ToString());
            }

            // Only a module that actually had a control lowers _nbrOfModules. Releasing a
            // registered but never initialized module leaves the count unchanged.
            bool tmpWasInitialized = false;
            if (!this._AcquisitionInfo.ContainsKey(moduleToken))
            {
                _logger.Error(string.Format("_AcquisitionInfo does not contain moduleToken {0}", moduleToken));
            }
            else
            {
                tmpWasInitialized = this._AcquisitionInfo[moduleToken].AcquisitionControl != null;
                _logger.Info(string.Format("uninitialize module {0} ({1})", _AcquisitionInfo[moduleToken].ProgramID, moduleToken));
                this._AcquisitionInfo[moduleToken].AcquisitionControl = null;
            }

            // A full collection makes the runtime release any remaining COM wrappers so that the
            // servers can unload.
            System.GC.Collect();
            _logger.Debug("Released COM object: '" + moduleToken.ToString() + "'");

            // Example: two initialized modules. The first release lowers the count from 2 to 1 and
            // only logs it; the second lowers it to 0 and unloads the unused COM libraries.
            if (tmpWasInitialized && --this._nbrOfModules == 0)
            {
                _logger.Info("Module reference count == 0, unloading appdomain");
                CoFreeUnusedLibraries();
                System.GC.Collect();
                _logger.Debug("After CoFreeUnusedLibraries()");
                _logger.Debug("Freed COM libraries\r\n");
            }
            else
            {
                _logger.Debug(string.Format("module count == {0}", this._nbrOfModules));
            }
        }

        /// <summary>
        /// Returns 0 when the token is unknown, the ProgID has no registered type or creation
        /// throws. Returns 1 when a control is newly created, which also increments _nbrOfModules.
        /// Returns 2 when the entry already has a control. The "initialize" command only logs these
        /// results.
        /// </summary>
        private int InitializeModule(int moduleToken)
        {
            AcquisitionInfo tmpInfo;
            if (this._AcquisitionInfo.TryGetValue(moduleToken, out tmpInfo))
            {
                ICDRAcquire tmpAcq = tmpInfo.AcquisitionControl;
                string sProgID = tmpInfo.ProgramID;
                _logger.Debug("Initialize() module: " + moduleToken.ToString() + " progID: " + sProgID);
                if (tmpAcq != null)
                {
                    AcquireCtrl ac = null;
                    try
                    {
                        ac = (AcquireCtrl)tmpAcq;
                    }
                    catch
                    {
                    }
                    return 2;
                }
                Type tmpType = Type.GetTypeFromProgID(sProgID);
                if (tmpType != null)
                {
                    try
                    {
                        // The control is created on the calling socket thread, unlike plugins,
                        // which are created on the dispatcher thread.
                        this._AcquisitionInfo[moduleToken].AcquisitionControl = (ICDRAcquire)Activator.CreateInstance(tmpType);
                    }
                    catch (Exception e)
                    {
                        _logger.Debug("InitializeModule() - Failed to create  " + sProgID + "(" + e.ToString() + ")");
                        StringBuilder tmpSb = new StringBuilder();
                        tmpSb.Append("------------------------------------------------\r\n");
                        tmpSb.Append("InitializeModule() - Failed to create  " + sProgID + "(" + e.ToString() + ")\r\n");
                        tmpSb.Append("------------------------------------------------\r\n");
                        _logger.Error(tmpSb.ToString());
                        return 0;
                    }

                    // The parent handle is narrowed to 32 bits because the control's ParentWindow
                    // takes an int.
                    this._AcquisitionInfo[moduleToken].AcquisitionControl.ParentWindow = ((IntPtr)_hwnd).ToInt32();

                }
                else
                {
                    StringBuilder tmpSb = new StringBuilder();
                    tmpSb.Append("------------------------------------------------\r\n");
                    tmpSb.Append("InitializeModule() - Failed to create  " + sProgID + " , GetTypeFromProgID() failed\r\n");
                    tmpSb.Append("------------------------------------------------\r\n");
                    _logger.Error(tmpSb.ToString());
                    return 0;
                }
            }
            else
            {
                return 0;
            }
            this._nbrOfModules++;
            return 1;
        }



        /// <summary>
        /// Handles "module#command#args" messages from the command channel, decoded as code page
        /// 1252. Cases that send their own reply return. The others break and fall through to the
        /// single "ack" at the end. The first field is parsed as the module token, so a non-numeric
        /// token throws before the switch.
        /// </summary>
        public void OnCommandReceived(MessageEventArgs e)
        {
            // Any command means the client is active again. A pending cleanup timer is stopped and
            // discarded, so modules stay initialized after a reconnect within the timeout.
            if (null != _cleanupTimer)
            {
                _cleanupTimer.Stop();
                _cleanupTimer.Tick -= _cleanupTimer_Tick;
                _cleanupTimer = null;
            }

            string[] cols = Encoding
                .GetEncoding(1252)
                .GetString(e.Buffer)
                .Split('#');

            if (cols.Length != 0)
            {
                var col = cols.GetEnumerator();
                col.MoveNext();
                int currentModule = Int32.Parse((string)col.Current);

                col.MoveNext();
                string tmpStr = (string)col.Current;

                switch (tmpStr)
                {
                    // Accepted with no action other than the final ack.
                    case "putimage":
                        break;

                    // Looks up the ProgID among registered modules and replies with its token, so
                    // registering the same ProgID twice returns the same number. A new token is
                    // allocated only when the request token is 0 and no entry matches. Example:
                    // the first "0#regmodule#P" replies "1", and a repeat also replies "1".
                    case "regmodule":
                        {
                            col.MoveNext();
                            string tmpProgID = (string)col.Current;

                            foreach (KeyValuePair<int, AcquisitionInfo> keyValuePair in this._AcquisitionInfo)
                            {
                                
                                if (keyValuePair.Value.ProgramID.Equals(tmpProgID))
                                {
                                    currentModule = keyValuePair.Key;
                                    break;
                                }
                            }

                            if (currentModule == 0)
                            {
                                currentModule = this._moduleCounter++;
                                this._AcquisitionInfo.TryAdd(currentModule, new AcquisitionInfo(null, tmpProgID));
                            }

                            e.Connection.BeginSend(GetByteArray(currentModule.ToString()));
                        }
                        return;

                    // Removes the entry without calling UninitializeModule, so a control created
                    // for it is not released here. The reply is the token, without the ack.
                    case "unregmodule":
                        {
                            this._AcquisitionInfo.TryRemove(currentModule, out var tmpInfo);
                            e.Connection.BeginSend(GetByteArray(currentModule.ToString()));
                        }
                        return;

                    case "settings":
                        {
                            StringBuilder tmpSb = new StringBuilder();
                            col.MoveNext();
                            string ipName = (string)col.Current;
                            col.MoveNext();
                            string ipSettings = (string)col.Current;
                            tmpSb.Append("------------------------------------------------\r\n");
                            tmpSb.Append("OnCommandReceived() - Received settings for " + ipName + "\r\n");
                            tmpSb.Append("------------------------------------------------\r\n");
                            _logger.Info(tmpSb.ToString());
                            // The second field only names the settings in the log. The registry
                            // string in the third field goes to SetClientRegistry, and its result
                            // is ignored, so the client always gets "ack".
                            SetClientRegistry(ipSettings);
                        }
                        break;

                    case "initialize":
                        {
                            StringBuilder tmpSb = new StringBuilder();

                            if (this._nbrOfModules == 0)
                            {
                                _logger.Debug("Initializeing module appdomain");
                            }

                            col.MoveNext();
                            string tmpModuleType = (string)col.Current;

                            // The module type field only appears in the log message. The outcome
                            // is reported to the client only through the usual "ack".
                            int tmpRes = InitializeModule(currentModule);
                            if (tmpRes == 0)
                            {
                                tmpSb.Append("------------------------------------------------\r\n");
                                tmpSb.Append("OnCommandReceived() - Failed to initialize  (" + currentModule.ToString() + ")\r\n");
                                tmpSb.Append("------------------------------------------------\r\n");
                                _logger.Error(tmpSb.ToString());
                            }
                            else if (tmpRes == 1)
                            {
                                tmpSb.Append("------------------------------------------------\r\n");
                                tmpSb.Append("OnCommandReceived() - Initialized  " + tmpModuleType + "(" + currentModule.ToString() + ")\r\n");
                                tmpSb.Append("------------------------------------------------\r\n");
                                _logger.Info(tmpSb.ToString());
                            }
                            else if (tmpRes == 2)
                            {
                                tmpSb.Append("------------------------------------------------\r\n");
                                tmpSb.Append("OnCommandReceived() - ReInitialized  " + tmpModuleType + "(" + currentModule.ToString() + ")\r\n");
                                tmpSb.Append("------------------------------------------------\r\n");
                                _logger.Info(tmpSb.ToString());
                            }
                        }
                        break;

                    case "uninitialize":
                        {
                            StringBuilder tmpSb = new StringBuilder();
                            tmpSb.Append("------------------------------------------------\r\n");
                            tmpSb.Append("OnCommandReceived() - Uninitialize  \r\n");
                            tmpSb.Append("------------------------------------------------\r\n");
                            try
                            {
                                UninitializeModule(currentModule);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, $"failed to uninitialize {currentModule}");
                            }

                            _logger.Info(tmpSb.ToString());
                        }
                        break;

                    // Shows the device's modal properties dialog only when the showProperties
                    // setting is on. Focus moves to the parent window for the dialog and returns
                    // to the previously focused window afterwards. The client gets "ack" either
                    // way.
                    case "showproperties":
                        if (_showProperties)
                        {
                            int tmpFocusedWindow = GetForegroundWindow();
                            SetForegroundWindow(((IntPtr)_hwnd).ToInt32());
                            _AcquisitionInfo[currentModule].AcquisitionControl.ParentWindow = ((IntPtr)_hwnd).ToInt32();
                            _AcquisitionInfo[currentModule].AcquisitionControl.ShowPropertiesDialog();
                            SetForegroundWindow(tmpFocusedWindow);
                        }
                        break;

                    case "displayhardwareinfo":
                        int tmpFW = GetForegroundWindow();
                        SetForegroundWindow(((IntPtr)_hwnd).ToInt32());
                        _AcquisitionInfo[currentModule].AcquisitionControl.ParentWindow = ((IntPtr)_hwnd).ToInt32();
                        _AcquisitionInfo[currentModule].AcquisitionControl.DisplayHardwareInfo();
                        SetForegroundWindow(tmpFW);
                        break;

                    // Announces an upload of the given byte count on this same connection. After
                    // the final "ack" is sent, the following raw bytes are appended to the temp
                    // file. When the count is reached, the file becomes tmprssfile in the temp
                    // folder and "1" is sent.
                    case "putfile":
                        {
                            col.MoveNext();
                            int tmpSize = Int32.Parse((string)col.Current);
                            // Any previous tmprssfile is deleted first because CloseWriter moves
                            // onto this path and would fail if the file existed.
                            string path = _tmpPath + "tmprssfile";

                            if (File.Exists(path))
                                File.Delete(path);

                            ReceiveInfo tmpReceiveInfo = new ReceiveInfo(path, tmpSize, e.Connection, "1");

                            this._receiveMap.TryAdd(e.Connection.ConnectionId, tmpReceiveInfo);
                        }
                        break;
                    // Receives a calibration file whose bytes arrive on the DATA connection while
                    // this command connection waits. The reverse map lookup throws
                    // KeyNotFoundException when no DATA connection is open. A size of 0 only acks.
                    // On completion "2" is sent here and the command connection resumes receiving.
                    // This case always replies "ack" itself and returns.
                    case "putcor":
                        {
                            long tmpDataId = this._reverseConnectionMap[ChannelTypes.DATA];

                            col.MoveNext();
                            int tmpSize = Int32.Parse((string)col.Current);

                            if (tmpSize > 0)
                            {
                                col.MoveNext();
                                string tmpCorFile = (string)col.Current;
                                string sysPath = GetCorFilePath();

                                if (sysPath != null)
                                {
                                    // The client-supplied name is combined with SYSTEM_PATH and
                                    // checked with IsWithinFolder. Example: with C:\Sys, "a.cor"
                                    // is accepted and "..\a.cor" throws, is logged and creates no
                                    // receive entry, though the client still gets "ack".
                                    string finalPath = Path.Combine(sysPath, tmpCorFile);

                                    try
                                    {
                                        if (!IsWithinFolder(sysPath, finalPath))
                                            throw new ArgumentException("Calibration file name resolves outside of the system path: " + tmpCorFile);

                                        if (File.Exists(finalPath))
                                            File.Delete(finalPath);

                                        // Added before the ack below is sent, so OnSent skips
                                        // BeginReceive for this connection until the DATA upload
                                        // completes.
                                        _noReceiveList.TryAdd(e.Connection.ConnectionId, true);

                                        ReceiveInfo tmpReceiveInfo = new ReceiveInfo(finalPath, tmpSize, e.Connection, "2", currentModule);

                                        // Keyed by the DATA connection because that is where the
                                        // file bytes arrive. The command connection is kept as the
                                        // ack target.
                                        this._receiveMap.TryAdd(tmpDataId, tmpReceiveInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        StringBuilder tmpSb = new StringBuilder();
                                        tmpSb.Append("------------------------------------------------\r\n");
                                        tmpSb.Append("OnCommandReceived() - Unable to create file: " + finalPath + " " + e.Connection.ConnectionId + "\r\n");
                                        tmpSb.Append(ex.ToString() + "\r\n");
                                        tmpSb.Append("------------------------------------------------\r\n");
                                        _logger.Error(tmpSb.ToString());
                                    }

                                    e.Connection.BeginSend(ackMessage);
                                }
                                else
                                {
                                    StringBuilder tmpSb = new StringBuilder();
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    tmpSb.Append("OnCommandReceived() - Unable to get local system_path " + e.Connection.ConnectionId + "\r\n");
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    _logger.Error(tmpSb.ToString());
                                    e.Connection.BeginSend(ackMessage);
                                }
                            }
                            else
                            {
                                e.Connection.BeginSend(ackMessage);
                            }
                        }
                        return;
                    // Starts an acquisition on a new thread and returns without an ack. The
                    // thread's Acquisition object sends the file size or error code when it
                    // finishes. Requires the module to be registered and initialized, because
                    // ParentWindow is set on its control first.
                    case "getimagesize":
                        {
                            this._AcquisitionInfo[currentModule].AcquisitionControl.ParentWindow = ((IntPtr)_hwnd).ToInt32();

                            col.MoveNext();
                            short imageType = Int16.Parse((string)col.Current);
                            col.MoveNext();
                            short imageOrientation = Int16.Parse((string)col.Current);
                            col.MoveNext();
                            short imageCompression = Int16.Parse((string)col.Current);

                            Thread tmpThread = new Thread(new Acquisition(e.Connection, this._AcquisitionInfo[currentModule].AcquisitionControl, imageType, imageOrientation, imageCompression).DoAcquisition);
                            tmpThread.Start();
                        }
                        return;

                    // Sends the bytes of the tmpdicom file produced by "getimagesize". The size
                    // field must be the length that command returned. The file is deleted after
                    // reading, so a second request for the same image throws on File.OpenRead.
                    case "getimagedata":
                        {
                            col.MoveNext();
                            int tmpSize = Int32.Parse((string)col.Current);
                            byte[] tmpSendBuff = new Byte[tmpSize];

                            string tmpFilePath = _tmpPath + "tmpdicom";

                            FileStream sourceFile = File.OpenRead(tmpFilePath);
                            BinaryReader tmpBr = new BinaryReader(sourceFile);

                            // A single Read call may fill fewer than tmpSize bytes, in which case
                            // the remaining buffer bytes stay zero.
                            tmpBr.Read(tmpSendBuff, 0, tmpSize);
                            tmpBr.Close();
                            sourceFile.Close();

                            if (File.Exists(tmpFilePath))
                                File.Delete(tmpFilePath);

                            // Example with MAX_SEND_SIZE 100000 and 250000 bytes: 100000 are sent
                            // here. OnSent then sends 100000 more and finally the last 50000,
                            // after removing the _sendMap entry.
                            if (tmpSize > MAX_SEND_SIZE)
                            {
                                this._sendMap.TryAdd(e.Connection.ConnectionId, new SendInfo(tmpSendBuff));

                                byte[] tmpSend = new Byte[MAX_SEND_SIZE];
                                Array.Copy(tmpSendBuff, tmpSend, MAX_SEND_SIZE);
                                e.Connection.BeginSend(tmpSend);
                            }
                            else
                            {
                                e.Connection.BeginSend(tmpSendBuff);
                            }

                        }
                        return;
                    // Unknown commands are logged with the connection id and module, then acked
                    // like any other command.
                    default:
                        {
                            StringBuilder tmpSb = new StringBuilder();
                            tmpSb.Append("------------------------------------------------\r\n");
                            tmpSb.Append("OnCommandReceived() - Received unknown token " + e.Connection.ConnectionId + "\r\n");
                            tmpSb.Append(currentModule + "\r\n");
                            tmpSb.Append("------------------------------------------------\r\n");
                            _logger.Error(tmpSb.ToString());
                        }
                        break;
                }
            }
            else
            {
                StringBuilder tmpSb = new StringBuilder();
                tmpSb.Append("------------------------------------------------\r\n");
                tmpSb.Append("Received Empty token " + e.Connection.ConnectionId + "\r\n");
                tmpSb.Append("------------------------------------------------\r\n");
                _logger.Error(tmpSb.ToString());
            }

            // Shared reply for every case that breaks out of the switch, and for a message with no
            // fields.
            e.Connection.BeginSend(ackMessage);
        }

        /// <summary>
        /// The three ASCII bytes "ack", reused for every plain acknowledgement on all channels.
        /// </summary>
        byte[] ackMessage = new byte[] { (byte)'a', (byte)'c', (byte)'k' };

        /// <summary>
        /// Handles "module#command#arg" messages from the status channel. ParentWindow is set
        /// before the command is examined, so any status message needs a registered and initialized
        /// module: an unknown token or null control throws here. Replies that carry a value return
        /// early; the rest end with "ack".
        /// </summary>
        public void OnStatusReceived(MessageEventArgs e)
        {
            string[] cols = Encoding.GetEncoding(1252).GetString(e.Buffer).Split('#');

            if (cols.Length != 0)
            {
                var col = cols.GetEnumerator();
                col.MoveNext();
                string tmpStr = (string)col.Current;

                int currentModule = Int32.Parse(tmpStr);
                col.MoveNext();
                tmpStr = (string)col.Current;

                this._AcquisitionInfo[currentModule].AcquisitionControl.ParentWindow = ((IntPtr)_hwnd).ToInt32();

                switch (tmpStr)
                {
                    case "autoacquire":
                        {
                            col.MoveNext();
                            tmpStr = (string)col.Current;
                            // "get" replies "1" or "0" with no ack. "on" and "off" set AutoAcquire
                            // and fall through to "ack". "off" also ends a calibration sync.
                            if (tmpStr.Equals("get"))
                            {
                                _logger.Debug("autoacquire get");
                                if (this._AcquisitionInfo[currentModule].AcquisitionControl.AutoAcquire)
                                {
                                    e.Connection.BeginSend(GetByteArray("1"));
                                    return;
                                }
                                else
                                {
                                    e.Connection.BeginSend(GetByteArray("0"));
                                    return;
                                }
                            }
                            else
                            {
                                if (tmpStr.Equals("on"))
                                {
                                    _logger.Debug("autoacquire on");
                                    this._AcquisitionInfo[currentModule].AcquisitionControl.AutoAcquire = true;
                                }
                                else if (tmpStr.Equals("off"))
                                {
                                    _logger.Debug("autoacquire off");
                                    this._syncInProgress = false;
                                    this._AcquisitionInfo[currentModule].AcquisitionControl.AutoAcquire = false;
                                }
                                else
                                {
                                    StringBuilder tmpSb = new StringBuilder();
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    tmpSb.Append("OnStatusReceived() - Unknown autoacquire value '" + tmpStr + "'\r\n");
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    _logger.Error(tmpSb.ToString());
                                }
                            }
                        }
                        break;

                    // Replies with the control's status number, adjusted for the calibration sync.
                    // Example: status 11 with sensor "17" and no calibration file available sets
                    // the sync flag and replies "11 17", provided SYSTEM_PATH is found. Later
                    // polls that return 11 are reported as 2. When the control returns 6 or 7,
                    // AutoAcquire is switched off and on again, the sync ends and that status is
                    // reported unchanged.
                    case "getimagestatus":
                        {
                            int tmpStatus = this._AcquisitionInfo[currentModule].AcquisitionControl.GetImageStatus();
                            _logger.Debug("getimagestatus " + tmpStatus.ToString());
                            if (_syncInProgress)
                            {
                                if (tmpStatus == STATUS_NEED_TO_READ_COR)
                                {
                                    tmpStatus = STATUS_READY;
                                }
                                else if (tmpStatus == STATUS_CALIBRATION_LOADED || tmpStatus == STATUS_CALIBRATION_NOT_LOADED)
                                {
                                    // Switching AutoAcquire off and on after a calibration change
                                    // puts the control back into automatic acquisition with the
                                    // new calibration state.
                                    this._AcquisitionInfo[currentModule].AcquisitionControl.AutoAcquire = false;
                                    this._AcquisitionInfo[currentModule].AcquisitionControl.AutoAcquire = true;
                                    this._syncInProgress = false;
                                }
                            }
                            else if (tmpStatus == STATUS_NEED_TO_READ_COR)
                            {
                                // Reached only outside a sync. Controls that do not implement
                                // ICalibProps fall through and report 11 as is.
                                _logger.Debug("getimagestatus " + tmpStatus.ToString());

                                //if it is an acq ctrl, get the sensor ID
                                ICalibProps tmpCalibProps = this._AcquisitionInfo[currentModule].AcquisitionControl as ICalibProps;
                                if (tmpCalibProps != null)
                                {
                                    string tmpSensorID = tmpCalibProps.SensorID;
                                    string tmpQualifier = "";

                                    //we have the sensor ID, get the IsCalibrationAvailable
                                    int tmpSensID = Int32.Parse(tmpSensorID);
                                    // SensorID is a string that must parse as an integer. A
                                    // non-numeric ID throws FormatException out of this handler.
                                    if (!tmpCalibProps.IsCalibrationFileAvailable(tmpSensID, ref tmpQualifier))
                                    {
                                        this._syncInProgress = true;
                                        string tmpSysPath = GetCorFilePath();

                                        if (tmpSysPath != null)
                                        {
                                            string tmpReply = STATUS_NEED_TO_READ_COR + " " + tmpSensorID;
                                            e.Connection.BeginSend(GetByteArray(tmpReply));
                                            return;
                                        }
                                        else
                                        {
                                            // With no SYSTEM_PATH there is nowhere to write a
                                            // calibration file, so the status is reported as 2
                                            // even though the sync flag was set.
                                            tmpStatus = STATUS_READY;
                                        }
                                    }
                                }
                            }
                            // The status reply replaces the ack, so the client receives exactly
                            // one message per poll.
                            e.Connection.BeginSend(GetByteArray(tmpStatus.ToString()));
                            return;
                        }
                    default:
                        {
                            StringBuilder tmpSb = new StringBuilder();
                            tmpSb.Append("------------------------------------------------\r\n");
                            tmpSb.Append("OnStatusReceived() - Received unknown token " + e.Connection.ConnectionId + "\r\n");
                            tmpSb.Append(tmpStr + "\r\n");
                            tmpSb.Append("------------------------------------------------\r\n");
                            _logger.Error(tmpSb.ToString());
                        }
                        break;
                }
            }
            else
            {
                StringBuilder tmpSb = new StringBuilder();
                tmpSb.Append("------------------------------------------------\r\n");
                tmpSb.Append("OnStatusReceived() - Received Empty token " + e.Connection.ConnectionId + "\r\n");
                tmpSb.Append("------------------------------------------------\r\n");
                _logger.Error(tmpSb.ToString());
            }
            e.Connection.BeginSend(ackMessage);
        }
        /// <summary>
        /// Sets the UI culture of the thread it runs on and then awaits the plugin. When it is
        /// called through the dispatcher, that culture change stays on the UI thread after the
        /// plugin finishes.
        /// </summary>
        public async Task RunPluginUIAsync(IOnepixStudyPlugin plugin, IOnepixStudyPluginContext pluginContext)
        {
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(_pluginCultureName);

            await plugin.Run(pluginContext);
        }

        #endregion

        /// <summary>
        /// Handles plugin channel messages. "regplugin" and "unregplugin" manage tokens, "settings"
        /// applies registry strings, and "putviewset" uploads the DICOM viewset to tmpvs. "run",
        /// "run2" and "runplugin" run a plugin on that viewset and reply with an image count. "go"
        /// and "go2" then return one image each, by index 0 up to count minus 1.
        /// </summary>
        private async Task OnPluginReceived(MessageEventArgs e)
        {
            //plugin id#regplugin#progid#[Culture] -> returns int index
            //plugin id#go#index -> returns image
            const string delimiter = "#";
            string[] cols = Encoding
                .GetEncoding(1252)
                .GetString(e.Buffer)
                .Split(delimiter.ToCharArray());
            
                if (cols.Length != 0)
                {
                    var col = cols.GetEnumerator();
                    col.MoveNext();
                    var currentPlugin = Int32.Parse((string)col.Current);

                    col.MoveNext();
                    string tmpStr = (string)col.Current;

                    switch (tmpStr)
                    {
                        case "regplugin":
                            {
                                col.MoveNext();
                                string tmpProgID = (string)col.Current;

                                // The culture field is optional. When present, it changes the
                                // culture for every later plugin run, not only this token.
                                if (col.MoveNext())
                                {
                                    _pluginCultureName = (string)col.Current;
                                }

                                foreach (var pluginInfo in this._PluginInfo)
                                {
                                    if (pluginInfo.Value.ProgramID.Equals(tmpProgID))
                                    {
                                        currentPlugin = pluginInfo.Key;
                                        break;
                                    }
                                }

                                // Same token rules as "regmodule": a matching ProgID reuses its
                                // token, and only a request token of 0 allocates a new one.
                                if (currentPlugin == 0)
                                {
                                    currentPlugin = this._pluginCounter++;
                                    string msg = string.Format("regplugin: {0}, {1}", currentPlugin, tmpProgID);
                                    _logger.Debug(msg);
                                    this._PluginInfo.TryAdd(currentPlugin, new PluginInfo(null, tmpProgID));
                                }

                                e.Connection.BeginSend(GetByteArray(currentPlugin.ToString()));
                            }
                            return;

                        case "unregplugin":
                            {
                                this._PluginInfo.TryRemove(currentPlugin, out var tmpInfo);
                                string msg = string.Format("unregplugin: {0}", currentPlugin);
                                _logger.Debug(msg);
                                e.Connection.BeginSend(GetByteArray(currentPlugin.ToString()));
                            }
                            return;

                        case "settings":
                            {
                                col.MoveNext();
                                tmpStr = (string)col.Current;

                                // Only the "import" and "twain" settings kinds are accepted. Both
                                // are applied the same way, and other kinds are logged. The client
                                // gets "ack" in every case.
                                if (tmpStr.Equals("import") || tmpStr.Equals("twain"))
                                {
                                    col.MoveNext();
                                    string tmpRegEntries = (string)col.Current;
                                    SetClientRegistry(tmpRegEntries);
                                }
                                else
                                {
                                    StringBuilder tmpSb = new StringBuilder();
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    tmpSb.Append("OnPluginReceived() - Unknown Settingsfile " + tmpStr + " (" + e.Connection.ConnectionId + ")\r\n");
                                    tmpSb.Append(tmpStr + "\r\n");
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    _logger.Error(tmpSb.ToString());
                                }
                            }
                            break;

                        // Same upload scheme as "putfile", but the completed file becomes tmpvs in
                        // the temp folder. Completion is acknowledged with a plain "ack" because
                        // no custom message is given.
                        case "putviewset":
                            {
                                col.MoveNext();
                                tmpStr = (string)col.Current;

                                int tmpSize = Int32.Parse(tmpStr);
                                _logger.Debug("putviewset " + tmpSize.ToString());
                                string path = _tmpPath + "tmpvs";

                                if (File.Exists(path))
                                    File.Delete(path);

                                ReceiveInfo tmpReceiveInfo = new ReceiveInfo(path, tmpSize, e.Connection);

                                this._receiveMap.TryAdd(e.Connection.ConnectionId, tmpReceiveInfo);
                            }
                            break;

                        // Runs a COM plugin on the viewset in tmpvs. The plugin is expected to
                        // list its results in ieptmp\flist.txt, one line per image with six
                        // '#'-separated fields. The reply is the number of valid lines. If no list
                        // file appears, the reply is "0", the previous image list stays and tmpvs
                        // is not deleted.
                        case "run":
                            {
                                if (!InitializePlugin(currentPlugin))
                                    break;
                                CDRDataFactoryClass tmpDF = new CDRDataFactoryClass();
                                ICDRViewSet tmpVs = tmpDF.CreateUnassignedViewSet();

                                string exportPath = _tmpPath + "tmpvs";
                                if (tmpVs.ImportDicom(exportPath))
                                {
                                    string tmpListFile = _tmpPath + "ieptmp\\flist.txt";

                                    // A stale list from an earlier run is removed, so only lines
                                    // written by this run are counted.
                                    if (File.Exists(tmpListFile))
                                        File.Delete(tmpListFile);

                                    int tmpFG = GetForegroundWindow();

                                    // This plugin runs on the socket thread, whereas "run2" runs
                                    // its plugin on the dispatcher thread.
                                    this._PluginInfo[currentPlugin].Plugin.Run(tmpVs);
                                    SetForegroundWindow(tmpFG);
                                    int resCounter = 0;

                                    if (File.Exists(tmpListFile))
                                    {
                                        _tmpImageHeaders = new List<TMPIMAGEHEADER>();
                                        try
                                        {
                                            using FileStream tmpFs = File.OpenRead(tmpListFile);
                                            StreamReader tmpSr = new StreamReader(tmpFs, Encoding.Default);

                                            string tmpLine;
                                            while ((tmpLine = tmpSr.ReadLine()) != null)
                                            {
                                                string[] tmpCols = tmpLine.Split('#');

                                                // Fields are keep flag, selection, length,
                                                // compression, date and file path. Example:
                                                // "k#2#1024#0#45123.5#C:\t\i.dcm" gives a kept file
                                                // of 1024 bytes for view set item 2. Lines with a
                                                // different field count are logged and skipped, so
                                                // they do not take a "go" index.
                                                if (tmpCols.Length == 6)
                                                {
                                                    string tmpKeepFlag;
                                                    string tmpLength;
                                                    string tmpSelection;
                                                    string tmpCompression;
                                                    string tmpDate;
                                                    string tmpFilePath;
                                                    TMPIMAGEHEADER tmpIH = default(TMPIMAGEHEADER);

                                                    tmpKeepFlag = tmpCols[0];
                                                    tmpSelection = tmpCols[1];
                                                    tmpLength = tmpCols[2];
                                                    tmpCompression = tmpCols[3];
                                                    tmpDate = tmpCols[4];
                                                    tmpFilePath = tmpCols[5];

                                                    // Only "k" keeps the image file. Any other flag
                                                    // makes "go" delete the file after sending it.
                                                    if (tmpKeepFlag.Equals("k"))
                                                    {
                                                        tmpIH.deleteFile = false;
                                                    }
                                                    else
                                                    {
                                                        tmpIH.deleteFile = true;
                                                    }

                                                    // Parsing with en-US makes "45123.5" read as a
                                                    // decimal fraction regardless of the machine's
                                                    // regional settings.
                                                    System.Globalization.CultureInfo tmpCulture = new System.Globalization.CultureInfo("en-US");

                                                    tmpIH.fileLength = UInt32.Parse(tmpLength);

                                                    tmpIH.vsiNbr = Int32.Parse(tmpSelection);
                                                    tmpIH.compression = UInt32.Parse(tmpCompression);
                                                    tmpIH.date = System.Double.Parse(tmpDate, tmpCulture.NumberFormat);
                                                    tmpIH.filePath = tmpFilePath;

                                                    this._tmpImageHeaders.Add(tmpIH);
                                                    resCounter++;
                                                }
                                                else
                                                {
                                                    StringBuilder tmpSb = new StringBuilder();
                                                    tmpSb.Append("------------------------------------------------\r\n");
                                                    tmpSb.Append("OnPluginReceived() - splitLine.Length != 6 (" + e.Connection.ConnectionId + ")\r\n");
                                                    tmpSb.Append("------------------------------------------------\r\n");
                                                    _logger.Error(tmpSb.ToString());
                                                }
                                            }
                                            tmpFs.Close();
                                        }
                                        catch (Exception ex)
                                        {
                                            StringBuilder tmpSb = new StringBuilder();
                                            tmpSb.Append("------------------------------------------------\r\n");
                                            tmpSb.Append("OnPluginReceived() - Unable to import viewset " + e.Connection.ConnectionId + "\r\n");
                                            tmpSb.Append(ex.ToString() + "\r\n");
                                            tmpSb.Append("------------------------------------------------\r\n");
                                            _logger.Error(tmpSb.ToString());
                                        }
                                        finally
                                        {
                                            // The list and the imported viewset are deleted
                                            // whether parsing succeeded or not. The image files
                                            // named in the list are left for "go".
                                            if (File.Exists(tmpListFile))
                                                File.Delete(tmpListFile);

                                            if (File.Exists(exportPath))
                                                File.Delete(exportPath);
                                        }
                                    }
                                    _logger.Debug("get " + resCounter.ToString() + " images");
                                    string tmpResult = resCounter.ToString();
                                    e.Connection.BeginSend(GetByteArray(tmpResult));
                                    return;
                                }
                                else
                                {
                                    StringBuilder tmpSb = new StringBuilder();
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    tmpSb.Append("OnPluginReceived() - Unable to import viewset " + e.Connection.ConnectionId + "\r\n");
                                    tmpSb.Append(tmpStr + "\r\n");
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    _logger.Error(tmpSb.ToString());
                                }
                            }
                            break;

                        // Like "run", but with a twelve-field list in rteptmp\flist.txt. The
                        // fields are keep flag, selection, length, width, height, bits per pixel,
                        // pixel format, date, compression, DPI, source name and path. The plugin
                        // runs on the dispatcher thread, and the result list feeds "go2".
                        case "run2":
                            {
                                if (!InitializePlugin(currentPlugin))
                                    break;

                                CDRDataFactoryClass tmpDF = new CDRDataFactoryClass();
                                ICDRViewSet tmpVs = tmpDF.CreateUnassignedViewSet();

                                string exportPath = _tmpPath + "tmpvs";
                                if (tmpVs.ImportDicom(exportPath))
                                {
                                    _ = tmpVs.Count;

                                    string tmpListFile = _tmpPath + "rteptmp\\flist.txt";
                                    _logger.Debug(this._PluginInfo[currentPlugin].Plugin.Name);

                                    if (File.Exists(tmpListFile))
                                        File.Delete(tmpListFile);

                                    int tmpFG = GetForegroundWindow();
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        this._PluginInfo[currentPlugin].Plugin.Run(tmpVs);
                                    });
                                    SetForegroundWindow(tmpFG);
                                    int resCounter = 0;

                                    if (File.Exists(tmpListFile))
                                    {
                                        _tmpTwainImageHeaders = new List<TMPTWAINIMAGEHEADER>();
                                        try
                                        {
                                            using FileStream tmpFs = File.OpenRead(tmpListFile);
                                            StreamReader tmpSr = new StreamReader(tmpFs, Encoding.Default);

                                            string tmpLine;
                                            while ((tmpLine = tmpSr.ReadLine()) != null)
                                            {
                                                string[] tmpCols = tmpLine.Split('#');

                                                const int SplitLineLen = 12;
                                                if (tmpCols.Length == SplitLineLen)
                                                {
                                                    string tmpKeepFlag;
                                                    string tmpSelection;
                                                    string tmpLength;
                                                    string tmpWidth;
                                                    string tmpHeight;
                                                    string tmpBpp;
                                                    string tmpPixFmt;
                                                    string tmpDate;
                                                    string tmpDpi;
                                                    string tmpCompression;
                                                    string tmpSource;
                                                    string tmpFilePath;
                                                    TMPTWAINIMAGEHEADER tmpIH = default(TMPTWAINIMAGEHEADER);

                                                    tmpKeepFlag = tmpCols[0];
                                                    tmpSelection = tmpCols[1];
                                                    tmpLength = tmpCols[2];
                                                    tmpWidth = tmpCols[3];
                                                    tmpHeight = tmpCols[4];
                                                    tmpBpp = tmpCols[5];
                                                    tmpPixFmt = tmpCols[6];
                                                    tmpDate = tmpCols[7];
                                                    // The DPI is field 9 and compression is field 8, so
                                                    // these two assignments do not follow the field
                                                    // order.
                                                    tmpDpi = tmpCols[9];
                                                    tmpCompression = tmpCols[8];
                                                    tmpSource = tmpCols[10];
                                                    tmpFilePath = tmpCols[11];

                                                    if (tmpKeepFlag.Equals("k"))
                                                    {
                                                        tmpIH.deleteFile = false;
                                                    }
                                                    else
                                                    {
                                                        tmpIH.deleteFile = true;
                                                    }

                                                    System.Globalization.CultureInfo tmpCulture = new System.Globalization.CultureInfo("en-US");

                                                    tmpIH.fileLength = UInt32.Parse(tmpLength);

                                                    tmpIH.vsiNbr = UInt32.Parse(tmpSelection);
                                                    tmpIH.imageWidth = UInt32.Parse(tmpWidth);
                                                    tmpIH.imageHeight = UInt32.Parse(tmpHeight);
                                                    tmpIH.bitsPerPixel = UInt32.Parse(tmpBpp);
                                                    tmpIH.pixelFormat = UInt32.Parse(tmpPixFmt);
                                                    tmpIH.imageCompression = UInt32.Parse(tmpCompression);

                                                    tmpIH.imageDate = Double.Parse(tmpDate, tmpCulture.NumberFormat);
                                                    tmpIH.scanDPI = Double.Parse(tmpDpi, tmpCulture.NumberFormat);
                                                    tmpIH.sourceName = tmpSource;
                                                    tmpIH.filePath = tmpFilePath;

                                                    _tmpTwainImageHeaders.Add(tmpIH);
                                                    resCounter++;
                                                }
                                                else
                                                {
                                                    StringBuilder tmpSb = new StringBuilder();
                                                    tmpSb.Append("------------------------------------------------\r\n");
                                                    tmpSb.Append("OnPluginReceived() - splitLine.Length != 10 (" + e.Connection.ConnectionId + ")\r\n");
                                                    tmpSb.Append("------------------------------------------------\r\n");
                                                    _logger.Error(tmpSb.ToString());
                                                }
                                            }
                                            tmpFs.Close();
                                        }
                                        catch (Exception ex)
                                        {
                                            StringBuilder tmpSb = new StringBuilder();
                                            tmpSb.Append("------------------------------------------------\r\n");
                                            tmpSb.Append("OnPluginReceived() - Unable to import viewset " + e.Connection.ConnectionId + "\r\n");
                                            tmpSb.Append(ex.ToString() + "\r\n");
                                            tmpSb.Append("------------------------------------------------\r\n");
                                            _logger.Error(tmpSb.ToString());
                                        }
                                        finally
                                        {
                                            if (File.Exists(tmpListFile))
                                                File.Delete(tmpListFile);

                                            if (File.Exists(exportPath))
                                                File.Delete(exportPath);
                                        }
                                    }
                                    _logger.Debug("get " + resCounter.ToString() + " images");
                                    string tmpResult = resCounter.ToString();
                                    e.Connection.BeginSend(GetByteArray(tmpResult));
                                    return;
                                }
                                else
                                {
                                    StringBuilder tmpSb = new StringBuilder();
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    tmpSb.Append("OnPluginReceived() - Unable to import viewset " + e.Connection.ConnectionId + "\r\n");
                                    tmpSb.Append(tmpStr + "\r\n");
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    _logger.Error(tmpSb.ToString());
                                }
                            }
                            break;

                        // Runs a loaded study plugin on the uploaded viewset and collects what it
                        // exported through _proxyUpdateStrategy. An exported viewset file becomes
                        // image 0 with view set item 0. Each exported image follows with view set
                        // item 1 and its compression type. The reply is the count, or "0" when
                        // nothing was exported or the import fails. This case never sends the
                        // trailing ack.
                        case "runplugin":
                            {
                                GartaNo.DalviLioFactory tmpDF = new GartaNo.DalviLioFactory();
                                GartaNo.IOnepixViewSet tmpVs = tmpDF.CreateUnassignedViewSet();

                                var exportPath = _tmpPath + "tmpvs";

                                if (tmpVs.ImportDicom(exportPath))
                                {
                                    // Wrapper references from an earlier run are cleared before
                                    // the new viewset is wrapped.
                                    DalviLio.DalviLioFactory.Instance.ClearAllReferences();
                                    var calmelinViewSet = DalviLio.DalviLioFactory.Instance.WrapCalmelinViewSet(tmpVs);
                                    var progID = _PluginInfo[currentPlugin].ProgramID;

                                    // Looks up the study plugin by the ProgID registered for this
                                    // token. A ProgID that matches no loaded plugin's Name throws
                                    // KeyNotFoundException.
                                    var plugin = _studyPluginNameToPlugin[progID];

                                    int tmpFocusedWindow = GetForegroundWindow();
                                    SetForegroundWindow(((IntPtr)_hwnd).ToInt32());
                                    var pluginContext = OnepixPluginFactory.Instance.CreateOnepixStudyPluginContext(
                                        _pluginCultureName,
                                        calmelinViewSet,
                                        null,
                                        null,
                                        _hwnd,
                                        _logger,
                                        null,
                                        null);
                                    // InvokeAsync yields the Task returned by RunPluginUIAsync.
                                    // The first await waits until the dispatcher has started the
                                    // plugin, and the second waits until the plugin has finished.
                                    await await Application.Current.Dispatcher.InvokeAsync(() => RunPluginUIAsync(plugin, pluginContext));

                                    SetForegroundWindow(tmpFocusedWindow);

                                    var exportImageList = _proxyUpdateStrategy.ExportedImages;
                                    string exportedViewSetPath = _proxyUpdateStrategy.ExportedViewSet;
                                    int resCounter = 0;


                                    // When nothing was exported, the count stays 0 and
                                    // _tmpImageHeaders keeps the list from the previous run.
                                    if ((exportImageList.Count > 0) || !string.IsNullOrEmpty(exportedViewSetPath))
                                    {
                                        Application.Current.Dispatcher.Invoke(()  =>   
                                        {
                                            _progressWindow.Owner = Application.Current.MainWindow;
                                            _progressWindow.ProgressBar.IsIndeterminate = true;
                                            _progressWindow.ProgressBar.Minimum = 0;
                                            _progressWindow.ProgressBar.Value = 0;
                                            _progressWindow.Show();
                                        });

                                        // Sum of all export file sizes, used as the progress bar
                                        // maximum. OnSent advances the bar by the size of each
                                        // chunk.
                                        int totalSize = 0;

                                        _tmpImageHeaders = new List<TMPIMAGEHEADER>();
                                        // The viewset file is inserted first, so when both exist
                                        // it is always image 0 and the images start at index 1.
                                        if (!string.IsNullOrEmpty(exportedViewSetPath))
                                        {
                                            TMPIMAGEHEADER tmpIH = new()
                                            {
                                                deleteFile = true,
                                                vsiNbr = 0,
                                                fileLength = (uint)new FileInfo(exportedViewSetPath).Length,
                                                filePath = exportedViewSetPath
                                            };
                                            _tmpImageHeaders.Add(tmpIH);
                                            totalSize += (int)tmpIH.fileLength;
                                        }
                                        foreach (var exportedImage in exportImageList)
                                        {

                                            TMPIMAGEHEADER tmpIH = new()
                                            {
                                                deleteFile = true,
                                                vsiNbr = 1,
                                                fileLength = (uint)new FileInfo(exportedImage.Path).Length,
                                                filePath = exportedImage.Path,
                                                compression = (uint)exportedImage.CompressionType
                                            };

                                            this._tmpImageHeaders.Add(tmpIH);
                                            totalSize += (int)tmpIH.fileLength;
                                        }
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            _progressWindow.ProgressBar.Maximum = totalSize;
                                            _progressWindow.ProgressBar.IsIndeterminate = false;
                                        });

                                        // The strategy's collected exports are reset after their
                                        // paths are copied, so the next run starts empty.
                                        _proxyUpdateStrategy.Reset();

                                        resCounter = this._tmpImageHeaders.Count;
                                    }

                                    _logger.Debug("get " + resCounter.ToString() + " images");
                                    string tmpResult = resCounter.ToString();
                                    e.Connection.BeginSend(GetByteArray(tmpResult));
                                    return;
                                }
                                else
                                {
                                    StringBuilder tmpSb = new StringBuilder();
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    tmpSb.Append("OnPluginReceived() - Unable to import viewset " + e.Connection.ConnectionId + "\r\n");
                                    tmpSb.Append(tmpStr + "\r\n");
                                    tmpSb.Append("------------------------------------------------\r\n");
                                    _logger.Error(tmpSb.ToString());
                                    e.Connection.BeginSend(GetByteArray("0"));
                                }
                            }
                            return;

                        // Sends image number N of the last "run" or "runplugin" as one binary
                        // message: the file length, view set item number, compression and date,
                        // followed by the file bytes. An index outside the list throws
                        // ArgumentOutOfRangeException. Kept files survive and others are deleted
                        // after reading. The last index also hides the progress window.
                        case "go":
                            {
                                col.MoveNext();
                                tmpStr = (string)col.Current;
                                int tmpImageNr = Int32.Parse(tmpStr);
                                _logger.Debug("go " + tmpImageNr.ToString());

                                IMAGEHEADER tmpIH = new IMAGEHEADER();

                                tmpIH.vsiNbr = this._tmpImageHeaders[tmpImageNr].vsiNbr;
                                tmpIH.fileLength = this._tmpImageHeaders[tmpImageNr].fileLength;
                                tmpIH.compression = this._tmpImageHeaders[tmpImageNr].compression;
                                tmpIH.date = this._tmpImageHeaders[tmpImageNr].date;

                                // The buffer is sized from the marshalled size of IMAGEHEADER, and
                                // the file bytes start at that offset directly after the written
                                // fields.
                                int tmpIHSize = Marshal.SizeOf(tmpIH);

                                int tmpTotSize = tmpIHSize + (int)(this._tmpImageHeaders[tmpImageNr].fileLength);

                                byte[] tmpData = new byte[tmpTotSize];
                                MemoryStream tmpMS = new MemoryStream(tmpData);
                                BinaryWriter tmpBw = new BinaryWriter(tmpMS);

                                // Write order defines the wire format: fileLength first, so its
                                // four bytes sit at offset 0, which the failure path below relies
                                // on.
                                tmpBw.Write(tmpIH.fileLength);
                                tmpBw.Write(tmpIH.vsiNbr);
                                tmpBw.Write(tmpIH.compression);
                                tmpBw.Write(tmpIH.date);
                                tmpBw.Close();
                                tmpMS.Close();

                                try
                                {
                                    using FileStream tmpFs = File.OpenRead(this._tmpImageHeaders[tmpImageNr].filePath);
                                    BinaryReader tmpBr = new BinaryReader(tmpFs);

                                    // A single Read may return fewer bytes than requested, in
                                    // which case the tail of the buffer stays zero.
                                    tmpBr.Read(tmpData, tmpIHSize, (int)this._tmpImageHeaders[tmpImageNr].fileLength);
                                    tmpBr.Close();
                                    tmpFs.Close();
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, "OnPluginReceived() - Unable to read image " + this._tmpImageHeaders[tmpImageNr].filePath);
                                    // the header alone, with a file length of 0: no image data follows
                                    tmpTotSize = tmpIHSize;
                                    Array.Resize(ref tmpData, tmpTotSize);
                                    // Zeroes the fileLength field at offset 0, so the header tells
                                    // the client that no image bytes follow.
                                    Array.Clear(tmpData, 0, sizeof(uint));
                                }
                                if (this._tmpImageHeaders[tmpImageNr].deleteFile)
                                {
                                    if (File.Exists(this._tmpImageHeaders[tmpImageNr].filePath))
                                        File.Delete(this._tmpImageHeaders[tmpImageNr].filePath);
                                }

                                bool tmpLastImage = false;
                                // Example: with 3 images, index 2 is the last one.
                                if (tmpImageNr + 1 == this._tmpImageHeaders.Count)
                                {
                                    tmpLastImage = true;
                                }

                                // The last-image flag travels with the chunked send, so OnSent
                                // hides the progress window when it queues the final chunk.
                                if (tmpTotSize > MAX_SEND_SIZE)
                                {
                                    //add to sendmap
                                    this._sendMap.TryAdd(e.Connection.ConnectionId, new SendInfo(tmpData, tmpLastImage));

                                    byte[] tmpSendBuff = new byte[MAX_SEND_SIZE];
                                    Array.Copy(tmpData, tmpSendBuff, MAX_SEND_SIZE);
                                    e.Connection.BeginSend(tmpSendBuff);
                                }
                                else
                                {
                                    e.Connection.BeginSend(tmpData);

                                    if (tmpLastImage && this._progressWindow.IsVisible)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            this._progressWindow.Hide();
                                        });
                                    }
                                }
                            }
                            return;

                        // Sends image number N of the last "run2". The header starts with a
                        // 64-byte ASCII source name, followed by the length, width, height, view
                        // set item number, bits per pixel, pixel format, DPI, date and
                        // compression, and the file bytes follow. Files are deleted after reading
                        // unless kept. This case does not update the progress window.
                        case "go2":
                            {
                                col.MoveNext();
                                tmpStr = (string)col.Current;
                                int tmpImageNr = Int32.Parse(tmpStr);

                                TWAINIMAGEHEADER tmpIH = new TWAINIMAGEHEADER();

                                tmpIH.vsiNbr = this._tmpTwainImageHeaders[tmpImageNr].vsiNbr;
                                tmpIH.fileLength = this._tmpTwainImageHeaders[tmpImageNr].fileLength;
                                tmpIH.imageWidth = this._tmpTwainImageHeaders[tmpImageNr].imageWidth;
                                tmpIH.imageHeight = this._tmpTwainImageHeaders[tmpImageNr].imageHeight;
                                tmpIH.bitsPerPixel = this._tmpTwainImageHeaders[tmpImageNr].bitsPerPixel;
                                tmpIH.imageDate = this._tmpTwainImageHeaders[tmpImageNr].imageDate;
                                tmpIH.imageCompression = this._tmpTwainImageHeaders[tmpImageNr].imageCompression;
                                tmpIH.pixelFormat = this._tmpTwainImageHeaders[tmpImageNr].pixelFormat;
                                tmpIH.scanDPI = this._tmpTwainImageHeaders[tmpImageNr].scanDPI;
                                tmpIH.sourceName = this._tmpTwainImageHeaders[tmpImageNr].sourceName;

                                int tmpIHSize = Marshal.SizeOf(tmpIH);

                                int tmpTotSize = tmpIHSize + (int)(this._tmpTwainImageHeaders[tmpImageNr].fileLength);

                                byte[] tmpData = new byte[tmpTotSize];
                                MemoryStream tmpMS = new MemoryStream(tmpData);
                                BinaryWriter tmpBw = new BinaryWriter(tmpMS);

                                byte[] tmpSourceNameBytes = System.Text.Encoding.ASCII.GetBytes(tmpIH.sourceName);
                                const int MAX_SOURCE_NAME_LENGTH = 64;

                                // Names longer than 64 bytes are cut at 64, and shorter ones are
                                // padded with zero bytes. Example: "Scan7" writes 5 bytes and then
                                // 59 zeros.
                                int tmpCopyLen = (tmpSourceNameBytes.Length > MAX_SOURCE_NAME_LENGTH) ? MAX_SOURCE_NAME_LENGTH : tmpSourceNameBytes.Length;
                                int i;
                                for (i = 0; i < tmpCopyLen; i++)
                                    tmpBw.Write(tmpSourceNameBytes[i]);
                                for (; i < MAX_SOURCE_NAME_LENGTH; i++)
                                    tmpBw.Write((byte)0);

                                tmpBw.Write(tmpIH.fileLength);
                                tmpBw.Write(tmpIH.imageWidth);
                                tmpBw.Write(tmpIH.imageHeight);
                                tmpBw.Write(tmpIH.vsiNbr);
                                tmpBw.Write(tmpIH.bitsPerPixel);
                                tmpBw.Write(tmpIH.pixelFormat);
                                tmpBw.Write(tmpIH.scanDPI);
                                tmpBw.Write(tmpIH.imageDate);
                                tmpBw.Write(tmpIH.imageCompression);

                                tmpBw.Close();
                                tmpMS.Close();

                                try
                                {
                                    using FileStream tmpFs = File.OpenRead(this._tmpTwainImageHeaders[tmpImageNr].filePath);
                                    BinaryReader tmpBr = new BinaryReader(tmpFs);

                                    tmpBr.Read(tmpData, tmpIHSize, (int)this._tmpTwainImageHeaders[tmpImageNr].fileLength);
                                    tmpBr.Close();
                                    tmpFs.Close();
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, "OnPluginReceived() - Unable to read image " + this._tmpTwainImageHeaders[tmpImageNr].filePath);
                                    // the header alone, with a file length of 0: no image data follows
                                    tmpTotSize = tmpIHSize;
                                    Array.Resize(ref tmpData, tmpTotSize);
                                    // The fileLength field starts right after the 64-byte name, so
                                    // clearing offset 64 marks "no image data" in this header.
                                    Array.Clear(tmpData, MAX_SOURCE_NAME_LENGTH, sizeof(uint));
                                }
                                if (this._tmpTwainImageHeaders[tmpImageNr].deleteFile)
                                {
                                    if (File.Exists(this._tmpTwainImageHeaders[tmpImageNr].filePath))
                                        File.Delete(this._tmpTwainImageHeaders[tmpImageNr].filePath);
                                }

                                if (tmpTotSize > MAX_SEND_SIZE)
                                {
                                    //add to sendmap
                                    this._sendMap.TryAdd(e.Connection.ConnectionId, new SendInfo(tmpData));

                                    byte[] tmpSendBuff = new byte[MAX_SEND_SIZE];
                                    Array.Copy(tmpData, tmpSendBuff, MAX_SEND_SIZE);
                                    e.Connection.BeginSend(tmpSendBuff);
                                }
                                else
                                {
                                    e.Connection.BeginSend(tmpData);
                                }
                            }
                            return;

                        default:
                            {
                                StringBuilder tmpSb = new StringBuilder();
                                tmpSb.Append("------------------------------------------------\r\n");
                                tmpSb.Append("OnPluginReceived() - Received unknown token " + e.Connection.ConnectionId + "\r\n");
                                tmpSb.Append(tmpStr + "\r\n");
                                tmpSb.Append("------------------------------------------------\r\n");
                                _logger.Error(tmpSb.ToString());
                            }
                            break;
                    }
                }
                else
                {
                    StringBuilder tmpSb = new StringBuilder();
                    tmpSb.Append("------------------------------------------------\r\n");
                    tmpSb.Append("OnPluginReceived() - Received Empty token " + e.Connection.ConnectionId + "\r\n");
                    tmpSb.Append("------------------------------------------------\r\n");
                    _logger.Error(tmpSb.ToString());
                }

                // Shared reply for "settings", "putviewset", a failed "run" or "run2", unknown
                // tokens and empty messages.
                e.Connection.BeginSend(ackMessage);
        }

        /// <summary>
        /// Every new connection is recorded as UNKNOWN until its first message names its channel.
        /// Receiving starts only for connections accepted by the server side. Others are only
        /// logged.
        /// </summary>
        public override void OnConnected(ConnectionEventArgs e)
        {
            _logger.Debug("OnConnected() - " + e.Connection.ConnectionId);
            _connectionList.Add(e.Connection);
            this._connectionMap.TryAdd(e.Connection.ConnectionId, ChannelTypes.UNKNOWN);

            if (e.Connection.Host.HostType == HostType.Server)
            {
                e.Connection.BeginReceive();
            }
            else
            {
                StringBuilder tmpSb = new StringBuilder();
                tmpSb.Append("------------------------------------------------\r\n");
                tmpSb.Append("OnConnected() - host is not server?\r\n");
                tmpSb.Append("------------------------------------------------\r\n");
                _logger.Error(tmpSb.ToString());
            }
        }

        /// <summary>
        /// Drives chunked sends and decides when a connection may receive again. With a _sendMap
        /// entry, each completed chunk triggers the next one. The final piece removes the entry, so
        /// the completion of that piece goes on to the receive logic. Connections in _noReceiveList
        /// do not start receiving.
        /// </summary>
        public override void OnSent(MessageEventArgs e)
        {
            if (this._sendMap.ContainsKey(e.Connection.ConnectionId))
            {
                SendInfo info = this._sendMap[e.Connection.ConnectionId];
                // The completed buffer's length is added to Offset. Example: 250000 bytes with a
                // 100000 limit leave 150000, then 50000, and the 50000 piece is sent after the
                // entry is removed.
                int sentBytes = e.Buffer.Length;

                info.Offset += sentBytes;

                int tmpSize = info.SendSize - info.Offset;

                if (tmpSize > MAX_SEND_SIZE)
                {
                    byte[] tmpSend = new byte[MAX_SEND_SIZE];
                    Array.Copy(info.SendBuffer, info.Offset, tmpSend, 0, MAX_SEND_SIZE);
                    e.Connection.BeginSend(tmpSend);

                    // Only intermediate chunks advance the progress bar. The final piece hides the
                    // window when it belongs to the last image.
                    if(this._progressWindow.IsVisible)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this._progressWindow.ProgressBar.Value += sentBytes;
                        });
                    }
                }
                else
                {
                    this._sendMap.TryRemove(e.Connection.ConnectionId, out var _);
                    byte[] tmpSend = new byte[tmpSize];
                    Array.Copy(info.SendBuffer, info.Offset, tmpSend, 0, tmpSize);
                    e.Connection.BeginSend(tmpSend);

                    if (this._progressWindow.IsVisible && info.IsLastSend)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this._progressWindow.Hide();
                        });
                    }
                }
            }
            else if (this._noReceiveList.ContainsKey(e.Connection.ConnectionId))
            {
                // The command connection of a "putcor" stays silent until the DATA upload
                // completes and OnReceived restarts it.
                return;
            }
            else if (e.Connection.Host.HostType == HostType.Server)
            {
                // On the server side, receiving restarts only when the completed send was not
                // flagged SentByServer by the socket library.
                if (!e.SentByServer)
                {
                    e.Connection.BeginReceive();
                }
            }
            else
            {
                e.Connection.BeginReceive();
            }
        }

        /// <summary>
        /// Removes every trace of a closed connection: the list, closing map, reverse map, channel
        /// map, any pending chunked send and any pending upload. The progress window is reset and
        /// hidden. An unfinished upload only has its writer closed, so its temp file is never moved
        /// to the final path.
        /// </summary>
        private void OnDisconnectedEx(ISocketConnection connection)
        {
            _connectionList.Remove(connection);

            if (_closingConnectionMap.ContainsKey(connection.ConnectionId))
            {
                _logger.Debug("OnDisconnected(): removed " + connection.ConnectionId + " " + this._closingConnectionMap[connection.ConnectionId] + " from closingConnectionMap");
                this._closingConnectionMap.TryRemove(connection.ConnectionId, out _);
            }

            // A replaced connection has left _connectionMap; the reverse entry is then the new connection's.
            if (this._connectionMap.TryGetValue(connection.ConnectionId, out var tmpType))
            {
                this._reverseConnectionMap.TryRemove(tmpType, out _);
            }

            if (this._progressWindow.IsVisible)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _progressWindow.ProgressBar.Value = 0;
                    _progressWindow.Hide();
                });
            }

            this._connectionMap.TryRemove(connection.ConnectionId, out _);

            if (this._sendMap.ContainsKey(connection.ConnectionId))
            {
                _logger.Error("disconnect: sendMap contains " + connection.ConnectionId);
                this._sendMap.TryRemove(connection.ConnectionId, out _);
            }

            if (this._receiveMap.ContainsKey(connection.ConnectionId))
            {
                _logger.Debug("disconnect: receiveMap contains " + connection.ConnectionId);
                this._receiveMap.TryRemove(connection.ConnectionId, out var tmpInfo);
                tmpInfo?.BWriter.Close();
            }
        }

        /// <summary>
        /// Logs the channel type, which is the default COMM when the connection is no longer
        /// mapped, then runs the shared cleanup.
        /// </summary>
        public override void OnDisconnected(ConnectionEventArgs e)
        {
            this._connectionMap.TryGetValue(e.Connection.ConnectionId, out var tmpType);
            _logger.Debug("OnDisconnected(): " + e.Connection.ConnectionId + " " + tmpType);
            OnDisconnectedEx(e.Connection);
        }

        /// <summary>
        /// async void, so an exception from a handler is not returned to the socket library's
        /// caller. The first message on a connection must be exactly a channel name and gets "ack".
        /// After that, bytes go to a pending upload if one is registered for this connection.
        /// Otherwise they go to the command, status or plugin handler.
        /// </summary>
        public override async void OnReceived(MessageEventArgs e)
        {
            // A connection displaced by a newer one of the same type is no longer in
            // _connectionMap, so a further message on it throws KeyNotFoundException here.
            var channel = this._connectionMap[e.Connection.ConnectionId];

            _logger.Debug("rec: " + e.Connection.ConnectionId + " " + channel);

            if (channel == ChannelTypes.UNKNOWN)
            {
                // The whole buffer must equal a channel name. Any extra bytes, such as a newline,
                // land in the unknown-name branch.
                string tmpStr = Encoding.GetEncoding(1252).GetString(e.Buffer);

                switch (tmpStr)
                {
                    case "COMMVC":
                        // A second connection for an existing type replaces the first. The old id
                        // moves to _closingConnectionMap and leaves both maps, so its later
                        // disconnect does not remove the new connection's reverse entry.
                        if (this._reverseConnectionMap.ContainsKey(ChannelTypes.COMM))
                        {
                            _logger.Warn("OnReceived: opening new COMM, with old existing?");
                            this._closingConnectionMap.TryAdd(this._reverseConnectionMap[ChannelTypes.COMM], ChannelTypes.COMM);
                            this._connectionMap.TryRemove(this._reverseConnectionMap[ChannelTypes.COMM], out _);
                            this._reverseConnectionMap.TryRemove(ChannelTypes.COMM, out _);
                        }

                        this._connectionMap[e.Connection.ConnectionId] = ChannelTypes.COMM;
                        this._reverseConnectionMap.TryAdd(ChannelTypes.COMM, e.Connection.ConnectionId);
                        break;

                    case "STATVC":
                        if (this._reverseConnectionMap.ContainsKey(ChannelTypes.STAT))
                        {
                            _logger.Warn("OnReceived: opening new STAT, with old existing?");
                            this._closingConnectionMap.TryAdd(this._reverseConnectionMap[ChannelTypes.STAT], ChannelTypes.STAT);
                            this._connectionMap.TryRemove(this._reverseConnectionMap[ChannelTypes.STAT], out _);
                            this._reverseConnectionMap.TryRemove(ChannelTypes.STAT, out _);
                        }

                        this._connectionMap[e.Connection.ConnectionId] = ChannelTypes.STAT;
                        this._reverseConnectionMap.TryAdd(ChannelTypes.STAT, e.Connection.ConnectionId);
                        break;

                    case "DATAVC":
                        if (this._reverseConnectionMap.ContainsKey(ChannelTypes.DATA))
                        {
                            _logger.Warn("OnReceived: opening new DATA, with old existing?");
                            this._closingConnectionMap.TryAdd(this._reverseConnectionMap[ChannelTypes.DATA], ChannelTypes.DATA);
                            this._connectionMap.TryRemove(this._reverseConnectionMap[ChannelTypes.DATA], out _);
                            this._reverseConnectionMap.TryRemove(ChannelTypes.DATA, out _);
                        }

                        this._connectionMap[e.Connection.ConnectionId] = ChannelTypes.DATA;
                        this._reverseConnectionMap.TryAdd(ChannelTypes.DATA, e.Connection.ConnectionId);
                        break;

                    case "PLUGVC":
                        if (this._reverseConnectionMap.ContainsKey(ChannelTypes.PLUG))
                        {
                            _logger.Warn("OnReceived: opening new PLUG, with old existing?");
                            this._closingConnectionMap.TryAdd(this._reverseConnectionMap[ChannelTypes.PLUG], ChannelTypes.PLUG);
                            this._connectionMap.TryRemove(this._reverseConnectionMap[ChannelTypes.PLUG], out _);
                            this._reverseConnectionMap.TryRemove(ChannelTypes.PLUG, out _);
                        }

                        this._connectionMap[e.Connection.ConnectionId] = ChannelTypes.PLUG;
                        this._reverseConnectionMap.TryAdd(ChannelTypes.PLUG, e.Connection.ConnectionId);
                        break;

                    default:
                        {
                            StringBuilder tmpSb = new StringBuilder();
                            tmpSb.Append("------------------------------------------------\r\n");
                            tmpSb.Append("OnReceived() - " + e.Connection.ConnectionId + "\r\n");
                            tmpSb.Append("Unknown channel name: " + Encoding.GetEncoding(1252).GetString(e.Buffer) + "\r\n");
                            tmpSb.Append("------------------------------------------------\r\n");
                            _logger.Error(tmpSb.ToString());
                        }
                        break;
                }

                // The ack for a channel name is also sent for an unknown name, which leaves the
                // connection UNKNOWN so its next message is again read as a channel name.
                e.Connection.BeginSend(ackMessage);
                return;
            }

            ReceiveInfo tmpInfo = null;
            // Each buffer is appended as it arrives. Example: an announced 1000 bytes arriving as
            // 600 and 400 completes on the second buffer. The match must be exact, so a buffer
            // that overshoots the size leaves the upload pending.
            if (this._receiveMap.TryGetValue(e.Connection.ConnectionId, out tmpInfo))
            {
                tmpInfo.BWriter.Write(e.Buffer);

                tmpInfo.ReceivedSize += e.Buffer.Length;

                if (tmpInfo.ReceiveSize == tmpInfo.ReceivedSize)
                {
                    // The file is moved to its final path before the entry is removed and the ack
                    // is sent, so the client's next command can already use the file.
                    tmpInfo.CloseWriter();

                    this._receiveMap.TryRemove(e.Connection.ConnectionId, out tmpInfo);

                    if (tmpInfo.AckConnection != null)
                    {
                        if (tmpInfo.CustomAckMessage != null)
                        {
                            if (this._noReceiveList.ContainsKey(tmpInfo.AckConnection.ConnectionId))
                            {
                                this._noReceiveList.TryRemove(tmpInfo.AckConnection.ConnectionId, out _);
                            }
                            // The data connection receives again before the ack goes out on the
                            // ack connection, which for "putfile" and "putviewset" is the same
                            // connection.
                            e.Connection.BeginReceive();

                            tmpInfo.AckConnection.BeginSend(GetByteArray(tmpInfo.CustomAckMessage));
                        }
                        else
                        {
                            if (this._noReceiveList.ContainsKey(tmpInfo.AckConnection.ConnectionId))
                            {
                                this._noReceiveList.TryRemove(tmpInfo.AckConnection.ConnectionId, out _);
                            }
                            e.Connection.BeginReceive();
                            tmpInfo.AckConnection.BeginSend(ackMessage);
                        }
                    }
                }
                else
                {
                    e.Connection.BeginReceive();
                }
            }
            else
            {
                // The handlers send their own replies, including the trailing "ack", so these
                // cases return. The plugin handler is awaited, so its reply is sent only after any
                // plugin run finishes.
                ChannelTypes tmpType = this._connectionMap[e.Connection.ConnectionId];

                switch (tmpType)
                {
                    case ChannelTypes.COMM:
                        OnCommandReceived(e);
                        return;

                    case ChannelTypes.STAT:
                        OnStatusReceived(e);
                        return;

                    case ChannelTypes.PLUG:
                        await OnPluginReceived(e);
                        return;

                    default:
                        {
                            StringBuilder tmpSb = new StringBuilder();
                            tmpSb.Append("------------------------------------------------\r\n");
                            tmpSb.Append("OnReceived() - " + e.Connection.ConnectionId + "\r\n");
                            tmpSb.Append("Unknown current channel: " + tmpType.ToString() + "\r\n");
                            tmpSb.Append("------------------------------------------------\r\n");
                            _logger.Error(tmpSb.ToString());
                        }
                        break;
                }
                // A DATA connection without a pending upload, or any other unexpected type, only
                // gets a logged error and "ack".
                e.Connection.BeginSend(ackMessage);
            }
        }

        public void OnDataReceived(MessageEventArgs e)
        {
            int tmpRead = e.Buffer.Length;
        }

        /// <summary>
        /// Logs every socket exception. An aborted or reset connection also starts the cleanup
        /// timer, if none is pending, and disconnects the connection. The timer runs on the WPF
        /// dispatcher at Background priority, so its tick executes on the UI thread.
        /// </summary>
        public override void OnException(ExceptionEventArgs e)
        {
            StringBuilder tmpSb = new StringBuilder();
            tmpSb.Append("------------------------------------------------\r\n");
            tmpSb.Append("Connection - " + e.Connection.Creator.Name + "\r\n");
            tmpSb.Append("Exception - " + e.Exception.GetType().ToString() + " " + e.Exception.GetType()?.ToString() + "\r\n");
            tmpSb.Append("Exception Message - " + e.Exception.Message + "\r\n");

            if (e.Exception is System.Net.Sockets.SocketException se)
            {
                tmpSb.Append("SocketException Code - " + se.ErrorCode.ToString() + "\r\n");

                if (se.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionAborted || se.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset)
                {
                    lock (this._cleanupLock)
                    {
                        if (_cleanupTimer == null)
                        {
                            _cleanupTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher)
                            {
                                Interval = TimeSpan.FromMilliseconds(CLEANUP_TIMEOUT_MS)
                            };
                            _cleanupTimer.Tick += _cleanupTimer_Tick;
                            _cleanupTimer.Start();
                        }
                    }

                    e.Connection.BeginDisconnect();
                }
            }

            tmpSb.Append("Stacktrace - " + e.Exception.StackTrace + "\r\n");
            tmpSb.Append("------------------------------------------------\r\n");

            _logger.Error(tmpSb.ToString());
        }

        /// <summary>
        /// Fires once: it unhooks and stops itself, uninitializes every registered module and then
        /// removes all of them. Example: modules 1 and 3 registered are both released and removed,
        /// so the post-cleanup log reports size 0 and clients must register modules again. The
        /// field is cleared at the end, so the next connection error creates a new timer.
        /// </summary>
        private void _cleanupTimer_Tick(object sender, EventArgs eArgs)
        {
            if (_cleanupTimer != null)
            {
                _cleanupTimer.Tick -= _cleanupTimer_Tick;
                _cleanupTimer.Stop();
            }

            _logger.Info($"Running cleanup {CLEANUP_TIMEOUT_MS / 1000}s after last connection ended...");
            _logger.Info($"uninitializing {this._AcquisitionInfo.Keys.Count} modules");

            // Keys are collected during the release loop and removed in a second pass, so each
            // module is released before its entry disappears.
            var keys = new List<int>();
            foreach (var kvp in this._AcquisitionInfo)
            {
                var key = kvp.Key;
                keys.Add(key);
                try
                {
                    UninitializeModule(key);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Failed to uninitialize module with moduleToken {key}");
                }
            }

            foreach (var key in keys)
            {
                if (!this._AcquisitionInfo.TryRemove(key, out var _))
                {
                    _logger.Error($"Failed to uninitialize moduleToken {key} from _AcquisitionInfo");
                }
            }

            _logger.Debug($"Post cleanup: _AcquisitionInfo size {_AcquisitionInfo.Keys.Count}");

            _cleanupTimer = null;
        }
    }
}
