/*
 * Holds one image information tag: the id that group and exam references use to find it, the tag
 * name checked against the fixed property list, and the description text shown for it.
 */
using System.Windows;

namespace OnepixClient.Controls.CommonControls
{
    /// <summary>
    /// Helper class to define a dicom tag in the image information view
    /// </summary>
    public class DicomTagInfo
    {
        private string id;
        private string tag;
        private string description;

        /// <summary>
        /// All three values are stored as given, with no check for null or empty, and each setter
        /// can replace them later.
        /// </summary>
        public DicomTagInfo(string id, string tag, string description)
        {
            this.id = id;
            this.tag = tag;
            this.description = description;
        }

        public string ID
        {
            get { return id;  }
            set {  id = value; }
        }

        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }
}
