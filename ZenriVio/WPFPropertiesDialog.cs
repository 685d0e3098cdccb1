/*
 * Edits one block of acquisition settings kept in a shared XML file under the common application
 * data folder. The constructor reads seven settings from one named category into five text boxes,
 * three radio buttons and the autoContrast field. If the category is absent, it shows built-in
 * defaults instead. While the dialog is open, each TextChanged handler keeps its box inside a
 * numeric range by restoring the last accepted text, which it keeps in the box's Tag. OK parses
 * the boxes again, rebuilds the category with all seven settings and saves the file; Cancel closes
 * with a false result and writes nothing.
 */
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
        /// <summary>
        /// Carries the value read in the constructor through to the save in buttonOk_Click; it
        /// stays true if the file has no such entry or reading fails before reaching it.
        /// </summary>
        private bool autoContrast = true;

        /// <summary>
        /// Any failure here, from a missing file to an unparsable value, lands in the empty catch
        /// and leaves the controls as InitializeComponent and the earlier steps set them. So a
        /// missing file does not get the else-branch defaults.
        /// </summary>
        public WPFPropertiesDialog()
        {

            InitializeComponent();
            try
            {
                // Shown only by the else branch; the other branch replaces each one before
                // display.
                UInt16 incidentThreshold = 440;
                UInt16 integEndThreshold = 437;
                double integTime = 100;
                double acquisitionTime = 1;
                UInt16 numberOfAverage = 3;
                int continuousCapture = 0;
                XmlDocument xdoc = new XmlDocument();
                // A null resolver means no external DTDs or entities are fetched while the file
                // loads.
                xdoc.XmlResolver = null;

                string settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
                string rawText = System.IO.File.ReadAllText(settingsPath);
                xdoc.LoadXml(rawText);

                // The // axis searches the whole document, and only the first category with this
                // exact name is read; the doubled backslashes are C# escapes and become single
                // ones in the XPath.
                XmlNodeList categories = xdoc.DocumentElement.SelectNodes("//category[@name='Software\\Schick Technologies, Inc.\\CDR\\Caltetix']");

                if (categories.Count != 0)
                {
                    XmlElement category = (XmlElement)categories.Item(0);

                    // Each value is taken by position as the third attribute, matching the name,
                    // type, value order that buttonOk_Click writes. A missing settings element
                    // makes Item(0) null and throws, and a number outside 0..65535 throws from
                    // UInt16.Parse.
                    incidentThreshold = UInt16.Parse(category.SelectNodes("settings[@name='SettingsIncidentThreshold']").Item(0).Attributes.Item(2).Value);
                    integEndThreshold = UInt16.Parse(category.SelectNodes("settings[@name='SettingsIntegEndThreshold']").Item(0).Attributes.Item(2).Value);
                    integTime = Double.Parse(category.SelectNodes("settings[@name='SettingsIntegTime']").Item(0).Attributes.Item(2).Value);
                    acquisitionTime = Double.Parse(category.SelectNodes("settings[@name='SettingsAcquisitionTime']").Item(0).Attributes.Item(2).Value);
                    numberOfAverage = UInt16.Parse(category.SelectNodes("settings[@name='SettingsNumberOfAverage']").Item(0).Attributes.Item(2).Value);

                    continuousCapture = int.Parse(category.SelectNodes("settings[@name='SettingsContinuousCapture']").Item(0).Attributes.Item(2).Value);

                    // Not shown here, only kept for buttonOk_Click to write back. A missing or
                    // non-boolean entry throws here, so the fields below are never set.
                    autoContrast = bool.Parse(category.SelectNodes("settings[@name='SettingsAutoContrast']").Item(0).Attributes.Item(2).Value);
                    // Assigning Text raises TextChanged. If the range handlers below are attached,
                    // a loaded value outside their range is replaced here; for example, an
                    // incident threshold of 2000 becomes 440.
                    tboxIncidentThreshold.Text = incidentThreshold.ToString();
                    tboxIntegEndThreshold.Text = integEndThreshold.ToString();
                    tboxIntegTime.Text = integTime.ToString();
                    tboxAcquisitionTime.Text = acquisitionTime.ToString();
                    tboxNumberOfAverage.Text = numberOfAverage.ToString();
                    // Maps 0 to one-time, 1 to continuous capture and 2 to continuous save; any
                    // other number, such as 3 or -1, falls back to one-time.
                    switch (continuousCapture)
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
                    tboxIncidentThreshold.Text = incidentThreshold.ToString();
                    tboxIntegEndThreshold.Text = integEndThreshold.ToString();
                    tboxIntegTime.Text = integTime.ToString();
                    tboxAcquisitionTime.Text = acquisitionTime.ToString();
                    tboxNumberOfAverage.Text = numberOfAverage.ToString();
                    rBtnContinuousCapture.IsChecked = false;
                    rBtnContinuousSave.IsChecked = false;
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
        /// <summary>
        /// If any box fails to parse, this shows a message, logs and returns with the dialog still
        /// open and the file untouched. Otherwise it saves and closes with a true result.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            bool[] textBoxValid = new bool[5];
            bool isValid = true;
            for (int i = 0; i < 5; i++)
            {
                textBoxValid[i] = false;
            }
            // These starting values never reach the file: each TryParse assigns its out argument
            // (0 on failure), and any failure returns before they are used.
            UInt16 incidentThreshold = 440;
            UInt16 integEndThreshold = 437;
            double integTime = 100.0;
            double acquisitionTime = 0.0;
            UInt16 numberOfAverage = 1;
            // The parse types only bound the values to 0..65535 or to any double; the tighter
            // ranges come from the TextChanged handlers. For example, an empty incident box fails
            // here and blocks the save.
            textBoxValid[0] = UInt16.TryParse(tboxIncidentThreshold.Text, out incidentThreshold);
            textBoxValid[1] = UInt16.TryParse(tboxIntegEndThreshold.Text, out integEndThreshold);
            textBoxValid[2] = double.TryParse(tboxIntegTime.Text, out integTime);
            textBoxValid[3] = double.TryParse(tboxAcquisitionTime.Text, out acquisitionTime);

            textBoxValid[4] = UInt16.TryParse(tboxNumberOfAverage.Text, out numberOfAverage);

            for (int i = 0; i < 5; i++)
            {
                if (textBoxValid[i] == false)
                    isValid = false;
            }
            if (isValid == false)
            {
                System.Windows.Forms.MessageBox.Show("Please input valid value.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                CaltetixAcquisitionModule.WriteLog("[Caltetix][Worker_DoWork] Please input valid value.");
                return;
            }

            // If more than one button reports checked, the last test wins; if none does, 0 is
            // written.
            int continuousCapture = 0;
            if (rBtnOneTime.IsChecked == true)
                continuousCapture = 0;
            if (rBtnContinuousCapture.IsChecked == true)
                continuousCapture = 1;
            if (rBtnContinuousSave.IsChecked == true)
                continuousCapture = 2;


            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            string settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
            // A first save, before the file exists, starts from an empty settings document.
            Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
            string rawText = File.Exists(settingsPath) ? System.IO.File.ReadAllText(settingsPath) : "<CDRSettings />";
            xdoc.LoadXml(rawText);
            XmlElement root = xdoc.DocumentElement;

            // This is the same lookup as the constructor's. An existing category is emptied and
            // reused in place; otherwise a new one is appended under the root element.
            XmlNodeList categories = xdoc.DocumentElement.SelectNodes("//category[@name='Software\\Schick Technologies, Inc.\\CDR\\Caltetix']");
            XmlElement category;
            if (categories.Count != 0)
            {
                category = (XmlElement)categories.Item(0);

                // RemoveAll drops attributes as well as children, so the name must be set again.
                // Any setting under this category other than the seven below is not written back.
                category.RemoveAll();

                category.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\Caltetix");

            }
            else
            {
                category = xdoc.CreateElement("category");
                category.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\Caltetix");
                root.AppendChild(category);
            }
            // Each setting keeps the attribute order name, type, value, because the constructor
            // reads the value as attribute index 2.
            XmlElement setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsIncidentThreshold");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", incidentThreshold.ToString() );
            category.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsIntegEndThreshold");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", integEndThreshold.ToString());
            category.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsIntegTime");
            setting.SetAttribute("type", "double");
            setting.SetAttribute("value", integTime.ToString());
            category.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsAcquisitionTime");
            setting.SetAttribute("type", "double");
            setting.SetAttribute("value", acquisitionTime.ToString());
            category.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsNumberOfAverage");
            setting.SetAttribute("type", "ushort");
            setting.SetAttribute("value", numberOfAverage.ToString());
            category.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsContinuousCapture");
            setting.SetAttribute("type", "int");
            setting.SetAttribute("value", continuousCapture.ToString());
            category.AppendChild(setting);

            setting = xdoc.CreateElement("settings");
            setting.SetAttribute("name", "SettingsAutoContrast");
            setting.SetAttribute("type", "bool");
            // bool.ToString gives True or False, which bool.Parse accepts when the constructor
            // reads it back.
            setting.SetAttribute("value", autoContrast.ToString());
            category.AppendChild(setting);
            // Writes the whole document over the file; other categories it held pass through
            // unchanged.
            xdoc.Save(settingsPath);
     

            this.DialogResult = true;
            this.Close();

        }

        #region Setting panel
        /// <summary>
        /// Keeps the box to an integer in 0..1023. Input that doesn't parse, including an empty box
        /// or a lone minus sign, reverts to the text last stored in Tag.
        /// </summary>
        private void tboxIncidentThreshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = -1;
            bool isValid = false;
            if (Int32.TryParse(tboxIncidentThreshold.Text, out value))
            {
                if ((0 <= value) && (1023 >= value))
                {
                    isValid = true;
                }
                else
                {
                    // An out-of-range integer resets to 440 rather than to the previous text. This
                    // assignment re-enters the handler, which accepts 440 and stores it in Tag, so
                    // the restore below writes 440 again. For example, typing 1500 leaves 440.
                    tboxIncidentThreshold.Text = "440";
                }

            }
            if (isValid)
            {
                tboxIncidentThreshold.Tag = tboxIncidentThreshold.Text;
            }
            else
            {
                tboxIncidentThreshold.Text = tboxIncidentThreshold.Tag as string;
            }

        }


        /// <summary>
        /// Same 0..1023 rule, but any rejected input reverts to the last accepted text; for
        /// example, 1024 after 437 gives back 437.
        /// </summary>
        private void tboxIntegEndThreshold_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = -1;
            bool isValid = false;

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
                // Reassigning Text re-enters this handler with the restored text, which passes the
                // check and stores the same value in Tag again.
                tboxIntegEndThreshold.Text = tboxIntegEndThreshold.Tag as string;
            }

        }

        /// <summary>
        /// Accepts a double above 0 and up to 1000, so 0 and negative numbers are refused; 1000.5
        /// reverts to the previous text.
        /// </summary>
        private void tboxIntegTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value = -1;
            bool isValid = false;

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

        /// <summary>
        /// Same pattern with the upper bound at 100: 0.5 is accepted, 0 is not.
        /// </summary>
        private void tboxAcquisitionTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value = -1;
            bool isValid = false;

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

        /// <summary>
        /// Accepts whole numbers from 1 to 100; the int parse rejects fractions such as 2.5, so
        /// they revert.
        /// </summary>
        private void tboxNumberOfAverage_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = -1;
            bool isValid = false;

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
