/*
 * Lets the user edit acquisition settings stored in a shared XML settings file, under one category
 * element whose settings children each carry name, type and value attributes. The constructor
 * fills the check boxes and position boxes from that file. It also starts a worker thread which,
 * if the scanner program is not running, launches it and waits for its running.dat marker, then
 * fetches the devices and fills the device list on the UI thread. Picking a device fills the mode
 * list from the shared Devices list. Save rewrites the whole category from the controls and closes
 * the dialog, and closing kills the scanner program only if this dialog started it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace VistaEasy
{
    public partial class PropertiesDialog : Form
    {
        #region private static variables

        /// <summary>
        /// Static, so every dialog instance shares it; LoadDevicesAndModes replaces it with the
        /// fetched list, and the mode list is built from it.
        /// </summary>
        private static List<Device> Devices = new List<Device>();

        #endregion
        #region private variables

        /// <summary>
        /// Registry subkey under HKLM that holds the scanner program's launch command; the
        /// constructor sets it before the worker thread reads it.
        /// </summary>
        private string VistaScanPath = "";
        /// <summary>
        /// Marker file whose appearance LoadDevicesAndModes takes to mean the launched scanner
        /// program is ready.
        /// </summary>
        private string RunningDatPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Duerr\\jobs\\running.dat";
        /// <summary>
        /// Set only when this dialog launches the scanner program; it stays null when the program
        /// was already running, so closing the dialog leaves that program alone.
        /// </summary>
        private Process VEprocess;
        /// <summary>
        /// Device and mode read from the settings file; they are reselected after loading, and
        /// written back when no device is chosen on save.
        /// </summary>
        private string SavedDevice;
        private string SavedMode;

        #endregion

        #region public constructors

        public PropertiesDialog()
        {
            InitializeComponent();

            // On a 64-bit OS the key is looked up under the 32-bit registry view path.
            if(Environment.Is64BitOperatingSystem)
            {
                VistaScanPath = @"SOFTWARE\Wow6432Node\Duerr\vistascan";
            }
            else
            {
                VistaScanPath = @"SOFTWARE\Duerr\vistascan";
            }

            // Both lists stay disabled until the worker thread has devices to show, and modes
            // until a device is picked.
            devicesComboBox.Enabled = false;
            modesComboBox.Enabled = false;

            //validate textfields on numbers only
            x1_tb.KeyPress += new KeyPressEventHandler(Validation);
            x2_tb.KeyPress += new KeyPressEventHandler(Validation);

            y1_tb.KeyPress += new KeyPressEventHandler(Validation);
            y2_tb.KeyPress += new KeyPressEventHandler(Validation);

            // Devices load on a separate thread so the constructor can go on reading the settings
            // file without waiting for the scanner program. The handle is made first, so that the
            // thread can hand the lists over to this one.
            CreateHandle();
            var loadThread = new Thread(LoadDevicesAndModes);
            loadThread.Start();

            XmlDocument doc = new XmlDocument();
            // No resolver, so loading the settings does not fetch any external resources the XML
            // refers to.
            doc.XmlResolver = null;
            string filepath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
            doc.LoadXml(File.ReadAllText(filepath));

            // Only the first matching category is read; with none, the controls keep their
            // designer defaults.
            XmlNodeList categories = doc.DocumentElement.SelectNodes("category[@name='Software\\Schick Technologies, Inc.\\CDR\\VistaEasyXC']");
            if(categories.Count != 0)
            {
                XmlElement category = (XmlElement)categories.Item(0);

                XmlNode setting = category.SelectNodes("settings[@name='PrescanWindowUndecorated']").Item(0);
                // Attribute index 2 is the value, because Save writes each setting's attributes in
                // the order name, type, value; "1" means checked, and anything else means
                // unchecked.
                PrescanWindowUndecoratedCheckBox.Checked = setting.Attributes.Item(2).Value == "1";

                setting = category.SelectNodes("settings[@name='AutoClosePrescanWindow']").Item(0);
                AutoClosePrescanWindowCheckBox.Checked = setting.Attributes.Item(2).Value == "1";

                setting = category.SelectNodes("settings[@name='MinimizeScanDialog']").Item(0);
                MinimizeScanDialogCheckBox.Checked = setting.Attributes.Item(2).Value == "1";

                setting = category.SelectNodes("settings[@name='UseVistaEasyView']").Item(0);
                UseVistaEasyViewCheckBox.Checked = setting.Attributes.Item(2).Value == "1";

                setting = category.SelectNodes("settings[@name='x1']").Item(0);
                x1_tb.Text = setting.Attributes.Item(2).Value;

                setting = category.SelectNodes("settings[@name='y1']").Item(0);
                y1_tb.Text = setting.Attributes.Item(2).Value;

                setting = category.SelectNodes("settings[@name='x2']").Item(0);
                x2_tb.Text = setting.Attributes.Item(2).Value;

                setting = category.SelectNodes("settings[@name='y2']").Item(0);
                y2_tb.Text = setting.Attributes.Item(2).Value;

                // The saved device and mode are chosen again once the devices are listed, and
                // kept by a save that chooses no device.
                setting = category.SelectNodes("settings[@name='SelectedDevice']").Item(0);
                // These two settings may be absent, in which case the saved value stays null.
                SavedDevice = setting == null ? null : setting.Attributes.Item(2).Value;

                setting = category.SelectNodes("settings[@name='SelectedMode']").Item(0);
                SavedMode = setting == null ? null : setting.Attributes.Item(2).Value;
            }
        }

        #endregion

        #region private methods

        private void LoadDevicesAndModes()
        {
            try
            {
                // The device list can be fetched only while the scanner program runs, so it is
                // started here when needed.
                if(!VistaEasy.IsVistaEasyRunning())
                {
                    //open Vistascaneasy
                    RegistryKey keyVista = Registry.LocalMachine.OpenSubKey(VistaScanPath);
                    // The registry value holds the full launch command, ending in the switch that
                    // is stripped below.
                    var sVistascaneasyPath = (string)keyVista.GetValue("VistaScanEasyApp");
                    keyVista.Close();
                    // Drops the trailing " /Vistascaneasy" so the rest can be used as the file
                    // name and the switch can be passed separately: "app.exe /Vistascaneasy"
                    // becomes "app.exe".
                    sVistascaneasyPath = sVistascaneasyPath.Substring(0, sVistascaneasyPath.Length - " /Vistascaneasy".Length);

                    VEprocess = new Process();
                    VEprocess.StartInfo.FileName = sVistascaneasyPath;
                    VEprocess.StartInfo.Arguments = "/Vistascaneasy";

                    VEprocess.Start();

                    // Polls every 100 ms until the scanner program creates running.dat, so
                    // GetDevices is called only after it has started. A program that has exited,
                    // or was killed when the dialog closed, will not create it, so the wait ends.
                    while(!File.Exists(RunningDatPath))
                    {
                        if(VEprocess.HasExited)
                        {
                            throw new Exception("VistaEasy exited before it created running.dat");
                        }
                        Thread.Sleep(100);
                        VistaEasy.WriteLog("[PropertiesDialog] Sleeeeep");
                    }
                }

                // Runs on the worker thread, so the combo boxes must not be touched here.
                Devices = VistaEasy.GetDevices();

                // The lists belong to the dialog's thread, so they are filled there.
                BeginInvoke((MethodInvoker)delegate
                {
                    devicesComboBox.Items.AddRange(Devices.Select(item => item.DeviceName).ToArray());

                    // The saved device, when it is still listed, is chosen again with its mode.
                    devicesComboBox.SelectedItem = SavedDevice;
                    // Setting SelectedItem in code raises no SelectionChangeCommitted, so the
                    // handler is called by hand to fill the modes. A saved device that is no
                    // longer listed leaves the selection empty, and the mode is then not restored.
                    if(devicesComboBox.SelectedItem != null)
                    {
                        devicesComboBox_SelectionChangeCommitted(devicesComboBox, EventArgs.Empty);
                        modesComboBox.SelectedItem = SavedMode;
                    }

                    // With no devices the list stays disabled, and so a save keeps the saved
                    // device and mode.
                    if(Devices.Count > 0)
                    {
                        devicesComboBox.Enabled = true;
                    }
                });

                Thread.Sleep(1000);
            }
            catch(Exception ex)
            {
                // Any failure here, such as a missing registry value or a program that exits
                // early, is only logged, and both lists then stay disabled.
                VistaEasy.WriteLog("[PropertiesDialog] LoadDevicesAndModes error: " + ex.ToString());
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Re-reads the file and rebuilds the category from scratch, so settings stored elsewhere
        /// in the file are kept and this category holds exactly the values written below.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            string filepath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
            xmlDoc.LoadXml(File.ReadAllText(filepath));

            XmlElement root = xmlDoc.DocumentElement;

            XmlNodeList categories = root.SelectNodes("category[@name='Software\\Schick Technologies, Inc.\\CDR\\VistaEasyXC']");

            XmlElement category;
            if(categories.Count != 0)
            {
                category = (XmlElement)categories.Item(0);
                // RemoveAll also strips the category's attributes, which is why its name is set
                // again right after.
                category.RemoveAll();
                category.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\VistaEasyXC");
            }
            else
            {
                category = xmlDoc.CreateElement("category");
                category.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\VistaEasyXC");
                root.AppendChild(category);
            }

            XmlElement setting;
            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "PrescanWindowUndecorated");
            setting.SetAttribute("type", "ushort");
            // Booleans are stored as 1 or 0, the form the constructor compares against "1".
            setting.SetAttribute("value", (PrescanWindowUndecoratedCheckBox.Checked ? 1 : 0).ToString());
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "AutoClosePrescanWindow");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", (AutoClosePrescanWindowCheckBox.Checked ? 1 : 0).ToString());
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "MinimizeScanDialog");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", (MinimizeScanDialogCheckBox.Checked ? 1 : 0).ToString());
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "UseVistaEasyView");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", (UseVistaEasyViewCheckBox.Checked ? 1 : 0).ToString());
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "x1");
            setting.SetAttribute("type", "ushort");
            // The text is written as typed; the key filter allows only digits and backspace, but
            // an empty box is saved as an empty value.
            setting.SetAttribute("value", x1_tb.Text);
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "x2");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", x2_tb.Text);
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "y1");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", y1_tb.Text);
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "y2");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", y2_tb.Text);
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "SelectedDevice");
            setting.SetAttribute("type", "string");
            // Falls back to the saved device when nothing is chosen, for example before the list
            // has loaded.
            setting.SetAttribute("value", (string)devicesComboBox.SelectedItem ?? SavedDevice);
            category.AppendChild(setting);

            setting = xmlDoc.CreateElement("settings");
            setting.SetAttribute("name", "SelectedMode");
            setting.SetAttribute("type", "string");
            // The mode follows the device: with no device chosen the saved mode is kept, otherwise
            // the current mode selection is written, even if that is empty.
            setting.SetAttribute("value", devicesComboBox.SelectedItem == null ? SavedMode : (string)modesComboBox.SelectedItem);
            category.AppendChild(setting);

            // Overwrites the same file the constructor read.
            xmlDoc.Save(filepath);

            VistaEasy.WriteLog("[PropertiesDialog] Settings saved");

            // The OK result tells the caller the settings were written.
            DialogResult = DialogResult.OK;

            Close();
        }

        //validation
        private void Validation(object sender, KeyPressEventArgs e)
        {
            // Lets through only the keys '0' to '9' and backspace (char 8); marking the event
            // Handled drops every other key.
            if(e.KeyChar < '0' || e.KeyChar > '9')
            {
                if(e.KeyChar != 8) //back-space
                    e.Handled = true;
            }
        }

        private void devicesComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            modesComboBox.Items.Clear();
            // Single requires exactly one loaded device with the chosen name, and the mode list
            // then shows that device's mode names in their stored order.
            modesComboBox.Items.AddRange(Devices.Single(item => item.DeviceName == (string)devicesComboBox.SelectedItem).Modes.Select(item => item.ModeName).ToArray());
            modesComboBox.Enabled = true;
        }

        private void PropertiesDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Kills only the process this dialog launched and only if it is still running, which
            // also ends the worker's wait for running.dat.
            if(VEprocess != null && !VEprocess.HasExited)
            {
                VEprocess.Kill();
            }
        }

        #endregion
    }
}
