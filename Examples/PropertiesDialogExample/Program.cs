using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PropertiesDialogExample
{
    /// <summary>
    /// Opens a module's properties dialog the way the acquisition host's ShowPropertiesDialog would:
    /// PropertiesDialogExample.exe zenrivio|vistaeasy|zenrivio-wpf|vistaeasy-wpf|zenvivo-settings
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string module = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            string[] modules = { "zenrivio", "vistaeasy", "zenrivio-wpf", "vistaeasy-wpf", "zenvivo-settings" };
            if(Array.IndexOf(modules, module) < 0)
            {
                Console.WriteLine("usage: PropertiesDialogExample.exe " + string.Join("|", modules));
                return 1;
            }

            // The host installs the shared settings file; an empty one stands in for it here.
            string settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Schick Technologies", "CDR");
            if(!File.Exists(Path.Combine(settingsFolder, "CDRSettings.xml")))
            {
                Directory.CreateDirectory(settingsFolder);
                File.WriteAllText(Path.Combine(settingsFolder, "CDRSettings.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<CDRSettings />");
            }

            if(module.StartsWith("vistaeasy"))
            {
                // The scanner program's installer registers it; the stand-in beside this program
                // is registered when no installed program is.
                string key = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\Duerr\vistascan" : @"SOFTWARE\Duerr\vistascan";
                RegistryKey vistascan = Registry.LocalMachine.CreateSubKey(key);
                string app = vistascan.GetValue("VistaScanEasyApp") as string;
                if(app == null || !File.Exists(app.Replace(" /Vistascaneasy", "")))
                {
                    vistascan.SetValue("VistaScanEasyApp", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VistaScan.exe") + " /Vistascaneasy");
                }
                vistascan.Close();
            }

            if(module != "zenrivio" && module != "vistaeasy")
            {
                return ShowWindow(module);
            }

            Application.EnableVisualStyles();
            Form dialog;
            if(module == "zenrivio")
            {
                dialog = new ZenriVio.PropertiesDialog();
            }
            else
            {
                dialog = new VistaEasy.PropertiesDialog();
            }

            DialogResult result = dialog.ShowDialog();
            Console.WriteLine(module + " properties dialog: " + result);
            return 0;
        }

        // The WPF windows, kept out of Main: WPF runs on Windows only, and under Mono the WinForms
        // dialogs above must still open.
        static int ShowWindow(string module)
        {
            System.Windows.Window window;
            if(module == "zenrivio-wpf")
            {
                window = new ZenriVio.WPFPropertiesDialog();
            }
            else if(module == "vistaeasy-wpf")
            {
                window = new VistaEasy.WPFPropertiesDialog();
            }
            else
            {
                window = new ZenviVo.WPFSettingWindow();
            }

            bool? result = window.ShowDialog();
            Console.WriteLine(module + " window: " + result);
            return 0;
        }
    }
}
