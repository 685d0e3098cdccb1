/*
 * Loads the capture settings from CDRSettings.xml into five text boxes, three mode radio buttons
 * and an auto-contrast check box, and writes them back when OK is pressed. The constructor reads
 * the file after InitializeComponent has attached the TextChanged handlers, so values loaded from
 * the file pass the same range checks as typed input. Those handlers only correct numbers that
 * parse but are out of range. buttonOK_Click does the final parse, saves only when all five fields
 * parse, then replaces this category's settings and saves the whole file. Load and save share one
 * category name, one path and one attribute order.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace ZenriVio
{
    /// <summary>
    /// Edits the sensor's capture settings, stored as settings elements under one category of the
    /// shared XML settings file.
    /// </summary>
    public class PropertiesDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Designer component container, disposed in Dispose only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Each numeric text box has a TextChanged handler that resets it to its fallback when its
        /// number leaves the allowed range.
        /// </summary>
        private System.Windows.Forms.TextBox tboxIncidentThreshold;
        private System.Windows.Forms.TextBox tboxIntegEndThreshold;
        private System.Windows.Forms.TextBox tboxIntegTime;
        private System.Windows.Forms.TextBox tboxAcquisitionTime;
        private System.Windows.Forms.TextBox tboxNumberOfAverage;
        /// <summary>
        /// Holds the three mode radio buttons, so checking one unchecks the others; the box and its
        /// buttons start disabled, so only the settings file sets the mode.
        /// </summary>
        private GroupBox gboxMode;
        private RadioButton rBtnContinuousSave;
        private RadioButton rBtnContinuousCapture;
        private RadioButton rBtnOneTime;
        /// <summary>
        /// Starts checked and disabled, so only the loaded setting changes it.
        /// </summary>
        private CheckBox chboxAutoContrast;

        /// <summary>
        /// Fills the controls from the settings file, or with the fallbacks if the category is
        /// missing.
        /// </summary>
        public PropertiesDialog()
        {
            // Runs first so the controls exist and their TextChanged handlers are attached before
            // any value is assigned below.
            InitializeComponent();

            // Any failure here leaves the controls as the designer or earlier lines set them: a
            // missing file, bad XML, an absent setting or an unparsable value.
            try
            {
                // Fallbacks for when the category is absent. They match the values the TextChanged
                // handlers reset to.
                ushort incidentThreshold = 440;
                ushort integEndThreshold = 437;
                double integTime = 100;
                double acquisitionTime = 1;
                ushort numberOfAverage = 3;

                // Code 0 is one-time capture, the same code buttonOK_Click writes for that button.
                int continuousCapture = 0;
                bool autoContrast = true;

                XmlDocument conffile = new XmlDocument();
                // With no resolver, DTD and external entity references in the settings file are
                // not fetched.
                conffile.XmlResolver = null;
                // Same path buttonOK_Click writes, under the machine-wide common application data
                // folder.
                string settingsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Schick Technologies\\CDR\\CDRSettings.xml";

                string xmlstr = File.ReadAllText(settingsPath);
                conffile.LoadXml(xmlstr);

                XmlNode docelm = conffile.DocumentElement;
                // The doubled backslashes are C# escapes, so XPath sees single backslashes. This
                // category name must match exactly the one buttonOK_Click writes, or saved
                // settings are never found again.
                XmlNodeList subkeyNodeList = docelm.SelectNodes("//category[@name='Software\\Schick Technologies, Inc.\\CDR\\Caltetix']");

                // Only the first matching category is used; any later duplicate is ignored.
                if (subkeyNodeList.Count != 0)
                {
                    // The cast holds because a name step in XPath selects only elements.
                    XmlElement parentNode = (XmlElement)subkeyNodeList.Item(0);
                    // The value is read by position: index 2 is the third attribute. This depends
                    // on buttonOK_Click writing name, type and value in that order.
                    incidentThreshold = UInt16.Parse(parentNode.SelectNodes("settings[@name='SettingsIncidentThreshold']").Item(0).Attributes.Item(2).Value);
                    integEndThreshold = UInt16.Parse(parentNode.SelectNodes("settings[@name='SettingsIntegEndThreshold']").Item(0).Attributes.Item(2).Value);
                    integTime = double.Parse(parentNode.SelectNodes("settings[@name='SettingsIntegTime']").Item(0).Attributes.Item(2).Value);
                    acquisitionTime = double.Parse(parentNode.SelectNodes("settings[@name='SettingsAcquisitionTime']").Item(0).Attributes.Item(2).Value);
                    numberOfAverage = UInt16.Parse(parentNode.SelectNodes("settings[@name='SettingsNumberOfAverage']").Item(0).Attributes.Item(2).Value);

                    continuousCapture = int.Parse(parentNode.SelectNodes("settings[@name='SettingsContinuousCapture']").Item(0).Attributes.Item(2).Value);
                    autoContrast = bool.Parse(parentNode.SelectNodes("settings[@name='SettingsAutoContrast']").Item(0).Attributes.Item(2).Value);

                    // Controls are set only after all seven values have parsed, so one bad setting
                    // leaves every control at its designer value rather than a mix. Each
                    // assignment raises TextChanged, so a stored start threshold of 2000 is shown
                    // and then reset to 440 by its handler.
                    tboxIncidentThreshold.Text = incidentThreshold.ToString();
                    tboxIntegEndThreshold.Text = integEndThreshold.ToString();
                    tboxIntegTime.Text = integTime.ToString();
                    tboxAcquisitionTime.Text = acquisitionTime.ToString();
                    tboxNumberOfAverage.Text = numberOfAverage.ToString();

                    // Codes 0, 1 and 2 match what buttonOK_Click writes. Any other code falls back
                    // to one-time capture.
                    switch (continuousCapture)
                    {
                        case 0:
                            rBtnOneTime.Checked = true;
                            break;
                        case 1:
                            rBtnContinuousCapture.Checked = true;
                            break;
                        case 2:
                            rBtnContinuousSave.Checked = true;
                            break;
                        default:
                            rBtnOneTime.Checked = true;
                            break;
                    }
                    if (autoContrast == true)
                    {
                        chboxAutoContrast.Checked = true;
                    }
                    else
                    {
                        chboxAutoContrast.Checked = false;
                    }
                }
                else
                {
                    // With no category the fallbacks are shown; integTime appears as "100" and
                    // acquisitionTime as "1", since whole doubles format without decimals.
                    tboxIncidentThreshold.Text = incidentThreshold.ToString();
                    tboxIntegEndThreshold.Text = integEndThreshold.ToString();
                    tboxIntegTime.Text = integTime.ToString();
                    tboxAcquisitionTime.Text = acquisitionTime.ToString();
                    tboxNumberOfAverage.Text = numberOfAverage.ToString();

                    // Matches the designer state: auto contrast on and one-time mode.
                    chboxAutoContrast.Checked = true;
                    rBtnContinuousCapture.Checked = false;
                    rBtnContinuousSave.Checked = false;
                    rBtnOneTime.Checked = true;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Turns the text boxes and mode buttons into typed values and rewrites the category. On a
        /// parse failure it warns, logs and returns with the dialog still open and the file
        /// untouched.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // One flag per text box, in the order they are parsed below.
            bool[] textBoxValid = new bool[5];
            // Becomes false when any entry of textBoxValid is false.
            bool isValid = true;

            // Clear Flags
            for (int i = 0; i < 5; i++)
            {
                textBoxValid[i] = false;
            }

            ushort incidentThreshold = 440;
            ushort integEndThreshold = 437;
            double integTime = 100.0;
            double acquisitionTime = 0.0;
            ushort numberOfAverage = 1;

            // TryParse uses the current culture and fails for an empty box, which the TextChanged
            // handlers leave alone. For the ushort fields it also fails on "-1" or "70000".
            textBoxValid[0] = UInt16.TryParse(tboxIncidentThreshold.Text, out incidentThreshold);
            textBoxValid[1] = UInt16.TryParse(tboxIntegEndThreshold.Text, out integEndThreshold);
            // double.TryParse accepts exponent forms, so "1e2" passes and is saved as 100.
            textBoxValid[2] = double.TryParse(tboxIntegTime.Text, out integTime);
            textBoxValid[3] = double.TryParse(tboxAcquisitionTime.Text, out acquisitionTime);
            textBoxValid[4] = UInt16.TryParse(tboxNumberOfAverage.Text, out numberOfAverage);

            double readTime;
            if (textBoxValid[3])
            {
               readTime = acquisitionTime * 1000000 * 15 / 7168.0;
            }

            for (int i = 0; i < 5; i++)
            {
                if (textBoxValid[i] == false)
                {
                    isValid = false;
                }
            }

            // All five fields must parse before anything is written to the file.
            if (!isValid)
            {
                MessageBox.Show("Please input valid value.",
                                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                CaltetixAcquisitionModule.WriteLog("[Caltetix][Worker_DoWork] Please input valid value.");
                return;
            }

            // The radio buttons share one group box, so at most one is checked. With none checked
            // the mode stays 0.
            int continuousMode = 0;
            // These read the buttons as the constructor last set them, since the disabled group
            // box stops the user from changing them.
            if (rBtnOneTime.Checked) continuousMode = 0;
            if (rBtnContinuousCapture.Checked) continuousMode = 1;
            if (rBtnContinuousSave.Checked) continuousMode = 2;

            XmlDocument conffile = new XmlDocument();
            conffile.XmlResolver = null;
            string settingsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Schick Technologies\\CDR\\CDRSettings.xml";

            // A first save, before the file exists, starts from an empty settings document.
            Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
            // An existing file that is not valid XML is not replaced: LoadXml throws and the
            // handler ends before saving.
            string xmlstr = File.Exists(settingsPath) ? File.ReadAllText(settingsPath) : "<CDRSettings />";
            conffile.LoadXml(xmlstr);

            XmlNode docelm = conffile.DocumentElement;
            // Same XPath as the constructor, so the category rewritten here is the one the
            // constructor read.
            XmlNodeList subkeyNodeList = docelm.SelectNodes("//category[@name='Software\\Schick Technologies, Inc.\\CDR\\Caltetix']");

            XmlElement parentNode;
            if (subkeyNodeList.Count != 0)
            {
                parentNode = (XmlElement)subkeyNodeList.Item(0);
                // RemoveAll drops the attributes as well as the children, so the name is set
                // again. Every setting below is then rebuilt, and any other child of this category
                // is discarded.
                parentNode.RemoveAll();
                parentNode.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\Caltetix");
            }
            else
            {
                // A first save creates the category directly under the document element.
                parentNode = conffile.CreateElement("category");
                parentNode.SetAttribute("name", "Software\\Schick Technologies, Inc.\\CDR\\Caltetix");
                docelm.AppendChild(parentNode);
            }

            XmlElement settingsNode = conffile.CreateElement("settings");
            // Keep the order name, type, value. The constructor reads the value as attribute index
            // 2.
            settingsNode.SetAttribute("name", "SettingsIncidentThreshold");
            settingsNode.SetAttribute("type", "ushort");
            // ushort.ToString gives plain digits, which UInt16.Parse reads back unchanged.
            settingsNode.SetAttribute("value", incidentThreshold.ToString());
            parentNode.AppendChild(settingsNode);

            settingsNode = conffile.CreateElement("settings");
            settingsNode.SetAttribute("name", "SettingsIntegEndThreshold");
            settingsNode.SetAttribute("type", "ushort");
            settingsNode.SetAttribute("value", integEndThreshold.ToString());
            parentNode.AppendChild(settingsNode);

            settingsNode = conffile.CreateElement("settings");
            settingsNode.SetAttribute("name", "SettingsIntegTime");
            settingsNode.SetAttribute("type", "double");
            // Formatted in the current culture, which is also the culture double.Parse uses when
            // the constructor reads it back.
            settingsNode.SetAttribute("value", integTime.ToString());
            parentNode.AppendChild(settingsNode);

            settingsNode = conffile.CreateElement("settings");
            settingsNode.SetAttribute("name", "SettingsAcquisitionTime");
            settingsNode.SetAttribute("type", "double");
            settingsNode.SetAttribute("value", acquisitionTime.ToString());
            parentNode.AppendChild(settingsNode);

            settingsNode = conffile.CreateElement("settings");
            settingsNode.SetAttribute("name", "SettingsNumberOfAverage");
            settingsNode.SetAttribute("type", "ushort");
            settingsNode.SetAttribute("value", numberOfAverage.ToString());
            parentNode.AppendChild(settingsNode);

            settingsNode = conffile.CreateElement("settings");
            settingsNode.SetAttribute("name", "SettingsContinuousCapture");
            settingsNode.SetAttribute("type", "int");
            // Always 0, 1 or 2, matching the cases of the constructor's switch.
            settingsNode.SetAttribute("value", continuousMode.ToString());
            parentNode.AppendChild(settingsNode);

            settingsNode = conffile.CreateElement("settings");
            settingsNode.SetAttribute("name", "SettingsAutoContrast");
            settingsNode.SetAttribute("type", "bool");
            // bool.ToString gives "True" or "False", both of which bool.Parse accepts on load.
            settingsNode.SetAttribute("value", chboxAutoContrast.Checked.ToString());
            parentNode.AppendChild(settingsNode);

            // This rewrites the whole shared file. Read or save errors propagate out of this
            // handler, and DialogResult is set only after a successful save.
            conffile.Save(settingsPath);

            // Setting DialogResult closes the dialog when it is shown modally.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Only numeric text outside 0-1023 is reset. Non-numeric text is left for buttonOK_Click
        /// to reject. Setting Text re-raises this event, but the reset value is in range, so it
        /// stops there.
        /// </summary>
        private void tboxIncidentThreshold_TextChanged(object sender, EventArgs e)
        {
            // TryParse overwrites the -1, and only a successful parse is range-checked. Typed
            // digit by digit, "102" stays but "1024" is reset to "440" as soon as the fourth digit
            // arrives.
            int value = -1;

            if (Int32.TryParse(tboxIncidentThreshold.Text, out value))
            {
                if ((value < 0) || (value > 1023))
                {
                    tboxIncidentThreshold.Text = "440";
                }
            }
        }

        /// <summary>
        /// Same rule as the start threshold, resetting to 437; the two thresholds are not checked
        /// against each other.
        /// </summary>
        private void tboxIntegEndThreshold_TextChanged(object sender, EventArgs e)
        {
            int value = -1;

            if (Int32.TryParse(tboxIntegEndThreshold.Text, out value))
            {
                if ((value < 0) || (value > 1023))
                {
                    tboxIntegEndThreshold.Text = "437";
                }
            }
        }

        /// <summary>
        /// Example: "0" or "1500" becomes "100", while "0.5" and "1000" stay.
        /// </summary>
        private void tboxIntegTime_TextChanged(object sender, EventArgs e)
        {
            double value = -1;

            if (double.TryParse(tboxIntegTime.Text, out value))
            {
                // The negated form also resets NaN, because every comparison with NaN is false.
                // The accepted range is greater than 0 up to 1000 inclusive.
                if (!(value > 0) || !(value <= 1000.0))
                {
                    tboxIntegTime.Text = "100";
                }
            }
        }

        /// <summary>
        /// Example: "0" and "150" become "1", while "0.01" stays.
        /// </summary>
        private void tboxAcquisitionTime_TextChanged(object sender, EventArgs e)
        {
            double value = -1;

            if (double.TryParse(tboxAcquisitionTime.Text, out value))
            {
                // The accepted range is greater than 0 up to 100 inclusive. NaN is reset as well.
                if (!(value > 0) || !(value <= 100.0))
                {
                    tboxAcquisitionTime.Text = "1";
                }
            }
        }

        /// <summary>
        /// Example: "0" and "101" become "3"; typing "100" passes through "1" and "10", both in
        /// range, so it is kept.
        /// </summary>
        private void tboxNumberOfAverage_TextChanged(object sender, EventArgs e)
        {
            int value = -1;

            if (Int32.TryParse(tboxNumberOfAverage.Text, out value))
            {
                // The accepted range is 1 to 100. Zero is rejected, unlike the thresholds.
                if ((value <= 0) || (value > 100))
                {
                    tboxNumberOfAverage.Text = "3";
                }
            }
        }

        /// <summary>
        /// Disposes the designer container only when one exists, then lets the base form dispose
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and attaches the OK and TextChanged handlers. Each
        /// designer Text is assigned before its handler is attached, so these values do not trigger
        /// a range check. Acquisition time and average count start as "1" and "3", the other text
        /// boxes start empty, and the mode group and auto-contrast box start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            button1 = new Button();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            tboxIncidentThreshold = new TextBox();
            tboxIntegEndThreshold = new TextBox();
            tboxIntegTime = new TextBox();
            tboxAcquisitionTime = new TextBox();
            tboxNumberOfAverage = new TextBox();
            gboxMode = new GroupBox();
            rBtnContinuousSave = new RadioButton();
            rBtnContinuousCapture = new RadioButton();
            rBtnOneTime = new RadioButton();
            chboxAutoContrast = new CheckBox();
            gboxMode.SuspendLayout();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(197, 232);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 1;
            button1.Text = "OK";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(this.buttonOK_Click);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(13, 17);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(174, 13);
            label2.TabIndex = 5;
            label2.Text = "Integration Start Threshold (0-1023)";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(12, 43);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(174, 13);
            label3.TabIndex = 6;
            label3.Text = "Integration Stop Threshold (0-1023)";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(13, 66);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(117, 13);
            label4.TabIndex = 7;
            label4.Text = "Integration Time [msec]";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(13, 92);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(179, 13);
            label5.TabIndex = 8;
            label5.Text = "Monitor photodiode Read Time [sec]";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(13, 118);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(200, 13);
            label6.TabIndex = 9;
            label6.Text = "Number of images for Flat Correction with";
            // 
            // tboxIncidentThreshold
            // 
            tboxIncidentThreshold.Location = new System.Drawing.Point(228, 10);
            tboxIncidentThreshold.Name = "tboxIncidentThreshold";
            tboxIncidentThreshold.Size = new System.Drawing.Size(44, 20);
            tboxIncidentThreshold.TabIndex = 10;
            tboxIncidentThreshold.TextChanged += new EventHandler(this.tboxIncidentThreshold_TextChanged);
            // 
            // tboxIntegEndThreshold
            // 
            tboxIntegEndThreshold.Location = new System.Drawing.Point(228, 36);
            tboxIntegEndThreshold.Name = "tboxIntegEndThreshold";
            tboxIntegEndThreshold.Size = new System.Drawing.Size(44, 20);
            tboxIntegEndThreshold.TabIndex = 11;
            tboxIntegEndThreshold.TextChanged += new EventHandler(this.tboxIntegEndThreshold_TextChanged);
            // 
            // tboxIntegTime
            // 
            tboxIntegTime.Location = new System.Drawing.Point(228, 59);
            tboxIntegTime.Name = "tboxIntegTime";
            tboxIntegTime.Size = new System.Drawing.Size(44, 20);
            tboxIntegTime.TabIndex = 12;
            tboxIntegTime.TextChanged += new EventHandler(this.tboxIntegTime_TextChanged);
            // 
            // tboxAcquisitionTime
            // 
            tboxAcquisitionTime.Location = new System.Drawing.Point(228, 85);
            tboxAcquisitionTime.Name = "tboxAcquisitionTime";
            tboxAcquisitionTime.Size = new System.Drawing.Size(44, 20);
            tboxAcquisitionTime.TabIndex = 13;
            tboxAcquisitionTime.Text = "1";
            tboxAcquisitionTime.TextChanged += new EventHandler(this.tboxAcquisitionTime_TextChanged);
            // 
            // tboxNumberOfAverage
            // 
            tboxNumberOfAverage.Location = new System.Drawing.Point(228, 111);
            tboxNumberOfAverage.Name = "tboxNumberOfAverage";
            tboxNumberOfAverage.Size = new System.Drawing.Size(44, 20);
            tboxNumberOfAverage.TabIndex = 14;
            tboxNumberOfAverage.Text = "3";
            tboxNumberOfAverage.TextChanged += new EventHandler(this.tboxNumberOfAverage_TextChanged);
            // 
            // gboxMode
            // 
            gboxMode.Controls.Add(rBtnContinuousSave);
            gboxMode.Controls.Add(rBtnContinuousCapture);
            gboxMode.Controls.Add(rBtnOneTime);
            gboxMode.Enabled = false;
            gboxMode.Location = new System.Drawing.Point(10, 145);
            gboxMode.Name = "gboxMode";
            gboxMode.Size = new System.Drawing.Size(128, 86);
            gboxMode.TabIndex = 16;
            gboxMode.TabStop = false;
            gboxMode.Text = "Continuous capture";
            // 
            // rBtnContinuousSave
            // 
            rBtnContinuousSave.AutoSize = true;
            rBtnContinuousSave.Enabled = false;
            rBtnContinuousSave.Location = new System.Drawing.Point(6, 63);
            rBtnContinuousSave.Name = "rBtnContinuousSave";
            rBtnContinuousSave.Size = new System.Drawing.Size(104, 17);
            rBtnContinuousSave.TabIndex = 2;
            rBtnContinuousSave.Text = "Continuous save";
            rBtnContinuousSave.UseVisualStyleBackColor = true;
            // 
            // rBtnContinuousCapture
            // 
            rBtnContinuousCapture.AutoSize = true;
            rBtnContinuousCapture.Enabled = false;
            rBtnContinuousCapture.Location = new System.Drawing.Point(6, 40);
            rBtnContinuousCapture.Name = "rBtnContinuousCapture";
            rBtnContinuousCapture.Size = new System.Drawing.Size(117, 17);
            rBtnContinuousCapture.TabIndex = 1;
            rBtnContinuousCapture.Text = "Continuous capture";
            rBtnContinuousCapture.UseVisualStyleBackColor = true;
            // 
            // rBtnOneTime
            // 
            rBtnOneTime.AutoSize = true;
            rBtnOneTime.Checked = true;
            rBtnOneTime.Enabled = false;
            rBtnOneTime.Location = new System.Drawing.Point(6, 19);
            rBtnOneTime.Name = "rBtnOneTime";
            rBtnOneTime.Size = new System.Drawing.Size(67, 17);
            rBtnOneTime.TabIndex = 0;
            rBtnOneTime.TabStop = true;
            rBtnOneTime.Text = "One time";
            rBtnOneTime.UseVisualStyleBackColor = true;
            // 
            // chboxAutoContrast
            // 
            chboxAutoContrast.AutoSize = true;
            chboxAutoContrast.Checked = true;
            chboxAutoContrast.CheckState = CheckState.Checked;
            chboxAutoContrast.Enabled = false;
            chboxAutoContrast.Location = new System.Drawing.Point(182, 145);
            chboxAutoContrast.Name = "chboxAutoContrast";
            chboxAutoContrast.Size = new System.Drawing.Size(90, 17);
            chboxAutoContrast.TabIndex = 17;
            chboxAutoContrast.Text = "Auto Contrast";
            chboxAutoContrast.UseVisualStyleBackColor = true;
            // 
            // PropertiesDialog
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(288, 264);
            Controls.Add(chboxAutoContrast);
            Controls.Add(gboxMode);
            Controls.Add(tboxNumberOfAverage);
            Controls.Add(tboxAcquisitionTime);
            Controls.Add(tboxIntegTime);
            Controls.Add(tboxIntegEndThreshold);
            Controls.Add(tboxIncidentThreshold);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(button1);
            Name = "PropertiesDialog";
            Text = "PropertiDialog";
            gboxMode.ResumeLayout(false);
            gboxMode.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }
    }

}
