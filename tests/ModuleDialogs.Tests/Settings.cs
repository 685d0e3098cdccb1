/*
 * Replaces the shared settings file with a CDRSettings root that holds the given category XML,
 * then restores the earlier file, or deletes the file if none existed, on Dispose. The static
 * helpers read one saved value and find a named control on a form.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ModuleDialogs.Tests
{
    // The dialogs read and write the one shared CDRSettings.xml, so their tests run one at a time
    // and put back the file that was there before.
    [Xunit.CollectionDefinition("CDRSettings", DisableParallelization = true)]
    public class Settings : IDisposable
    {
        public static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Schick Technologies", "CDR", "CDRSettings.xml");
        /// <summary>
        /// The field initializer runs before the constructor body overwrites the file, so this
        /// captures the file as it was; null means there was none.
        /// </summary>
        private readonly string saved = File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;

        public Settings(string categories)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Single quotes become double quotes so that tests can write attributes inside C#
            // strings; an apostrophe in a value would be changed too.
            File.WriteAllText(FilePath, "<?xml version=\"1.0\" encoding=\"utf-8\"?><CDRSettings>" + categories.Replace('\'', '"') + "</CDRSettings>");
        }

        public static string Value(string category, string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FilePath);
            // A category is matched by its name's ending, so the short name Caltetix matches its
            // full name that ends with a backslash and Caltetix; Single throws on no match or on
            // more than one.
            return doc.DocumentElement.SelectNodes("category").Cast<XmlElement>().Single(c => c.GetAttribute("name").EndsWith("\\" + category))
                .SelectNodes("settings").Cast<XmlElement>().Single(s => s.GetAttribute("name") == name).GetAttribute("value");
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // The search includes nested controls, and Single throws when the name is missing or
            // appears twice.
            return (T)form.Controls.Find(name, true).Single();
        }

        public void Dispose()
        {
            if(saved == null)
                File.Delete(FilePath);
            else
                File.WriteAllText(FilePath, saved);
        }
    }
}
