/*
 * A WPF dialog with three radio buttons for brand codes 1 to 3, opened modally by
 * IAM_Module.SelectBrand, which then reads SelectedValue and DialogResult. The constructor
 * preselects the caller's code. OK writes the choice to the machine settings XML that SelectBrand
 * reads, then closes with DialogResult true, and Cancel closes with false. The settings button
 * reopens the owning module's SDK with the chosen brand, shows its settings and then saves as OK
 * does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;

namespace MiteVio
{
    /// <summary>
    /// Interaction logic for WPFSelectBrandDialog.xaml
    /// </summary>
    public partial class WPFSelectBrandDialog : Window
    {
        /// <summary>
        /// Assigned by SelectBrand only when settings are shown. While it is null, the settings
        /// button does nothing.
        /// </summary>
        public IAM_Module module;


        /// <summary>
        /// Returns 3 whenever neither of the first two buttons is checked, including when none is
        /// checked because the default code was outside 1 to 3.
        /// </summary>
        public int SelectedValue
        {
            get
            {
                if (radioButton1.IsChecked.Value)
                    return 1;
                else if (radioButton2.IsChecked.Value)
                    return 2;
                return 3;
            }
        }
        public class Modality
        {
            public string FullName { get; set; }
            public string Abbreviation { get; set; }
            public int Index { get; set; }

            public override string ToString()
            {
                return FullName + " (" + Abbreviation + ")";
            }
        }

        List<Modality> modalityOptions = new List<Modality>();
        private int _defBrand = 1;
        private bool _showSettings = true;

        /// <summary>
        /// A defBrand outside 1 to 3 leaves every radio button unchecked.
        /// </summary>
        public WPFSelectBrandDialog(string defModality, int defBrand = 1, bool allowModalityChange = false, bool showSettings = true)
        {
            InitializeComponent();
            _defBrand = defBrand;
            _showSettings = showSettings;
            settingBtn.Visibility = showSettings ? Visibility.Visible : Visibility.Collapsed;
            switch (defBrand)
            {
                case 1: radioButton1.IsChecked = true; break;
                case 2: radioButton2.IsChecked = true; break;
                case 3: radioButton3.IsChecked = true; break;
                default: break;
            }
        }


        /// <summary>
        /// Throws if the settings file is invalid, since nothing here catches the error. A first
        /// save, before the settings file exists, starts from an empty settings document.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string file_machine = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Schick Technologies\\CDR\\CDRSettings.xml";
            Directory.CreateDirectory(Path.GetDirectoryName(file_machine));
            doc.LoadXml(File.Exists(file_machine) ? File.ReadAllText(file_machine) : "<CDRSettings />");
            XmlElement root = doc.DocumentElement;


            XmlNodeList categories = root.SelectNodes("category[@name='Software\\Schick Technologies, Inc.\\CDR\\PXIAMSDK']");
            XmlElement category;
            if (categories.Count == 0)
            {
                category = doc.CreateElement("category");
                category.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\PXIAMSDK");
                root.AppendChild(category);
            }
            else
            {
                category = (XmlElement)categories.Item(0);
                // RemoveAll drops every child and attribute, so any other settings in this
                // category are lost and the name has to be set again.
                category.RemoveAll();
                category.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\PXIAMSDK");
            }

            // The attributes are written as name, type, value. SelectBrand reads the value as the
            // third attribute, so this order must be kept.
            XmlElement brandSetting = doc.CreateElement("setting");
            brandSetting.SetAttribute("name", "Brand");
            brandSetting.SetAttribute("type", "string");
            if (radioButton1.IsChecked.Value)
                brandSetting.SetAttribute("value", "Instrumentarium Dental");
            else if (radioButton2.IsChecked.Value)
                brandSetting.SetAttribute("value", "Soredex");
            else
                brandSetting.SetAttribute("value", "KaVo");
            category.AppendChild(brandSetting);

            // Overwrites the whole settings file.
            doc.Save(file_machine);

            DialogResult = true;
            this.Close();
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Uninit runs first because SetBrand refuses while the SDK is open. If the close fails,
        /// the brand stays as it was. If Init fails, nothing is saved and the dialog stays open. On
        /// success the SDK settings open, and then the choice is saved and the dialog closes as if
        /// OK were pressed.
        /// </summary>
        private void settingBtn_Click(object sender, RoutedEventArgs e)
        {
            if (module != null)
            {
                module.Uninit();

                switch (SelectedValue)
                {
                    case 2: module.SetBrand(IAM_API.eNciBrand.nci_brand_soredex); break;
                    case 3: module.SetBrand(IAM_API.eNciBrand.nci_brand_kavo); break;
                    case 1: module.SetBrand(IAM_API.eNciBrand.nci_brand_instrumentariumdental); break;

                    default: module.SetBrand(IAM_API.eNciBrand.nci_brand_instrumentariumdental); break;
                }
                    
                if (module.Init())
                {
                    module.OpenSettings();
                    this.buttonOk_Click(sender, e);
                }
            }
        }

    }
}
