/*
 * Appends timestamped lines to a per-user log file for the Caltetix module, creating the log
 * folder on first use and dropping any line that fails to write, since every exception is
 * swallowed.
 */
using System;
using System.IO;

namespace ZenriVio
{
    /// <summary>
    /// The Caltetix sensor's acquisition module. AddImage and the properties dialogs log through
    /// it.
    /// </summary>
    public class CaltetixAcquisitionModule
    {
        public static void WriteLog(string line)
        {
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmelinModuleLog\\";
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                FileStream fs = new FileStream(folderPath + "CaltetixModule.txt", FileMode.Append);
                StreamWriter writer = new StreamWriter(fs);
                // The stamp holds only the time of day on a 12-hour clock, with no date or AM/PM
                // marker, for example "03.14.07.123456".
                writer.WriteLine(DateTime.Now.ToString("hh.mm.ss.ffffff") + " : " + line);
                writer.Close();
                fs.Dispose();
            }
            catch
            {

            }
        }
    }
}
