/*
 * Describes one overlay text box: its place by vertical and horizontal alignment, its font size
 * and color, and the ordered tags it shows, which the settings loader adds one at a time from an
 * infogroup element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace OnepixClient.Controls.CommonControls
{
    public class TextBoxInfo
    {
        private VerticalAlignment verticalAlignment;
        private HorizontalAlignment horizontalAlignment;
        private int fontSize;
        /// <summary>
        /// Red until a caller sets Color; the settings loader replaces it with the file's default
        /// or the group's own color.
        /// </summary>
        private Color color = Color.FromRgb(255, 0, 0);
        private List<DicomTagInfo> tagList = new List<DicomTagInfo>();
        
        public TextBoxInfo(VerticalAlignment vA, HorizontalAlignment hA, int fontsize)
        {
            VerticalAlignment = vA;
            HorizontalAlignment = hA;
            FontSize = fontsize;
        }

        public Color Color
        {
            get { return color;  }
            set { color = value; }
        }

        public int FontSize
        {
            get { return fontSize;  }
            set {  fontSize = value; }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return verticalAlignment;  }
            set {  verticalAlignment = value; }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return horizontalAlignment;  }
            set {  horizontalAlignment = value; }
        }

        public void AddTag( DicomTagInfo tagInfo ) {
            tagList.Add( tagInfo );
        }

        /// <summary>
        /// Returns the list itself, so tags added after the call still appear in it and callers can
        /// change it.
        /// </summary>
        public List<DicomTagInfo> getTags() {
            return tagList;
        }
    }
}
