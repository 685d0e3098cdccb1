/*
 * Dialog with three radio buttons, indexed 1 to 3, for picking the imaging brand. The constructor
 * checks the button for the given index and SelectedValue reads it back. OK writes the choice into
 * the shared settings XML that IAM_Module.SelectBrand reads, then closes with DialogResult true.
 * When module is set, the settings button reopens the SDK with the chosen brand, shows its
 * settings window, then saves and closes as OK does.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using System.IO;
using IAM_API = MiteVio.IAM_API;

namespace ZenviVo
{
    /// <summary>
    /// Interaction logic for WPFSelectBrandDialog.xaml
    /// </summary>
    public partial class WPFSelectBrandDialog : Window
    {
        /// <summary>
        /// Set by SelectBrand only when showSettings is true; settingBtn_Click does nothing while
        /// it is null.
        /// </summary>
        public IAM_Module module = null;
        /// <summary>
        /// With neither of the first two buttons checked, this reports 3.
        /// </summary>
        public int SelectedValue
        {
            get
            {
                if ((bool)radioButton1.IsChecked)
                {
                    return 1;
                }
                else if ((bool)radioButton2.IsChecked)
                {
                    return 2;
                }
                else
                {
                    return 3;
                }
            }
        }

        List<Modality> modalityOptions = new List<Modality>();
        int _defBrand = 1;
        bool _showSettings = true;
        /// <summary>
        /// A defBrand outside 1 to 3 checks no button, so SelectedValue reports 3 until the user
        /// picks one.
        /// </summary>
        public WPFSelectBrandDialog(string defModality, int defBrand=1, bool allowModalityChange=false, bool showSettings = true)
        {
            InitializeComponent();
            _defBrand = defBrand;
            _showSettings = showSettings;
            switch(defBrand)
            {
                case 1:
                    radioButton1.IsChecked = true;
                    break;
                case 2:
                    radioButton2.IsChecked = true;
                    break;
                case 3:
                    radioButton3.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Rewrites the IAMSDK category to hold only the Brand setting, keeping the attribute order
        /// name, type, value that IAM_Module.SelectBrand depends on. A first save, before the
        /// settings file exists, starts from an empty settings document.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // save checked brand to CDRSettings.xml located in "%ProgramData%\Schick Technologies\CDR"
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string xmlPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
            // Creates any missing folders on the path; does nothing when they exist.
            Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
            doc.LoadXml(File.Exists(xmlPath) ? File.ReadAllText(xmlPath) : "<CDRSettings />");
            XmlElement root = doc.DocumentElement;
            XmlNodeList categories = root.SelectNodes("category[@name='Software\\Schick Technologies, Inc.\\CDR\\IAMSDK']");
            XmlElement categoryElement;
            if (categories.Count != 0)
            {
                categoryElement = (XmlElement)categories[0];
                // RemoveAll drops all children and attributes, the name included, so the name is
                // set again.
                categoryElement.RemoveAll();
                categoryElement.SetAttribute("name","Software\\Schick Technologies, Inc.\\CDR\\IAMSDK");
            }
            else
            {
                categoryElement = doc.CreateElement("category");
                categoryElement.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\IAMSDK");
                root.AppendChild(categoryElement);
            }
            XmlElement newElem = doc.CreateElement("setting");
            newElem.SetAttribute("name", "Brand");
            // Attributes are added as name, type, value, which puts value at index 2 where
            // SelectBrand reads it.
            newElem.SetAttribute("type", "string");
            if ((bool)radioButton1.IsChecked)
            {
                newElem.SetAttribute("value", "Instrumentarium Dental");
            }
            else if ((bool)radioButton2.IsChecked)
            {
                newElem.SetAttribute("value", "Soredex");
            }
            else 
            {
                // The third button writes the third brand's string, which SelectBrand reads back
                // as index 3.
                newElem.SetAttribute("value", "KaVo");
            }
            categoryElement.AppendChild(newElem);
            doc.Save(xmlPath);

            DialogResult = true;
            Close();
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void settingBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.module != null)
            {
                // Closes the SDK first because SetBrand refuses while it is open. If Init fails,
                // nothing is saved and the dialog stays open.
                module.Uninit();
                switch (this.SelectedValue)
                {
                    case 2:
                        this.module.SetBrand(IAM_API.eNciBrand.nci_brand_soredex);
                        break;
                    case 3:
                        this.module.SetBrand(IAM_API.eNciBrand.nci_brand_kavo);
                        break;
                    case 1:
                        this.module.SetBrand(IAM_API.eNciBrand.nci_brand_instrumentariumdental);
                        break;
                    default:
                        this.module.SetBrand(IAM_API.eNciBrand.nci_brand_instrumentariumdental);
                        break;
                }
                if (this.module.Init())
                {
                    // Settings are shown without a parent window, since the handle defaults to
                    // zero.
                    this.module.OpenSettings();
                    buttonOk_Click(sender, e);
                }
            }
        }
        /// <summary>
        /// Display item whose text joins both names, e.g. FullName "A" and Abbreviation "B" give "A
        /// (B)".
        /// </summary>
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
    }
}
