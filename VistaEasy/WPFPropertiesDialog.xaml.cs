/*
 * Shows a WPF dialog that lists devices and their modes, taken from another program that it starts
 * when that program is not running, and that reads and writes options in a shared settings XML
 * file under CommonApplicationData. The constructor picks a registry path, attaches validation to
 * the four coordinate boxes, queues LoadDevicesAndModes on the dispatcher, and then loads the
 * stored options, including the saved device and mode. LoadDevicesAndModes runs later on the UI
 * thread, fills NameDevices and reselects the saved device. Setting SelectedDevice refills Modes.
 * The window is its own DataContext, so the property setters notify bindings through
 * PropertyChanged. Save rebuilds the settings category and closes with a true result; cancel
 * writes nothing and closes with false.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;

namespace VistaEasy
{
    public partial class WPFPropertiesDialog : Window, INotifyPropertyChanged
    {

        #region Events
        /// <summary>
        /// Raised by the property setters below; bindings subscribe here because the window is its
        /// own DataContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local makes the null check and the call use the same
            // delegate, even if a handler is removed in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion Events
		
		#region Parametres_and_properties
		/// <summary>
		/// Being static, this list is shared by every instance of the dialog; LoadDevicesAndModes
		/// replaces it, and both paths that refill Modes look up device names in it.
		/// </summary>
		static List<Device> Devices = new List<Device>();
        Process VEprocess;
        private string selectedDevice;
        private string selectedMode;
        /// <summary>
        /// savedDevice and savedMode hold the values the constructor read from the settings file;
        /// LoadDevicesAndModes reselects them and buttonSAVE_Click falls back to them.
        /// </summary>
        private string savedDevice;
        private string savedMode;
        private bool isEnabledDevices;
        private bool isEnabledModes;
        /// <summary>
        /// Holds the registry subkey the constructor chooses by OS bitness; it stays empty until
        /// then.
        /// </summary>
        private string VistaScanPath = "";
        /// <summary>
        /// LoadDevicesAndModes waits for this file to appear before it asks for the device list.
        /// </summary>
        private string RunningDatPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Duerr\jobs\running.dat";
        private ObservableCollection<string> nameDevices = new ObservableCollection<string>();
        private ObservableCollection<string> modes = new ObservableCollection<string>();

        public ObservableCollection<string> NameDevices
        {
            get { return nameDevices; }
            set { nameDevices = value; }
        }
        public ObservableCollection<string> Modes
        {
            get { return modes; }
            set { modes = value; }
        }
        public string SelectedDevice
        {
            get { return selectedDevice; }
            // Replaces Modes with the modes of the one device whose name matches. Single throws
            // when no device or more than one device has that name, including a null value when no
            // device has a null name. Modes is enabled only when the device has at least one mode.
            set
            {
                selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
                var modeNames = Devices.Where(item => item.DeviceName == SelectedDevice).Single().Modes.Select(item => item.ModeName);
                Modes.Clear();
                foreach (string item in modeNames)
                {
                    Modes.Add(item);
                }
                if (Modes.Count != 0)
                    IsEnabledModes = true;
                else
                    IsEnabledModes = false;
            }
        }
        public string SelectedMode
        {
            get { return selectedMode; }
            set
            {
                selectedMode = value;
                OnPropertyChanged("SelectedMode");
            }
        }
        public bool IsEnabledDevices
        {
            get { return isEnabledDevices; }
            set
            {
                isEnabledDevices = value;
                OnPropertyChanged("IsEnabledDevices");
            }
        }
        public bool IsEnabledModes
        {
            get { return isEnabledModes; }
            set
            {
                isEnabledModes = value;
                OnPropertyChanged("IsEnabledModes");
            }
        }
        #endregion Parametres_and_properties
        
        #region Functions
        /// <summary>
        /// Runs after the constructor returns, so savedDevice and savedMode are already read. Any
        /// exception is logged and swallowed, which leaves the lists as far as they were filled.
        /// </summary>
        private void LoadDevicesAndModes()
        {
            try
            {
                if (!VistaEasy.IsVistaEasyRunning())
                {
                    RegistryKey keyVista = Registry.LocalMachine.OpenSubKey(VistaScanPath);
                    string value = (string)(keyVista.GetValue("VistaScanEasyApp"));
                    keyVista.Close();
                    // The registry value is a command line that ends in " /Vistascaneasy", which
                    // is 15 characters; removing them leaves the executable path, and the flag is
                    // passed back as Arguments. For example, "X /Vistascaneasy" becomes "X".
                    value = value.Substring(0, value.Length - (" /Vistascaneasy").Length);
                    VEprocess = new Process();
                    VEprocess.StartInfo.FileName = value;
                    VEprocess.StartInfo.Arguments = "/Vistascaneasy";
                    VEprocess.Start();
                    // This polls every 100 ms on the UI thread, so the dialog stays unresponsive
                    // until the file appears. A program that has exited will not create it, and
                    // after 30 s the wait is given up.
                    int waited = 0;
                    while (!File.Exists(RunningDatPath))
                    {
                        // The check runs before each sleep, so a process that has already exited
                        // fails at once instead of after another 100 ms.
                        if (VEprocess.HasExited || ++waited > 300)
                            throw new Exception("VistaEasy did not create running.dat");
                        Thread.Sleep(100);
                        VistaEasy.WriteLog("[PropertiesDialog] Sleeeeep");
                    }
                }
                // The device list is fetched only after the file exists, or at once when the
                // program was already running.
                Devices = VistaEasy.GetDevices();
                VistaEasy.WriteLog("[PropertiesDialog]");
                VistaEasy.WriteLog("[PropertiesDialog] Count device = " + Devices.Count);
                var deviceNames = Devices.Select(item => item.DeviceName);
                foreach (var device in deviceNames)
                {
                    VistaEasy.WriteLog("[PropertiesDialog] Add device in comboBox: " + device);
                    NameDevices.Add(device);
                }
                // IsEnabledDevices is set only to true here; with no devices it keeps its default
                // of false.
                if (NameDevices.Count() > 0)
                    IsEnabledDevices = true;
                // The saved device, when it is still listed, is chosen again with its mode.
                if (NameDevices.Contains(savedDevice))
                {
                    // The order matters: assigning SelectedDevice first refills Modes, so the
                    // saved mode is already in the list when SelectedMode is set.
                    SelectedDevice = savedDevice;
                    SelectedMode = savedMode;
                }
                // Keeps the UI thread busy for one more second before the method returns.
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                VistaEasy.WriteLog("[PropertiesDialog] LoadDevicesAndModes error: " + ex);
            }
        }
        /// <summary>
        /// Tag holds the last text that parsed as an int. Text that fails to parse, such as an
        /// empty box or a number outside int range, is replaced by Tag. For example, with "12"
        /// stored, typing "12a" restores "12". Restoring the text raises TextChanged again, and
        /// that second pass parses the text and stores it in Tag again.
        /// </summary>
        private void Validation(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;
            if(box != null)
            {
                int value = 0;
                if (!int.TryParse(box.Text, out value))
                {
                    box.Text = (string)box.Tag;
                }
                else
                {
                    box.Tag = box.Text;
                }
            }
        }
        #endregion Functions
		
		public WPFPropertiesDialog()
		{
			this.InitializeComponent();
            this.DataContext = this;

            // On a 64-bit system the key is read under Wow6432Node, the registry branch that holds
            // 32-bit programs' keys.
            if (Environment.Is64BitOperatingSystem)
            {
                VistaScanPath = @"SOFTWARE\Wow6432Node\Duerr\vistascan";
            }
            else
            {
                VistaScanPath = @"SOFTWARE\Duerr\vistascan";
            }
            Closed += new EventHandler(Window_Closed);
            // These handlers are attached before the settings below set the box texts, so the
            // loaded values also pass through Validation.
            x1_tb.TextChanged += new TextChangedEventHandler(Validation);
            x2_tb.TextChanged += new TextChangedEventHandler(Validation);
            y1_tb.TextChanged += new TextChangedEventHandler(Validation);
            y2_tb.TextChanged += new TextChangedEventHandler(Validation);
            Action action = () => LoadDevicesAndModes();
            // BeginInvoke queues the load to run on the UI thread after this constructor finishes,
            // so the settings read below, including savedDevice, are in place first.
            this.Dispatcher.BeginInvoke(action);


            // load setting
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the file are not fetched.
            xDoc.XmlResolver = null;
            string pathCDRSettings = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
            xDoc.LoadXml(File.ReadAllText(pathCDRSettings));
            // The doubled backslashes in the C# literal become single backslashes in the XPath
            // literal, which matches the name attribute written on save. When the category is
            // missing, the controls keep their XAML defaults.
            XmlNodeList vistaCategories = xDoc.DocumentElement.SelectNodes("category[@name='Software\\Schick Technologies, Inc.\\CDR\\VistaEasyXC']");
            if (vistaCategories.Count != 0)
            {
                XmlElement vistaCategory = (XmlElement)vistaCategories.Item(0);
                XmlNode setting = vistaCategory.SelectNodes("settings[@name='PrescanWindowUndecorated']").Item(0);
                // Item(2) is the third attribute, which is "value" in the name, type, value order
                // that buttonSAVE_Click writes, and "1" means checked. These eight settings are
                // expected to exist: when one is absent, Item(0) returns null and reading its
                // attributes throws out of the constructor.
                PrescanWindowUndecoratedCheckBox.IsChecked = setting.Attributes.Item(2).Value == "1";
                setting = vistaCategory.SelectNodes("settings[@name='AutoClosePrescanWindow']").Item(0);
                AutoClosePrescanWindowCheckBox.IsChecked = setting.Attributes.Item(2).Value == "1";
                setting = vistaCategory.SelectNodes("settings[@name='MinimizeScanDialog']").Item(0);
                MinimizeScanDialogCheckBox.IsChecked = setting.Attributes.Item(2).Value == "1";
                setting = vistaCategory.SelectNodes("settings[@name='UseVistaEasyView']").Item(0);
                UseVistaEasyViewCheckBox.IsChecked = setting.Attributes.Item(2).Value == "1";
                setting = vistaCategory.SelectNodes("settings[@name='x1']").Item(0);
                x1_tb.Text = setting.Attributes.Item(2).Value;
                setting = vistaCategory.SelectNodes("settings[@name='y1']").Item(0);
                y1_tb.Text = setting.Attributes.Item(2).Value;
                setting = vistaCategory.SelectNodes("settings[@name='x2']").Item(0);
                x2_tb.Text = setting.Attributes.Item(2).Value;
                setting = vistaCategory.SelectNodes("settings[@name='y2']").Item(0);
                y2_tb.Text = setting.Attributes.Item(2).Value;
                // The saved device and mode, which may be absent, are chosen again once the
                // devices are listed, and kept by a save that chooses no device.
                setting = vistaCategory.SelectNodes("settings[@name='SelectedDevice']").Item(0);
                savedDevice = setting == null ? null : setting.Attributes.Item(2).Value;
                setting = vistaCategory.SelectNodes("settings[@name='SelectedMode']").Item(0);
                savedMode = setting == null ? null : setting.Attributes.Item(2).Value;
            }
        }
		
		void devicesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does the same refill as the SelectedDevice setter, but uses the combo box's selected
            // item; Single again needs exactly one device with that name.
            var modeNames = Devices.Where(item => item.DeviceName == (string)devicesComboBox.SelectedItem).Single().Modes.Select(item => item.ModeName).ToArray();
            this.Modes.Clear();
            foreach (string item in modeNames)
            {
                this.Modes.Add(item);
            }
            this.IsEnabledModes = this.Modes.Count != 0;
        }

        /// <summary>
        /// Rebuilds the category from scratch, so any other settings stored inside it are dropped.
        /// It writes ten settings, each with name, type and value in the order the constructor
        /// reads them.
        /// </summary>
        void buttonSAVE_Click(object sender, RoutedEventArgs e)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string pathCDRSettings = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
            xDoc.LoadXml(File.ReadAllText(pathCDRSettings));
            XmlElement root = xDoc.DocumentElement;
            XmlElement vistaCategory;
            XmlNodeList vistaCategories = root.SelectNodes("category[@name='Software\\Schick Technologies, Inc.\\CDR\\VistaEasyXC']");
            if (vistaCategories.Count != 0)
            {
                vistaCategory = (XmlElement)vistaCategories.Item(0);
                // RemoveAll also removes attributes, so the name attribute has to be set again for
                // the constructor's lookup to find the category.
                vistaCategory.RemoveAll();
                vistaCategory.SetAttribute("name", @"Software\Schick Technologies, Inc.\CDR\VistaEasyXC");
            }
            else
            {
                // When the file has no such category yet, a new one is appended to the root
                // element.
                vistaCategory = xDoc.CreateElement("category");
                vistaCategory.SetAttribute("name", @"Software\Schick Technologies, Inc.\CDR\VistaEasyXC");
                root.AppendChild(vistaCategory);
            }

            XmlElement settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "PrescanWindowUndecorated");
            settings.SetAttribute("type", "ushort");
            // Written as "1" or "0", which is the form the constructor compares against.
            settings.SetAttribute("value", PrescanWindowUndecoratedCheckBox.IsChecked.Value ? "1" : "0");
            vistaCategory.AppendChild(settings);
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "AutoClosePrescanWindow");
            settings.SetAttribute("type", "ushort");
            settings.SetAttribute("value", AutoClosePrescanWindowCheckBox.IsChecked.Value ? "1" : "0");
            vistaCategory.AppendChild(settings);
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "MinimizeScanDialog");
            settings.SetAttribute("type", "ushort");
            settings.SetAttribute("value", MinimizeScanDialogCheckBox.IsChecked.Value ? "1" : "0");
            vistaCategory.AppendChild(settings);
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "UseVistaEasyView");
            settings.SetAttribute("type", "ushort");
            settings.SetAttribute("value", UseVistaEasyViewCheckBox.IsChecked.Value ? "1" : "0");
            vistaCategory.AppendChild(settings);            
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "x1");
            settings.SetAttribute("type", "ushort");
            // The box texts are written as they stand; Validation keeps them as text that parses
            // as an int.
            settings.SetAttribute("value", x1_tb.Text);
            vistaCategory.AppendChild(settings);
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "x2");
            settings.SetAttribute("type", "ushort");
            settings.SetAttribute("value", x2_tb.Text);
            vistaCategory.AppendChild(settings);
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "y1");
            settings.SetAttribute("type", "ushort");
            settings.SetAttribute("value", y1_tb.Text);
            vistaCategory.AppendChild(settings);
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "y2");
            settings.SetAttribute("type", "ushort");
            settings.SetAttribute("value", y2_tb.Text);
            vistaCategory.AppendChild(settings);
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "SelectedDevice");
            settings.SetAttribute("type", "string");
            // For example, with "A" and "M" saved and no device chosen this time, the file keeps
            // "A" and "M". Choosing "B" writes "B" together with the current SelectedMode.
            settings.SetAttribute("value", SelectedDevice ?? savedDevice);
            vistaCategory.AppendChild(settings);
            settings = xDoc.CreateElement("settings");
            settings.SetAttribute("name", "SelectedMode");
            settings.SetAttribute("type", "string");
            settings.SetAttribute("value", SelectedDevice == null ? savedMode : SelectedMode);
            vistaCategory.AppendChild(settings);
            // The file is overwritten in place at the same path it was read from.
            xDoc.Save(pathCDRSettings);

            VistaEasy.WriteLog("[PropertiesDialog] Settings saved");
            // A true DialogResult tells the caller of ShowDialog that the settings were saved.
            this.DialogResult = true;
            Close();
        }
        void Window_Closed(object sender, EventArgs e)
        {
        }
        
        void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the settings file untouched and reports false to the caller.
            this.DialogResult = false;
            Close();
        }
	}
	
	
}
