// Stand-in for the VistaScan/VistaEasy scanner program that the VistaEasy dialogs start through
// the registry value VistaScanEasyApp ("<exe> /Vistascaneasy").
// It publishes the devices listed in devices.txt beside it (one line each: device name, then its
// modes, separated by '|') as devices.dat in %ProgramData%\Duerr\jobs, then writes running.dat
// there with its process id, and runs until running.dat is removed or the process is killed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

class Program
{
    static int Main(string[] args)
    {
        string jobs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Duerr", "jobs");
        string running = Path.Combine(jobs, "running.dat");
        string list = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt");

        Directory.CreateDirectory(jobs);
        string[] devices = File.Exists(list) ? File.ReadAllLines(list).Where(line => line.Trim().Length > 0).ToArray() : new string[0];
        File.WriteAllLines(Path.Combine(jobs, "devices.dat"), devices);
        File.WriteAllText(running, Process.GetCurrentProcess().Id.ToString());
        Console.WriteLine("VistaScan: " + devices.Length + " device(s) published in " + jobs);

        while(File.Exists(running))
        {
            Thread.Sleep(200);
        }
        return 0;
    }
}
