/*
 * Turns the path of an existing image file into a thumbnail for a multi-value binding, scaling the
 * longer side to 100 units while keeping the aspect ratio. The image is drawn through a drawing
 * group and visual, then rendered into a 96 DPI bitmap frame. Only the forward direction is
 * supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Belvoto.Plugins.ImportPlugin
{
    public class UriToCachedImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return null;
            }

            // Only exactly three values, the first naming an existing file and the other two ints,
            // are converted; any other input yields null, as a null array does.
            if (values.Count() == 3 && !string.IsNullOrEmpty(values[0]?.ToString()) && File.Exists(values[0].ToString()) && values[1] is int && values[2] is int)
            {
                var fullImagePath = new Uri(values[0].ToString());
                var image = new BitmapImage(fullImagePath);
                var maxWidth =  100;
                var maxHeight = 100;
                double ratio = 0;
                // A 400 by 200 image gives a ratio of 100 / 400 = 0.25, so 100 by 50; a square
                // image takes the height branch.
                if (image.Width > image.Height)
                {
                    ratio = maxWidth / image.Width;
                }
                else
                {
                    ratio = maxHeight / image.Height;
                }
                double imageWidth = image.Width * ratio;
                double imageHeight = image.Height * ratio;
                int thumbPadding = 0;
                var thumbRect = new Rect(thumbPadding, thumbPadding, imageWidth - (thumbPadding * 2), imageHeight - (thumbPadding * 2));
                var renderedThumbnail = new DrawingGroup();
                RenderOptions.SetBitmapScalingMode(renderedThumbnail, BitmapScalingMode.HighQuality);
                renderedThumbnail.Children.Add(new ImageDrawing(image, thumbRect));
                var thumbVisual = new DrawingVisual();
                using (DrawingContext ctx = thumbVisual.RenderOpen())
                {
                    ctx.DrawDrawing(renderedThumbnail);
                }

                // The casts truncate, so a 100 by 33.3 thumbnail becomes a 100 by 33 pixel bitmap.
                var thumbBitmap = new RenderTargetBitmap((int)imageWidth, (int)imageHeight, 96, 96, PixelFormats.Default);
                thumbBitmap.Render(thumbVisual);
                return BitmapFrame.Create(thumbBitmap);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }
}
