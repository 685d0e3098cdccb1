using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static ModuleDialogs.Tests.Settings;

namespace ModuleDialogs.Tests
{
    [Collection("CDRSettings")]
    public class VistaEasyDialogTests
    {
        const string VistaEasyXC = "<category name='Software\\Schick Technologies, Inc.\\CDR\\VistaEasyXC'>"
            + "<settings name='PrescanWindowUndecorated' type='ushort' value='0' /><settings name='AutoClosePrescanWindow' type='ushort' value='1' />"
            + "<settings name='MinimizeScanDialog' type='ushort' value='0' /><settings name='UseVistaEasyView' type='ushort' value='1' />"
            + "<settings name='x1' type='ushort' value='10' /><settings name='x2' type='ushort' value='20' />"
            + "<settings name='y1' type='ushort' value='30' /><settings name='y2' type='ushort' value='40' /></category>";

        // Shows the dialog and waits until it has listed the scanner's devices.
        static ComboBox ShowDevices(Form dialog)
        {
            dialog.Show();
            ComboBox devices = Find<ComboBox>(dialog, "devicesComboBox");
            Stopwatch wait = Stopwatch.StartNew();
            while(!devices.Enabled && wait.Elapsed.TotalSeconds < 30)
                Application.DoEvents();
            return devices;
        }

        [Fact]
        public void LoadsSettingsListsTheScannerDevicesAndModesAndSaves()
        {
            // The dialog starts the scanner program that the registry names; here, the stand-in.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(folder, "devices.txt"), "Scanner A|Standard|Fine\nScanner B|Fast\n");
            string key = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\Duerr\vistascan" : @"SOFTWARE\Duerr\vistascan";
            using(RegistryKey vistascan = Registry.LocalMachine.CreateSubKey(key))
                vistascan.SetValue("VistaScanEasyApp", Path.Combine(folder, "VistaScan.exe") + " /Vistascaneasy");
            string running = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Duerr", "jobs", "running.dat");
            File.Delete(running);

            using(new Settings(VistaEasyXC))
            using(var dialog = new VistaEasy.PropertiesDialog())
            {
                try
                {
                    Assert.False(Find<CheckBox>(dialog, "PrescanWindowUndecoratedCheckBox").Checked);
                    Assert.True(Find<CheckBox>(dialog, "UseVistaEasyViewCheckBox").Checked);
                    Assert.Equal("10", Find<TextBox>(dialog, "x1_tb").Text);
                    Assert.Equal("40", Find<TextBox>(dialog, "y2_tb").Text);

                    ComboBox devices = ShowDevices(dialog), modes = Find<ComboBox>(dialog, "modesComboBox");
                    Assert.Equal(new[] { "Scanner A", "Scanner B" }, devices.Items.Cast<string>());

                    devices.SelectedIndex = 0;
                    typeof(VistaEasy.PropertiesDialog).GetMethod("devicesComboBox_SelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { devices, EventArgs.Empty });
                    Assert.Equal(new[] { "Standard", "Fine" }, modes.Items.Cast<string>());

                    modes.SelectedIndex = 1;
                    Find<CheckBox>(dialog, "MinimizeScanDialogCheckBox").Checked = true;
                    Find<TextBox>(dialog, "x2_tb").Text = "25";
                    Find<Button>(dialog, "SaveButton").PerformClick();

                    Assert.Equal("1", Value("VistaEasyXC", "MinimizeScanDialog"));
                    Assert.Equal("25", Value("VistaEasyXC", "x2"));
                    Assert.Equal("Scanner A", Value("VistaEasyXC", "SelectedDevice"));
                    Assert.Equal("Fine", Value("VistaEasyXC", "SelectedMode"));
                }
                finally
                {
                    // Closing ends the scanner program that the dialog started; its running.dat stays.
                    dialog.Close();
                }
            }

            // Opened again, the dialog starts the program again and lists the devices it has now.
            File.WriteAllText(Path.Combine(folder, "devices.txt"), "Scanner C|Slow\n");
            using(new Settings(VistaEasyXC))
            using(var dialog = new VistaEasy.PropertiesDialog())
            {
                try
                {
                    Assert.Equal(new[] { "Scanner C" }, ShowDevices(dialog).Items.Cast<string>());
                }
                finally
                {
                    dialog.Close();
                    File.Delete(running);
                }
            }
        }
    }
}
