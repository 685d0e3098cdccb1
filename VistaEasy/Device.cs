using System.Collections.Generic;

namespace VistaEasy
{
    /// <summary>
    /// A scanner that the VistaScan program reports, with the scan modes it offers.
    /// </summary>
    public class Device
    {
        public string DeviceName { get; set; }

        public List<Mode> Modes { get; set; } = new List<Mode>();
    }

    public class Mode
    {
        public string ModeName { get; set; }
    }
}
