/*
 * Shows a dialog where the user picks a bin mode of 1 or 2 and whether to use 16-bit raw images,
 * and saves both choices. On construction it loads the markup, then reads the two values from a
 * category element in CDRSettings.xml under the common application data folder; if that category
 * is absent, it falls back to TestModule.BinMode. On OK it passes the bin mode to the native
 * VD_IntParam call, copies both values into TestModule, rewrites the category and saves the file,
 * then closes with a true result. Cancel closes with false and writes nothing.
 */
namespace ZenviVo
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Xml;

    public class WPFSettingWindow : System.Windows.Window, IComponentConnector
    {
        /// <summary>
        /// These fields are assigned by IComponentConnector.Connect while the markup loads.
        /// </summary>
        internal ComboBox comboBox1;
        internal CheckBox checkBoxUse16BitRawImage;
        internal Button button1;
        internal Button cancel;
        /// <summary>
        /// Guards InitializeComponent so the markup is loaded at most once per instance.
        /// </summary>
        private bool _contentLoaded;
        /// <summary>
        /// Native export taking a parameter name and an integer value; the OK handler uses it to
        /// push the bin mode.
        /// </summary>
        [DllImport("EzSensor.dll", CharSet = CharSet.Auto, EntryPoint = "VD_IntParam")]
        public static extern uint VD_IntParam(StringBuilder paramName, int param);

        public WPFSettingWindow()
        {
            this.InitializeComponent();
            try
            {
                TestModule.WriteLog("WPFSettingWindow Start InitializeComponent", "");
                // The earlier call already set _contentLoaded, so this one loads nothing and only
                // sits between the two log lines.
                this.InitializeComponent();
                TestModule.WriteLog("WPFSettingWindow End InitializeComponent", "");
                this.comboBox1.Items.Add("1");
                this.comboBox1.Items.Add("2");
                // The default shows "1" until the settings file says otherwise.
                this.comboBox1.SelectedIndex = 0;
                XmlDocument document = new XmlDocument();
                // With no resolver, the loader does not fetch external resources the document
                // refers to.
                document.XmlResolver = null;
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Schick Technologies\\CDR\\CDRSettings.xml";
                // A missing file or malformed XML throws here, and the empty catch keeps the
                // defaults set above.
                document.LoadXml(System.IO.File.ReadAllText(path));
                XmlNodeList categories = document.DocumentElement.SelectNodes("//category[@name='Software\\Schick Technologies, Inc.\\CDR\\wellazo']");
                if (categories.Count != 0)
                {
                    XmlElement category = (XmlElement)categories.Item(0);
                    // Item(2) is the third attribute, which is "value" in elements written by
                    // buttonOK_Click (after name and type); for example, value "2" selects index
                    // 1.
                    int binMode = ushort.Parse(category.SelectNodes("settings[@name='BinMode']").Item(0).Attributes.Item(2).Value);
                    this.comboBox1.SelectedIndex = binMode - 1;
                    XmlNode node = category.SelectNodes("settings[@name='Use16BitRawImage']").Item(0);
                    bool use16Bit = true;
                    // On a failed parse, TryParse overwrites use16Bit with false, so the initial
                    // true does not survive bad text.
                    bool.TryParse(node.Attributes.Item(2).Value, out use16Bit);
                    this.checkBoxUse16BitRawImage.IsChecked = use16Bit;
                }
                else
                {
                    this.comboBox1.SelectedIndex = TestModule.BinMode - 1;
                }
                TestModule.WriteLog("WPFSettingWindow End Actor", "");
            }
            catch (Exception)
            {
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    VD_IntParam(new StringBuilder("BinMode"), int.Parse(this.comboBox1.SelectedItem.ToString()));
                }
                catch (Exception exception)
                {
                    TestModule.WriteLog("[buttonOK_Click] VD_IntParam Exception ex.Message = " + exception.Message, "");
                }
                TestModule.BinMode = int.Parse(this.comboBox1.SelectedItem.ToString());
                TestModule.Use16BitRawImage = this.checkBoxUse16BitRawImage.IsChecked.HasValue ? this.checkBoxUse16BitRawImage.IsChecked.Value : true;
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Schick Technologies\\CDR\\CDRSettings.xml";
                document.LoadXml(System.IO.File.ReadAllText(path));
                XmlElement documentElement = document.DocumentElement;
                XmlNodeList categories = documentElement.SelectNodes("//category[@name='Software\\Schick Technologies, Inc.\\CDR\\wellazo']");
                XmlElement category;
                if (categories.Count != 0)
                {
                    category = (XmlElement)categories.Item(0);
                    // RemoveAll strips the attributes as well as the children, so the name is set
                    // again and old settings are discarded.
                    category.RemoveAll();
                    category.SetAttribute("name", @"Software\Schick Technologies, Inc.\CDR\wellazo");
                }
                else
                {
                    // With no matching category, a new one is created under the root element.
                    category = document.CreateElement("category");
                    category.SetAttribute("name", @"Software\Schick Technologies, Inc.\CDR\wellazo");
                    documentElement.AppendChild(category);
                }
                XmlElement setting = document.CreateElement("settings");
                setting.SetAttribute("name", "BinMode");
                setting.SetAttribute("type", "int");
                setting.SetAttribute("value", this.comboBox1.SelectedItem.ToString());
                category.AppendChild(setting);
                setting = document.CreateElement("settings");
                setting.SetAttribute("name", "Use16BitRawImage");
                setting.SetAttribute("type", "boolean");
                // A nullable bool gives "True" or "False", or an empty string when null; the
                // constructor's TryParse reads the empty string as false.
                setting.SetAttribute("value", this.checkBoxUse16BitRawImage.IsChecked.ToString());
                category.AppendChild(setting);
                document.Save(path);
            }
            catch (Exception exception)
            {
                // The error is only shown, and the dialog still closes with a true result even if
                // the file was not saved.
                MessageBox.Show(exception.Message);
            }
            base.DialogResult = true;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            base.DialogResult = false;
        }

        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri("/PrivaVex;component/wpfsettingwindow.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Each id matches a named element in the compiled markup; the two buttons also get
            // their click handlers here.
            switch (connectionId)
            {
                case 1:
                    this.comboBox1 = (ComboBox)target;
                    break;

                case 2:
                    this.checkBoxUse16BitRawImage = (CheckBox)target;
                    break;

                case 3:
                    this.button1 = (Button)target;
                    this.button1.Click += new RoutedEventHandler(this.buttonOK_Click);
                    break;

                case 4:
                    this.cancel = (Button)target;
                    this.cancel.Click += new RoutedEventHandler(this.cancel_Click);
                    break;

                default:
                    // Any unknown id just marks the content as loaded.
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
