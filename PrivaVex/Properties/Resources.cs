/*
 * Loads the module's PNG icons from the assembly's embedded resources, building a new Bitmap each
 * time a property is read.
 */
using System.Drawing;

namespace ZenviVo.Properties
{
    /// <summary>
    /// The module icon and the eight view-type icons (16x16), embedded as
    /// ZenviVo.Properties.Resources.&lt;name&gt;.png.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Load(string name)
        {
            // For example, Load("LeftMax") opens ZenviVo.Properties.Resources.LeftMax.png; a name
            // with no matching resource yields a null stream, which the Bitmap constructor
            // rejects.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("ZenviVo.Properties.Resources." + name + ".png"));
        }

        /// <summary>
        /// Nothing is cached, so every read returns a separate Bitmap that the caller owns and may
        /// dispose.
        /// </summary>
        internal static Bitmap Icon1 { get { return Load("Icon1"); } }
        internal static Bitmap LeftMax { get { return Load("LeftMax"); } }
        internal static Bitmap Maxillary { get { return Load("Maxillary"); } }
        internal static Bitmap RightMax { get { return Load("RightMax"); } }
        internal static Bitmap LeftBite { get { return Load("LeftBite"); } }
        internal static Bitmap RightBite { get { return Load("RightBite"); } }
        internal static Bitmap LeftMand { get { return Load("LeftMand"); } }
        internal static Bitmap Mandibular { get { return Load("Mandibular"); } }
        internal static Bitmap RightMand { get { return Load("RightMand"); } }
    }
}
