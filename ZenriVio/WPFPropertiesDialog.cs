using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.IO;
using System.Windows.Threading;

namespace ZenriVio
{
    /// <summary>
    /// Interaction logic for WPFPropertiesDialog.xaml
    /// </summary>
    public partial class WPFPropertiesDialog : Window
    {
        private bool autoContrast = true;

        /// <summary>
        /// Loads the six capture settings from the shared settings file into the controls. Any
        /// failure while reading or parsing is swallowed, so the fields keep whatever was filled in
        /// before the failure.
        /// </summary>
        public WPFPropertiesDialog()
        {

            InitializeComponent();
            try
            {
                // Defaults, shown only when the plug-in's category is absent from the file.
                UInt16 CONFIG_MIN_INCIDENT_THRESHOLD_LINE = 440;
                UInt16 CONFIG_MIN_INTEG_END_THRESHOLD_LINE = 437;
                double CONFIG_INTEG_TIME = 100;
                double CONFIG_ACQUISITION_TIMEOUT = 1;
                UInt16 CONFIG_NUMBER_OF_AVERAGE = 3;
                int CONFIG_CONTINUOUS_CAPTURE = 0;
                XmlDocument xdoc = new XmlDocument();
                // No resolver, so external entities and DTDs referenced by the file are never
                // fetched.
                xdoc.XmlResolver = null;

                string pathAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
                string rawText = System.IO.File.ReadAllText(pathAppData);
                xdoc.LoadXml(rawText);

                // Only the first matching category is used. An empty result falls through to the
                // defaults branch.
                XmlNodeList nlist = xdoc.DocumentElement.SelectNodes("//category[@name='Software\\Schick Technologies, Inc.\\CDR\\Caltetix']");

                if (nlist.Count != 0)
                {
                    XmlElement cat = (XmlElement)nlist.Item(0);

                    // Attributes.Item(2) is the third attribute, which depends on the name, type,
                    // value order that buttonOk_Click writes. Reordering those SetAttribute calls
                    // breaks loading.
                    CONFIG_MIN_INCIDENT_THRESHOLD_LINE = UInt16.Parse(cat.SelectNodes("settings[@name='SettingsIncidentThreshold']").Item(0).Attributes.Item(2).Value);
                    CONFIG_MIN_INTEG_END_THRESHOLD_LINE = UInt16.Parse(cat.SelectNodes("settings[@name='SettingsIntegEndThreshold']").Item(0).Attributes.Item(2).Value);
                    CONFIG_INTEG_TIME = Double.Parse(cat.SelectNodes("settings[@name='SettingsIntegTime']").Item(0).Attributes.Item(2).Value);
                    CONFIG_ACQUISITION_TIMEOUT = Double.Parse(cat.SelectNodes("settings[@name='SettingsAcquisitionTime']").Item(0).Attributes.Item(2).Value);
                    CONFIG_NUMBER_OF_AVERAGE = UInt16.Parse(cat.SelectNodes("settings[@name='SettingsNumberOfAverage']").Item(0).Attributes.Item(2).Value);

                    CONFIG_CONTINUOUS_CAPTURE = int.Parse(cat.SelectNodes("settings[@name='SettingsContinuousCapture']").Item(0).Attributes.Item(2).Value);

                    // Not shown here, only kept for buttonOk_Click to write back. A missing or
                    // non-boolean entry throws here, so the fields below are never set.
                    autoContrast = bool.Parse(cat.SelectNodes("settings[@name='SettingsAutoContrast']").Item(0).Attributes.Item(2).Value);
                    tboxIncidentThreshold.Text = CONFIG_MIN_INCIDENT_THRESHOLD_LINE.ToString();
                    tboxIntegEndThreshold.Text = CONFIG_MIN_INTEG_END_THRESHOLD_LINE.ToString();
                    // Parse and ToString both use the current culture, so "100.5" round-trips only
                    // while the culture stays the same.
                    tboxIntegTime.Text = CONFIG_INTEG_TIME.ToString();
                    tboxAcquisitionTime.Text = CONFIG_ACQUISITION_TIMEOUT.ToString();
                    tboxNumberOfAverage.Text = CONFIG_NUMBER_OF_AVERAGE.ToString();
                    // Values outside 0 to 2 fall back to one-time capture.
                    switch (CONFIG_CONTINUOUS_CAPTURE)
                    {
                        case 0:
                            rBtnOneTime.IsChecked = true;
                            break;
                        case 1:
                            rBtnContinuousCapture.IsChecked = true;
                            break;
                        case 2:
                            rBtnContinuousSave.IsChecked = true;
                            break;
                        default:
                            rBtnOneTime.IsChecked = true;
                            break;
                    }
                }
                else
                {
                    tboxIncidentThreshold.Text = CONFIG_MIN_INCIDENT_THRESHOLD_LINE.ToString();
                    tboxIntegEndThreshold.Text = CONFIG_MIN_INTEG_END_THRESHOLD_LINE.ToString();
                    tboxIntegTime.Text = CONFIG_INTEG_TIME.ToString();
                    tboxAcquisitionTime.Text = CONFIG_ACQUISITION_TIMEOUT.ToString();
                    tboxNumberOfAverage.Text = CONFIG_NUMBER_OF_AVERAGE.ToString();
                    rBtnContinuousCapture.IsChecked = false;
                    rBtnContinuousSave.IsChecked = false;
                    rBtnOneTime.IsChecked = true;
                    rBtnOneTime.IsChecked = true;
                }
            }
            catch
            {
            }
        }


        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            bool[] flg = new bool[5];
            bool ret = true;
            for (int i = 0; i < 5; i++)
            {
                flg[i] = false;
            }
            // These initial values are overwritten by the TryParse calls. A failed parse leaves 0,
            // not these numbers.
            UInt16 incidentThreshold = 440;
            UInt16 integEndThreshold = 437;
            double integTime = 100.0f;
            double acquisitionTime = 0.0f;
            UInt16 numberOfAverage = 1;
            flg[0] = UInt16.TryParse(tboxIncidentThreshold.Text, out incidentThreshold);
            flg[1] = UInt16.TryParse(tboxIntegEndThreshold.Text, out integEndThreshold);
            flg[2] = double.TryParse(tboxIntegTime.Text, out integTime);
            flg[3] = double.TryParse(tboxAcquisitionTime.Text, out acquisitionTime);

