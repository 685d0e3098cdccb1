using System.Drawing;
using System.Windows.Forms;

namespace ZenviVo
{
    /// <summary>
    /// Turns the module's images into the OLE pictures that ICDRAcquire hands to the host; AxHost
    /// holds the protected converter.
    /// </summary>
    internal class PictureDispConverter : AxHost
    {
        private PictureDispConverter()
            : base("56174C86-1546-4778-8EE6-B6AC606875E7")
        {
        }

        public static stdole.IPictureDisp ToIPictureDisp(Image image)
        {
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
