/*
 * Holds one image entry for a list view and builds a thumbnail of its file on demand. Loaded
 * starts a load only when there is no thumbnail yet and no load is running. StartLoad then waits
 * on a lock shared by every ImageItem, so thumbnails are built one at a time. After each thumbnail
 * it waits for the main window to update its layout before freeing the lock. Source, IsError and
 * IsProgress report their changes through the base class's property notifications.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Belvoto.Plugins.ImportPlugin.Extensions;

namespace Belvoto.Plugins.ImportPlugin
{
    public class ImageItem : BasePropertyChange
    {
        /// <summary>
        /// Static, so loads from all items queue on this one lock, not one per item.
        /// </summary>
        private static readonly AsynLocker locker = new AsynLocker();

        public ImageSource Source { get => GetValue<ImageSource>(null); set => SetValue(value); }
        public bool IsError { get => GetValue<bool>(false); set => SetValue(value); }
        public bool IsProgress { get => GetValue<bool>(false); set => SetValue(value); }

        public string Path { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public string NumberViewSetItem { get; set; }
        public DateTime CreationTime { get; set; }

        private ImageSource LoadImage()
        {
            try
            {
                var source = new BitmapImage(Path.FilePathToUri());
                int maxWidth = 100, maxHeight = 100;
                double scale = 0;
                // The longer side is scaled to 100. For example, a 400×200 image gives scale 0.25
                // and a 100×50 thumbnail, and a square takes the height branch. Images smaller
                // than 100 are scaled up.
                if (source.Width > source.Height)
                    scale = maxWidth / source.Width;
                else
                    scale = maxHeight / source.Height;

                double thumbWidth = source.Width * scale;
                double thumbHeight = source.Height * scale;

                var Margin = 0;
                Rect Rect = new Rect(Margin, Margin, thumbWidth - Margin * 2, thumbHeight - Margin * 2);
                DrawingGroup drawingGroup = new DrawingGroup();
                RenderOptions.SetBitmapScalingMode(drawingGroup, BitmapScalingMode.HighQuality);
                drawingGroup.Children.Add(new ImageDrawing(source, Rect));

                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawDrawing(drawingGroup);
                }

                // The casts drop any fraction of the size, and 96 DPI keeps pixel size equal to
                // WPF device-independent units.
                RenderTargetBitmap resizedImage = new RenderTargetBitmap((int)thumbWidth, (int)thumbHeight, 96, 96, PixelFormats.Default);
                resizedImage.Render(drawingVisual);

                return resizedImage;
            }
            catch
            {
                // A read or render failure leaves Source null, so a later Loaded call after
                // IsProgress clears will try again.
                IsError = true;
                return null;
            }
        }

        /// <summary>
        /// Because this is async void, Loaded returns at the first await and does not wait for the
        /// load. Every exception has to be caught here.
        /// </summary>
        private async void StartLoad(CancellationTokenSource cancellation)
        {
            IsError = false;
            IsProgress = true;
            try
            {
                using (await locker.Lock(cancellation))
                {
                    // Checked after the lock is taken, so an item cancelled while queued skips the
                    // costly load.
                    cancellation.Token.ThrowIfCancellationRequested();

                    Source = LoadImage();
                    // Waits for a render-priority layout pass so that each new thumbnail is laid
                    // out before the next item gets the lock.
                    await Application.Current.MainWindow.Dispatcher.InvokeAsync(() => Application.Current.MainWindow.UpdateLayout(), DispatcherPriority.Render);
                }
            }
            catch
            {
                // Cancellation and any other failure end the load quietly, and finally still
                // clears IsProgress.
                return;
            }
            finally
            {
                IsProgress = false;
            }
        }

        public void Loaded(CancellationTokenSource cancellation)
        {
            if (Source == null && !IsProgress)
                StartLoad(cancellation);
        }
    }
}