            flg[4] = UInt16.TryParse(tboxNumberOfAverage.Text, out numberOfAverage);

            for (int i = 0; i < 5; i++)
            {
                if (flg[i] == false)
                    ret = false;
            }
            if (ret == false)
            {
                // A parse failure keeps the dialog open, and the file is left untouched.
                System.Windows.Forms.MessageBox.Show("Please input valid value.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                CaltetixAcquisitionModule.WriteLog("[Caltetix][Worker_DoWork] Please input valid value.");
                return;
            }

            int continuousCapture = 0;
            // The checks run in order, so if several buttons were somehow checked, the last one
            // wins. With none checked the value stays 0.
            if (rBtnOneTime.IsChecked == true)
                continuousCapture = 0;
            if (rBtnContinuousCapture.IsChecked == true)
                continuousCapture = 1;
            if (rBtnContinuousSave.IsChecked == true)
                continuousCapture = 2;


            // The file is re-read rather than reusing the constructor's copy, so other categories
            // edited since the dialog opened are preserved.
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            string pathAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
            // A first save, before the file exists, starts from an empty settings document.
            Directory.CreateDirectory(Path.GetDirectoryName(pathAppData));
            string rawText = File.Exists(pathAppData) ? System.IO.File.ReadAllText(pathAppData) : "<CDRSettings />";
            xdoc.LoadXml(rawText);
            XmlElement root = xdoc.DocumentElement;

            XmlNodeList nlist = xdoc.DocumentElement.SelectNodes("//category[@name='Software\\Schick Technologies, Inc.\\CDR\\Caltetix']");
            XmlElement cat;
            if (nlist.Count != 0)
            {
                cat = (XmlElement)nlist.Item(0);

                // RemoveAll drops attributes as well as children, so the name must be set again.
                // Any setting under this category other than the seven below is not written back.
                cat.RemoveAll();

                cat.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\Caltetix");

            }
            else
            {
                cat = xdoc.CreateElement("category");
                cat.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\Caltetix");
                root.AppendChild(cat);
            }
            // Each entry is written as name, type, value. The constructor reads the value by
            // position, so keep this order.
            XmlElement setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsIncidentThreshold");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", incidentThreshold.ToString() );
            cat.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsIntegEndThreshold");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", integEndThreshold.ToString());
            cat.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsIntegTime");
            setting.SetAttribute("type", "double");
            setting.SetAttribute("value", integTime.ToString());
            cat.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsAcquisitionTime");
            setting.SetAttribute("type", "double");
            setting.SetAttribute("value", acquisitionTime.ToString());
            cat.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsNumberOfAverage");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", numberOfAverage.ToString());
            cat.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsContinuousCapture");
            setting.SetAttribute("type", "int");
            setting.SetAttribute("value", continuousCapture.ToString());
            cat.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsAutoContrast");
            setting.SetAttribute("type", "bool");
            setting.SetAttribute("value", autoContrast.ToString());
            cat.AppendChild(setting);
            // Overwrites the shared file in place. An I/O failure here is not caught and
            // propagates out of the click handler.
            xdoc.Save(pathAppData);
     

            this.DialogResult = true;
            this.Close();

        }

        #region Setting panel
        /// <summary>
        /// Each box keeps its last accepted text in Tag. Invalid text is replaced by Tag, which is
        /// null before any valid value, so the box is cleared. Assigning Text raises TextChanged
        /// again, which re-validates the restored text.
        /// </summary>
        private void tboxIncidentThreshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = -1;
            bool isValid = false;
            if (Int32.TryParse(tboxIncidentThreshold.Text, out value))
            {
                // Accepts 0 to 1023. Out-of-range integers, such as 2000, are reset to "440",
                // which re-enters this handler and becomes the new Tag.
                if ((0 <= value) && (1023 >= value))
                {
                    isValid = true;
                }
                else
                {
                    tboxIncidentThreshold.Text = "440";
                }

            }
            if (isValid)
            {
                tboxIncidentThreshold.Tag = tboxIncidentThreshold.Text;
            }
            else
            {
                // Reached for non-numeric text such as "" or "4a". Out-of-range numbers were
                // handled above.
                tboxIncidentThreshold.Text = tboxIncidentThreshold.Tag as string;
            }

        }


        private void tboxIntegEndThreshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = -1;
            bool isValid = false;

            // Accepts 0 to 1023. Out-of-range input reverts to the previous value instead of
            // resetting to a default.
            if ((Int32.TryParse(tboxIntegEndThreshold.Text, out value)) &&
                ((0 <= value) && (1023 >= value)))
            {
                isValid = true;
            }

            if (isValid)
            {
                tboxIntegEndThreshold.Tag = tboxIntegEndThreshold.Text;
            }
            else
            {
                tboxIntegEndThreshold.Text = tboxIntegEndThreshold.Tag as string;
            }

        }

        private void tboxIntegTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value = -1;
            bool isValid = false;

            // The range excludes 0 and includes 1000, so "0" is rejected but "0.5" is kept.
            if ((Double.TryParse(tboxIntegTime.Text, out value)) &&
                ((0 < value) && (1000 >= value)))
            {
                isValid = true;
            }

            if (isValid)
            {
                tboxIntegTime.Tag = tboxIntegTime.Text;
            }
            else
            {
                tboxIntegTime.Text = tboxIntegTime.Tag as string;
            }

        }

        private void tboxAcquisitionTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value = -1;
            bool isValid = false;

            // The range excludes 0 and includes 100.
            if ((Double.TryParse(tboxAcquisitionTime.Text, out value)) &&
                ((0 < value) && (100 >= value)))
            {
                isValid = true;
            }

            if (isValid)
            {
                tboxAcquisitionTime.Tag = tboxAcquisitionTime.Text;
            }
            else
            {
                tboxAcquisitionTime.Text = tboxAcquisitionTime.Tag as string;
            }

        }

        private void tboxNumberOfAverage_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = -1;
            bool isValid = false;

            // Accepts 1 to 100 averages. Zero is rejected.
            if ((Int32.TryParse(tboxNumberOfAverage.Text, out value)) &&
                ((0 < value) && (100 >= value)))
            {
                isValid = true;
            }

            if (isValid)
            {
                tboxNumberOfAverage.Tag = tboxNumberOfAverage.Text;
            }
            else
            {
                tboxNumberOfAverage.Text = tboxNumberOfAverage.Tag as string;
            }

        }

        #endregion
    }
}
