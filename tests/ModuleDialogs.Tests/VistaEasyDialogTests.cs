using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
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
            + "<settings name='y1' type='ushort' value='30' /><settings name='y2' type='ushort' value='40' />"
            + "<settings name='SelectedDevice' type='string' value='Scanner B' /><settings name='SelectedMode' type='string' value='Fast' /></category>";

        static readonly string Running = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Duerr", "jobs", "running.dat");

        // Registers the scanner program that the dialog starts, as its installer would.
        static void Register(string program)
        {
            string key = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\Duerr\vistascan" : @"SOFTWARE\Duerr\vistascan";
            using(RegistryKey vistascan = Registry.LocalMachine.CreateSubKey(key))
                vistascan.SetValue("VistaScanEasyApp", program + " /Vistascaneasy");
        }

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
            // The dialog's thread that lists the devices must leave the controls to the dialog's own.
            Control.CheckForIllegalCrossThreadCalls = true;
            // The dialog starts the scanner program that the registry names; here, the stand-in.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(folder, "devices.txt"), "Scanner A|Standard|Fine\nScanner B|Fast\n");
            Register(Path.Combine(folder, "VistaScan.exe"));
            File.Delete(Running);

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
                    // The saved device is chosen again, with its modes and the saved mode.
                    Assert.Equal("Scanner B", devices.SelectedItem);
                    Assert.Equal(new[] { "Fast" }, modes.Items.Cast<string>());
                    Assert.Equal("Fast", modes.SelectedItem);

                    Find<CheckBox>(dialog, "MinimizeScanDialogCheckBox").Checked = true;
                    Find<TextBox>(dialog, "x2_tb").Text = "25";
                    Find<Button>(dialog, "SaveButton").PerformClick();

                    Assert.Equal("1", Value("VistaEasyXC", "MinimizeScanDialog"));
                    Assert.Equal("25", Value("VistaEasyXC", "x2"));
                    Assert.Equal("Scanner B", Value("VistaEasyXC", "SelectedDevice"));
                    Assert.Equal("Fast", Value("VistaEasyXC", "SelectedMode"));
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

                    // The saved device is not listed now; a save that chooses none keeps it.
                    Find<Button>(dialog, "SaveButton").PerformClick();
                    Assert.Equal("Scanner B", Value("VistaEasyXC", "SelectedDevice"));
                    Assert.Equal("Fast", Value("VistaEasyXC", "SelectedMode"));
                }
                finally
                {
                    dialog.Close();
                    File.Delete(Running);
                }
            }
        }

        [Fact]
        public void StopsWaitingForAScannerProgramThatExitsWithoutRunningDat()
        {
            // The dialog's thread gives up, and logs why, instead of waiting for running.dat forever.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalmelinModuleLog", "VistaEasyModule.txt");
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            // A program that ends at once, with an error for the unknown switch.
            Register(Environment.OSVersion.Platform == PlatformID.Unix ? "/bin/false" : Path.Combine(Environment.SystemDirectory, "whoami.exe"));
            File.Delete(Running);
            try
            {
                using(new Settings(VistaEasyXC))
                using(var dialog = new VistaEasy.PropertiesDialog())
                {
                    string since = "";
                    Stopwatch wait = Stopwatch.StartNew();
                    while(!since.Contains("exited before it created running.dat") && wait.Elapsed.TotalSeconds < 10)
                    {
                        Thread.Sleep(100);
                        if(File.Exists(log))
                            using(FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                stream.Position = logged;
                                since = new StreamReader(stream).ReadToEnd();
                            }
                    }
                    Assert.Contains("exited before it created running.dat", since);
                }
            }
            finally
            {
                Register(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VistaScan.exe"));
            }
        }
    }
}
