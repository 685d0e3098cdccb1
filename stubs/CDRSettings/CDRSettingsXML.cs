// Stand-in for Melretra.CDRSettings.CDRSettingsXML, the settings store used by RssClientWPF: reads and
// writes settings in CDRSettings.xml, the file the acquisition modules' dialogs read and write. The
// document element holds category elements (attribute name, a registry-style key), each holding settings
// elements with the attributes name, type and value in that order. Like registry keys, category and
// setting names are matched without regard to case. The file is read on every call.
using System;
using System.IO;
using System.Xml;

namespace Melretra.CDRSettings
{
    public class CDRSettingsXML
    {
        // The same path the module dialogs use.
        private static readonly string _settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";

        /// <summary>False if the setting or the file is missing, or the file cannot be read.</summary>
        public bool DoesSettingExist(string category, string name)
        {
            try
            {
                return FindSetting(Load(), category, name) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Gives the type and value of the setting; false if it cannot be read.</summary>
        public bool ReadSetting(string category, string name, ref string type, ref string value)
        {
            try
            {
                XmlElement setting = FindSetting(Load(), category, name);
                if (setting == null)
                {
                    return false;
                }
                type = setting.GetAttribute("type");
                value = setting.GetAttribute("value");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds or replaces the setting, creating its category (and the file) when missing, and saves the
        /// file. False if the file cannot be read or written.
        /// </summary>
        public bool WriteSetting(string category, string name, string type, string value)
        {
            try
            {
                XmlDocument doc = Load();
                if (doc == null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath));
                    doc = new XmlDocument();
                    doc.AppendChild(doc.CreateElement("CDRSettings"));
                }

                XmlElement categoryElement = FindElement(doc.DocumentElement, "category", category);
                if (categoryElement == null)
                {
                    categoryElement = doc.CreateElement("category");
                    categoryElement.SetAttribute("name", category);
                    doc.DocumentElement.AppendChild(categoryElement);
                }

                XmlElement setting = FindElement(categoryElement, "settings", name);
                if (setting == null)
                {
                    setting = doc.CreateElement("settings");
                    setting.SetAttribute("name", name);
                    categoryElement.AppendChild(setting);
                }
                setting.SetAttribute("type", type);
                setting.SetAttribute("value", value);

                doc.Save(_settingsPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The settings document, or null if the file is missing. Throws if it cannot be read.
        private static XmlDocument Load()
        {
            if (!File.Exists(_settingsPath))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(File.ReadAllText(_settingsPath));
            return doc;
        }

        private static XmlElement FindSetting(XmlDocument doc, string category, string name)
        {
            XmlElement categoryElement = doc == null ? null : FindElement(doc.DocumentElement, "category", category);
            return categoryElement == null ? null : FindElement(categoryElement, "settings", name);
        }

        private static XmlElement FindElement(XmlElement parent, string elementName, string name)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement element && element.Name == elementName
                    && string.Equals(element.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))
                {
                    return element;
                }
            }
            return null;
        }
    }
}
