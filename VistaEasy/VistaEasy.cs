using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace VistaEasy
{
    /// <summary>
    /// Talks to the VistaScan program through its jobs folder: running.dat holds the id of the
    /// running program, devices.dat the devices it found, one line each: name, then its modes,
    /// separated by '|'.
    /// </summary>
    public class VistaEasy
    {
        private static string JobsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Duerr\\jobs\\";

        /// <summary>
        /// True while running.dat names a process that is still alive; a marker left by a program
        /// that was killed does not count and is removed, so that the marker of the next program
        /// is waited for.
        /// </summary>
        public static bool IsVistaEasyRunning()
        {
            try
            {
                if(!File.Exists(JobsPath + "running.dat"))
                {
                    return false;
                }
                int id = int.Parse(File.ReadAllText(JobsPath + "running.dat").Trim());
                if(Process.GetProcesses().Any(process => process.Id == id && !process.HasExited))
                {
                    return true;
                }
                File.Delete(JobsPath + "running.dat");
                return false;
            }
            catch(Exception ex)
            {
                WriteLog("[VistaEasy] IsVistaEasyRunning: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the devices and modes that the running program published.
        /// </summary>
        public static List<Device> GetDevices()
        {
            List<Device> devices = new List<Device>();
            foreach(string line in File.ReadAllLines(JobsPath + "devices.dat"))
            {
                string[] parts = line.Split('|');
                if(parts[0].Trim().Length == 0)
                {
                    continue;
                }
                Device device = new Device();
                device.DeviceName = parts[0].Trim();
                device.Modes = parts.Skip(1).Select(item => new Mode { ModeName = item.Trim() }).ToList();
                devices.Add(device);
            }
            WriteLog("[VistaEasy] GetDevices: " + devices.Count);
            return devices;
        }

        /// <summary>
        /// Every logging failure is swallowed, so writing the log never throws into host calls.
        /// </summary>
        public static void WriteLog(string line)
        {
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmelinModuleLog\\";
                if(!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                FileStream fs = new FileStream(folderPath + "VistaEasyModule.txt", FileMode.Append);
                StreamWriter writer = new StreamWriter(fs);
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
