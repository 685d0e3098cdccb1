/*
 * Imports image files chosen by the user into a new secondary-capture series of the current study
 * and links each new image to a view-set item. Run reads the compression, size and
 * delete-after-import settings from the current user's registry, creating any that are missing. It
 * then shows ImportDialog, and if the user confirms, it runs the ImportImages closure inside a
 * modal ProgressDialog. That closure creates the series and starts one addImageToSeries task per
 * selected image. Each task decodes, converts, resizes and orients the picture, fills the pixel
 * data and reports back through a callback that updates shared progress and error state. Static
 * helpers do the bitmap transforms and alpha flattening, and StringToUpConverter uppercases
 * strings for WPF bindings.
 */
using CDRDATALib;
using Microsoft.Win32;
using DalviLio;
using OnepixPlugins.Study;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Belvoto.Plugins.ImportPlugin
{
    // Here we version the OnepixStudyPlugin interface which this plugin implements.
    // If the interface is upgraded, we should have backwards compatibility
    [OnepixStudyPluginVersion("1.0")]
    public class ImportPlugin : IOnepixStudyPlugin
    {
        /// <summary>
        /// Filled once in the constructor from the embedded icon resource and returned unchanged by
        /// Icon afterwards.
        /// </summary>
        private ImageSource _iconImageSource = null;
        private const string _version = "1.0";
        private const string _pluginName = "ImportPlugin";
        /// <summary>
        /// Fixed identifier returned by UUID; it must stay the same between builds for the plugin
        /// to keep the same identity.
        /// </summary>
        private const string _uuid = "99419529-5a1c-4091-bb9d-e9ebfc493e62";

        // Constructor
        public ImportPlugin()
        {
            // We add an image for our mainmenu icon in the constructor
            _iconImageSource = Imaging.CreateBitmapSourceFromHIcon(Properties.Resources.Icon1.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        // Implement IOnepixStudyPlugin.Name property
        public string Name
        {
            get { return _pluginName; }
        }

        // Implement IOnepixStudyPlugin.Description property
        private string _description = "Some Description";
        /// <summary>
        /// Returns the fixed text held in _description, because nothing in this class assigns that
        /// field again.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        // Get version of the plugin interface
        // If this plugin implements an older version of an interface, then we can thus "downgrade" it when a newer version is used by the server.
        public string Version
        {
            get { return _version; }
        }
        // Implement IOnepixStudyPlugin.Icon property
        public ImageSource Icon
        {
            get { return _iconImageSource; }
        }

        // Implement IOnepixStudyPlugin.Modalities property
        private HashSet<string> _modalities = new HashSet<string>();
        /// <summary>
        /// Returns the same set instance on every call. This class never adds to it, so it stays
        /// empty unless a caller changes it.
        /// </summary>
        public HashSet<string> Modalities
        {
            get { return _modalities; }
        }

        // Implement IOnepixStudyPlugin.UUID property
        public string UUID
        {
            get { return _uuid; }
        }

        /// <summary>
        /// Entry point called by the host. Any exception inside is shown in a message box instead
        /// of being propagated, so the returned task finishes normally even when the import fails.
        /// </summary>
        public async Task Run(IOnepixStudyPluginContext studyPluginContext)
        {
            try
            {
                ICalmelinViewSet ViewSet = studyPluginContext.Viewset;
                // Without a view set there is nothing to attach images to, so the method returns
                // before touching the registry or showing any UI.
                if (ViewSet == null)
                {
                    return;
                }

                // The null-conditional makes Study null when the view set has no series.
                ICalmelinStudy Study = studyPluginContext.Viewset.Series?.Study;

                // Opened writable because missing settings are created below. The defaults apply
                // when a value is absent: compression index 3 maps to JPEG lossless in
                // ImportImages, and size index 1 is the second size preset.
                var rk = Registry.CurrentUser.OpenSubKey("Software", true);
                int defaultCompression = 3;
                int defaultSize = 1;
                bool deleteImages = false;

                try
                {
                    // Each level is opened or created, and its parent is closed once the child is
                    // open. rk always refers to the deepest key opened so far, so the finally
                    // block releases whichever key is current if a call throws.
                    var companyKey = rk.OpenSubKey("Belvoto AB", true) ?? rk.CreateSubKey("Belvoto AB", true);
                    rk.Close();
                    rk = companyKey;
                    var pluginKey = companyKey.OpenSubKey("Import Plugin 2", true) ?? companyKey.CreateSubKey("Import Plugin 2", true);
                    rk.Close();
                    rk = pluginKey;

                    // A missing value is written with its default so the next run finds it. An
                    // existing value is cast to int, and a value of another type throws here,
                    // leaving this and the later settings at their defaults.
                    var value = rk.GetValue("DefaultCompression");
                    if (value == null)
                        rk.SetValue("DefaultCompression", defaultCompression);
                    else
                        defaultCompression = (int)value;

                    value = rk.GetValue("DefaultSize");
                    if (value == null)
                        rk.SetValue("DefaultSize", defaultSize);
                    else
                        defaultSize = (int)value;

                    // SetValue with a bool stores its text form ("True" or "False") as a string.
                    // That is why the read compares the stored value against bool.TrueString
                    // instead of casting it.
                    value = rk.GetValue("DeleteImagesAfterImport");
                    if (value == null)
                        rk.SetValue("DeleteImagesAfterImport", deleteImages);
                    else
                        deleteImages = value.Equals(bool.TrueString);

                    // The finally block closes rk again. Closing a key that is already closed has
                    // no further effect.
                    rk.Flush();
                    rk.Close();
                }
                catch (Exception ex)
                {
                    // A settings failure is only reported. The dialog still opens with whatever
                    // values were read before the failure.
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                finally
                {
                    rk?.Close();
                }

                // The dialog starts from the registry values. It also receives the view set and
                // context so it can list the items the images will go to.
                ImportDialog dlg = new ImportDialog(defaultCompression, defaultSize, deleteImages, ViewSet, studyPluginContext);
                // The host window is found through its HWND's HwndSource, and the cast assumes its
                // root visual is a WPF Window. This window becomes the owner of both the import
                // dialog and the progress dialog.
                Window parentWindow = (Window)HwndSource.FromHwnd(studyPluginContext.ParentHwnd).RootVisual;
                // Only a result of true imports; a dialog closed with false or no result does not.
                var result = await MaterialDesignThemes.Wpf.DialogHostEx.ShowDialog(parentWindow, dlg) is true;
                // Logged whether or not the user confirmed, and the closing log line below is
                // written in both cases as well.
                studyPluginContext.Log(PluginLogLevel.Info, "---------- staring import");

                if (result)
                {
                    // The context holds everything chosen in the dialog: files, compression, size,
                    // dates, comment and the delete flag. The progress title starts at "1/N"
                    // before any image has finished.
                    ImportDialog.ImportDialogContext importDialogContext = dlg.DialogContext;
                    // ImportImages only builds the work as a delegate without running it.
                    // CreateProgressDialogWithAction blocks until the progress dialog closes.
                    CreateProgressDialogWithAction(parentWindow, ImportImages(Study, ViewSet, importDialogContext, studyPluginContext), string.Format("{0} 1/{1}", Properties.Resources.ImportingImage, importDialogContext.ImportImages.Count));
                }
                else
                {
                    // On cancel, the dialog's selected elements are cleared and nothing is written
                    // to the study.
                    dlg.ClearAllElements();
                }

                studyPluginContext.Log(PluginLogLevel.Info, "---------- import finished");
                dlg = null;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the progress window modally over Parent and hands it the work delegate. After the
        /// window closes, any exception it recorded is rethrown here, and Run's catch shows it as a
        /// message box.
        /// </summary>
        private void CreateProgressDialogWithAction(Window Parent, Func<ProgressDialog, Task> run, string title)
        {
            ProgressDialog progress = new ProgressDialog(run);
            progress.Owner = Parent;
            progress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            progress.Title = title;
            progress.ShowDialog();

            if (progress.Exception != null)
                throw progress.Exception;
        }

        /// <summary>
        /// Returns a delegate that captures the study, view set, dialog choices and host context.
        /// The delegate receives the progress dialog so it can report progress and close it when
        /// done.
        /// </summary>
        private Func<ProgressDialog, Task> ImportImages(ICalmelinStudy Study, ICalmelinViewSet viewSet, ImportDialog.ImportDialogContext importDialogContext, IOnepixStudyPluginContext onepixStudyPluginContext)
        {
            return async (ProgressDialog progress) =>
            {
                //find out max serie number
                CDRDataFactory factory = new CDRDataFactoryClass();
                // Queries all series of the study at series level to find the highest series
                // number already in use.
                CDRDATALib.ICDRDataQuery Query = factory.CreateDataQuery();
                Query.Study_UID = Study.UID;
                Query.DoQuery(GartaNo.SEARCH_LEVEL.SERIES_LEVEL);

                // The new series gets one more than the largest existing number. For example,
                // numbers "1", "4" and "" give 5, because empty numbers are skipped. With no
                // numbered series it stays 1, and a non-numeric number makes short.Parse throw.
                int number = 1;
                foreach (ICDRSeries serie in Query)
                {
                    if (serie.Number != "")
                    {
                        short serieNumber = short.Parse(serie.Number);
                        if (serieNumber >= number)
                        {
                            number = serieNumber + 1;
                        }
                    }
                }

                // Created before any image is processed, so one series holds every image of this
                // import.
                ICalmelinSeries series = Study.CreateSeries();
                series.Modality = "OT"; //set to secondary capture
                series.Number = number;
                series.Date = DateTime.Now;

                int compression = 0;
                // Maps the dialog's compression index 0–3 to the library's compression code. Any
                // other index throws before any image task is started.
                switch (importDialogContext.Compression)
                {
                    case 0:
                        compression = (int)DICOM_COMPRESSION.COMP_UNCOMPRESSED_IMPLICIT_LITTLE_ENDIAN;
                        break;
                    case 1:
                        compression = (int)DICOM_COMPRESSION.COMP_RLE;
                        break;
                    case 2:
                        compression = (int)DICOM_COMPRESSION.COMP_JPEG_LOSSY;
                        break;
                    case 3:
                        compression = (int)DICOM_COMPRESSION.COMP_JPEG_LOSSLESS;
                        break;
                    default:
                        throw new Exception("Unknown compression");
                }

                // Incremented each time a task is started, so image numbers follow selection order
                // even though the tasks can finish in any order.
                int imgNum = 1;

                List<Task> tasks = new List<Task>();
                // ex and finishedCount are shared by all callbacks. ex ends up holding the last
                // error reported, and finishedCount counts completed images for the progress
                // display.
                Exception ex = null;
                int finishedCount = 0;
                foreach (ImageItem imageInfo in importDialogContext.ImportImages)
                {
                    // The item number comes from the text after the "ImageBuf" prefix is removed,
                    // so "ImageBuf3" selects item 3. First throws when no item has that number.
                    ICalmelinViewSetItem vsi = viewSet.ViewSetItems.First(x => x.Number == int.Parse(imageInfo.NumberViewSetItem.Replace("ImageBuf", "")));

                    if (vsi != null)
                    {
                        // Each task starts running at once. The callback runs when that image's
                        // conversion and save have ended, whether with a result or with an error.
                        tasks.Add(addImageToSeries(series, imageInfo, (DICOM_COMPRESSION)compression, importDialogContext, vsi, imgNum++, (image, error) => {
                            // An error only records the exception. The image is not linked to the
                            // view-set item, not cached and not counted in the progress.
                            if (error != null)
                            {
                                ex = error;
                                return;
                            }

                            vsi.AddImage(image.UID, image.Series.UID);
                            onepixStudyPluginContext.AddImageToCache(image);
                            // Progress controls belong to the dialog's UI thread, so the update is
                            // marshalled through its Dispatcher.
                            progress.Dispatcher.Invoke(() => {
                                // With 4 images, the first completion shows "1/4" and sets Value
                                // to (1 + 0) / 4 × 100 = 25. finishedCount is incremented inside
                                // the Value expression, after the title has already used the old
                                // count. Math.Min keeps the bar from passing 100.
                                progress.Title = progress.Header = string.Format("{0} {1}/{2}", Properties.Resources.ImportingImage, 1 + finishedCount, importDialogContext.ImportImages.Count);
                                progress.Value = ((1 + Math.Min(finishedCount++, importDialogContext.ImportImages.Count)) / (float)importDialogContext.ImportImages.Count) * 100;
                            });
                        }));
                    }
                    else
                    {
                        throw new OnepixStudyPluginException("vsi == null");
                    }
                }

                // Errors passed to the callbacks do not fault the tasks. They are checked through
                // ex after every task has ended.
                await Task.WhenAll(tasks);

                // After any error, the message is shown over the host window, and both the
                // view-set update and the file deletion are skipped.
                if (ex != null)
                {
                    progress.Dispatcher.Invoke(() => {
                        System.Windows.MessageBox.Show((Window)HwndSource.FromHwnd(onepixStudyPluginContext.ParentHwnd).RootVisual, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    });
                }
                else
                {
                    // The view set is saved only when every image was saved and linked without an
                    // error.
                    await viewSet.UpdateAsync();

                    if (importDialogContext.IsDeleteImagesAfterImport)
                    {
                        // Each delete is wrapped on its own, so a file that cannot be removed does
                        // not stop the remaining ones from being deleted.
                        foreach (ImageItem importedImage in importDialogContext.ImportImages)
                        {
                            try
                            {
                                File.Delete(importedImage.Path);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // The dialog is closed with a true result in both branches. Any error has already
                // been shown by then, so CreateProgressDialogWithAction finds no exception to
                // rethrow.
                progress.Dispatcher.Invoke(() =>
                {
                    progress.DialogResult = true;
                    progress.Close();
                });
            };
        }

        /// <summary>
        /// Converts one file into a new image of series and reports the outcome through
        /// finishedCallback: (image, null) on success, or (null, error) for an unsupported format
        /// or a failed save. Exceptions raised elsewhere, such as while decoding, propagate out of
        /// the returned task.
        /// </summary>
        private static async Task addImageToSeries(ICalmelinSeries series, ImageItem imageInfo, DICOM_COMPRESSION comp, ImportDialog.ImportDialogContext importDialogContext, ICalmelinViewSetItem vsi, int imgNumber, Action<ICalmelinImage, Exception> finishedCallback)
        {
            string filename = imageInfo.Path;

            ICalmelinImage onepixImage = series.CreateImage();
            // Pixel data and image attributes are set on this legacy object, while onepixImage is
            // the object that is saved and returned.
            ICDRImage2 img = ((ICDRLegacy)onepixImage).GetLegacyObject();
            string fileExtension = Path.GetExtension(imageInfo.Path)?.ToLower();

            // The stream stays open for the whole conversion, and FileShare.Read lets other
            // readers open the file at the same time.
            using (var imageStreamSource = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                string comments = "";

                BitmapSource bitmapSource = null;
                var decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                if (decoder is TiffBitmapDecoder tiffBitmap)
                {
                    // Only the first page of a multi-page TIFF is imported.
                    bitmapSource = decoder.Frames[0];

                    //get EXIF data files
                    try
                    {
                        // The WPF decoder has already read the stream, so it is rewound before
                        // System.Drawing parses it again. This second parse only reads the
                        // TIFF/EXIF DateTime tag, 0x0132.
                        imageStreamSource.Position = 0;
                        using (var image = System.Drawing.Image.FromStream(imageStreamSource, false, false))
                        {
                            if (image.PropertyIdList.Contains(0x0132))
                            {
                                var imagedatetime = image.GetPropertyItem(0x0132);
                                Regex dateFormatRegex = new Regex(":");
                                // The tag's text has the form "YYYY:MM:DD HH:MM:SS". Replacing
                                // only the first two colons with dashes turns the date part into a
                                // form DateTime.Parse accepts, while the colons of the time stay
                                // as they are.
                                string dateValue = dateFormatRegex.Replace(Encoding.UTF8.GetString(imagedatetime.Value), "-", 2);
                                // The date is formatted in the current culture and placed in front
                                // of the user's comment. If the tag is missing or cannot be
                                // parsed, comments stays empty.
                                comments += DateTime.Parse(dateValue).ToString();
                            }
                        }
                    }
                    catch (System.Exception)
                    {

                    }
                }
                else if (decoder is JpegBitmapDecoder jpegBitmap)
                {
                    // JPEG, PNG and BMP are taken as is from their first frame. Any other decoder
                    // falls through to the unsupported branch below.
                    bitmapSource = decoder.Frames[0];
                }
                else if (decoder is PngBitmapDecoder pngBitmap)
                {
                    bitmapSource = decoder.Frames[0];
                }
                else if (decoder is BmpBitmapDecoder bmpBitmap)
                {
                    bitmapSource = decoder.Frames[0];
                }
                else
                {
                    // Reported as a normal error through the callback. The using block disposes
                    // the stream on this early return.
                    finishedCallback(null, new NotSupportedException("Image format not supported: " + decoder.CodecInfo.FriendlyName));
                    return;
                }

                // swapped tells the 24-bit path whether red and blue must be exchanged; isGrey
                // marks single-channel grey data that gets a windowed LUT.
                bool swapped = true;
                bool isGrey = false;
                // Float grey samples are reduced to 16-bit grey so the 12-bit grey path below can
                // store them.
                if (bitmapSource.Format == PixelFormats.Gray32Float)
                {
                    bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Gray16, null, 0);
                    isGrey = true;
                }
                else if (bitmapSource.Format == PixelFormats.Rgba64 || bitmapSource.Format == PixelFormats.Prgba64 || bitmapSource.Format == PixelFormats.Rgb48)
                {
                    // Rgb24 already holds red, green, blue in storage order, so no red/blue
                    // exchange is needed later.
                    swapped = false;
                    bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Rgb24, null, 0);
                }
                else if (bitmapSource.Format == PixelFormats.Indexed8 || bitmapSource.Format == PixelFormats.BlackWhite
                    || bitmapSource.Format == PixelFormats.Indexed1 || bitmapSource.Format == PixelFormats.Indexed2 || bitmapSource.Format == PixelFormats.Indexed4
                    || bitmapSource.Format == PixelFormats.Bgr555 || bitmapSource.Format == PixelFormats.Bgr565)
                {
                    // Palette, black-and-white and 16-bit packed colour images are expanded to
                    // plain 24-bit RGB.
                    swapped = false;
                    bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Rgb24, null, 0);
                }
                else if (bitmapSource.Format == PixelFormats.Gray4 || bitmapSource.Format == PixelFormats.Gray2)
                {
                    // Grey images with fewer than 8 bits per sample are widened to one byte per
                    // pixel.
                    isGrey = true;
                    bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Gray8, null, 0);
                }
                else if (bitmapSource.Format.BitsPerPixel > 32)
                {
                    swapped = false;
                    bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Rgb24, null, 0);
                }
                else if (bitmapSource.Format.BitsPerPixel == 32 && bitmapSource.Format != PixelFormats.Bgra32)
                {
                    // The 32-bit path below reads blue, green, red and a straight alpha.
                    bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Bgra32, null, 0);
                }

                // Also marks sources that were already Gray8 or Gray16 and so skipped the
                // conversions above. A Bgr24 source keeps swapped true and is later reordered to
                // RGB.
                if (bitmapSource.Format == PixelFormats.Gray16 || bitmapSource.Format == PixelFormats.Gray8)
                {
                    isGrey = true;
                }

                int sw = bitmapSource.PixelWidth;
                int sh = bitmapSource.PixelHeight;

                // These values are kept only when the orientation is neither 0 nor 1; both of
                // those branches assign their own width and height.
                int targetWidth = 1920;
                int targetHeight = 0;
                if (vsi.Orientation == 0)
                {
                    // The ratio uses WPF's device-independent Width and Height. These give the
                    // pixel aspect ratio when the horizontal and vertical DPI are equal.
                    float ratio = (float)bitmapSource.Width / (float)bitmapSource.Height;
                    // Size presets 0–3 cap the width at 1280, 1440, 1680 and 1920 pixels, and
                    // preset 4 keeps the original size. For example, 4000×3000 with preset 0 gives
                    // 1280×960, while images already within the cap keep their size.
                    switch (importDialogContext.Size)
                    {
                        case 0://m1
                            if (sw > 1280)
                            {
                                targetWidth = 1280;
                                targetHeight = (int)(targetWidth / ratio);
                            }
                            else
                            {
                                targetWidth = sw;
                                targetHeight = sh;
                            }
                            break;
                        case 1://m3
                            if (sw > 1440)
                            {
                                targetWidth = 1440;
                                targetHeight = (int)(targetWidth / ratio);
                            }
                            else
                            {
                                targetWidth = sw;
                                targetHeight = sh;
                            }
                            break;
                        case 2://iPad
                            if (sw > 1680)
                            {
                                targetWidth = 1680;
                                targetHeight = (int)(targetWidth / ratio);
                            }
                            else
                            {
                                targetWidth = sw;
                                targetHeight = sh;
                            }
                            break;
                        case 3://HD
                            if (sw > 1920)
                            {
                                targetWidth = 1920;
                                targetHeight = (int)(targetWidth / ratio);
                            }
                            else
                            {
                                targetWidth = sw;
                                targetHeight = sh;
                            }
                            break;
                        case 4://Normal 
                            targetWidth = sw;
                            targetHeight = sh;
                            break;
                        default:
                            throw new Exception("Unknown size");
                    }
                }

                // Orientation 1 caps the height instead, with its own limits, e.g. 3000x4000 with
                // size 1 gives 1200x1600. Any other orientation keeps targetWidth at 1920 and targetHeight
                // at 0, so the resize below would run with a height of 0.
                if (vsi.Orientation == 1)
                {
                    // The ratio is height over width here, so dividing the capped height by it
                    // gives the matching width.
                    float ratio = (float)bitmapSource.Height / (float)bitmapSource.Width;
                    switch (importDialogContext.Size)
                    {
                        case 0://m1
                            if (sh > 1280)
                            {
                                targetHeight = 1280;
                                targetWidth = (int)(targetHeight / ratio);
                            }
                            else
                            {
                                targetWidth = sw;
                                targetHeight = sh;
                            }
                            break;
                        case 1://m3
                            if (sh > 1600)
                            {
                                targetHeight = 1600;
                                targetWidth = (int)(targetHeight / ratio);
                            }
                            else
                            {
                                targetWidth = sw;
                                targetHeight = sh;
                            }
                            break;
                        case 2://iPad
                            if (sh > 2256)
                            {
                                targetHeight = 2256;
                                targetWidth = (int)(targetHeight / ratio);
                            }
                            else
                            {
                                targetWidth = sw;
                                targetHeight = sh;
                            }
                            break;
                        case 3://HD
                            if (sh > 3008)
                            {
                                targetHeight = 3008;
                                targetWidth = (int)(targetHeight / ratio);
                            }
                            else
                            {
                                targetWidth = sw;
                                targetHeight = sh;
                            }
                            break;
                        case 4://Normal 
                            targetWidth = sw;
                            targetHeight = sh;
                            break;
                        default:
                            throw new Exception("Unknown size");
                    }
                }

                // Resampling happens only when a size preset actually changed a dimension.
                if (sh != targetHeight || sw != targetWidth)
                {
                    bitmapSource = ResizeImage(bitmapSource, targetWidth, targetHeight);
                }

                // Item type selects the orientation: 1 leaves the image as it is, 2, 4 and 8
                // rotate by 90, 180 and 270 degrees, and 17, 18, 20 and 24 mirror the image and
                // then apply the same rotations. Any other value from 1 upward leaves the image
                // unchanged with angle 0. The angle is also written to the image's Rotation below,
                // and hflip stays false in every case.
                bool hflip = false;
                short angle = 0;
                if (vsi.Type >= 1)
                {
                    switch (vsi.Type)
                    {
                        case 1:
                            angle = 0;
                            hflip = false;
                            break;
                        case 2:
                            bitmapSource = RotateImage(bitmapSource, 90);
                            angle = 90;
                            hflip = false;
                            break;
                        case 4:
                            bitmapSource = RotateImage(bitmapSource, 180);
                            angle = 180;
                            hflip = false;
                            break;
                        case 8:
                            bitmapSource = RotateImage(bitmapSource, 270);
                            angle = 270;
                            hflip = false;
                            break;
                        case 17:
                            bitmapSource = FlipYImage(bitmapSource);
                            angle = 0;
                            hflip = false;
                            break;
                        case 18:
                            bitmapSource = FlipYImage(bitmapSource);
                            bitmapSource = RotateImage(bitmapSource, 90);
                            angle = 90;
                            hflip = false;
                            break;
                        case 20:
                            bitmapSource = FlipYImage(bitmapSource);
                            bitmapSource = RotateImage(bitmapSource, 180);
                            angle = 180;
                            hflip = false;
                            break;
                        case 24:
                            bitmapSource = FlipYImage(bitmapSource);
                            bitmapSource = RotateImage(bitmapSource, 270);
                            angle = 270;
                            hflip = false;
                            break;
                    }
                }
                else
                {
                    angle = 0;
                    hflip = false;
                }

                // Width and height are read again because a 90 or 270 degree rotation swaps them.
                // The stride rounds each row up to whole bytes, so 1281 Rgb24 pixels give a stride
                // of 3843.
                sw = bitmapSource.PixelWidth;
                sh = bitmapSource.PixelHeight;
                int stride = ((bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel) + 7) / 8;
                int bufferSize = bitmapSource.PixelHeight * stride;
                byte[] imgbuf = new byte[bufferSize];
                // Same size as imgbuf so the grey path can write samples at the same offsets. For
                // colour images pbuf is pointed at a different buffer later, and greybuf stays
                // unused.
                byte[] greybuf = new byte[bufferSize];
                bitmapSource.CopyPixels(imgbuf, stride, 0);

                // At this point grey images are Gray16 (2 bytes per pixel) or Gray8 (1 byte per
                // pixel).
                int bytesPerPixel = bitmapSource.Format.BitsPerPixel / 8;
                short depth = 8;
                if (isGrey)
                {
                    // min and max start at opposite extremes so the first sample replaces both.
                    // Sixteen-bit samples are read little-endian, low byte first.
                    UInt16 max = UInt16.MinValue;
                    UInt16 min = UInt16.MaxValue;
                    if (bytesPerPixel > 1)
                    {
                        for (int y = 0; y < sh; y++)
                        {
                            int offset = stride * y;
                            for (int x = 0; x < sw; x++)
                            {
                                ushort val = (ushort)(imgbuf[offset + x * bytesPerPixel] | (imgbuf[offset + x * bytesPerPixel + 1] << 8));
                                if (val > max)
                                    max = val;
                                if (val < min)
                                    min = val;
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < sh; y++)
                        {
                            int offset = stride * y;
                            for (int x = 0; x < sw; x++)
                            {
                                byte val = imgbuf[offset + x];
                                if (val > max)
                                    max = val;
                                if (val < min)
                                    min = val;
                            }
                        }
                    }

                    // The bit length of the largest sample decides the shift, e.g. max 65535 has
                    // 16 bits, so samples are shifted right by 4 to fit the 12 bits declared
                    // below; a max of 4095 has 12 and is left unshifted.
                    int bits = 0;
                    while ((max >> bits) != 0)
                        bits++;
                    if (bytesPerPixel > 1)
                    {
                        int rightshift = 0;
                        if (bits > 12)
                        {
                            rightshift = bits - 12;
                            max >>= rightshift;
                            min >>= rightshift;
                        }

                        // Each row is written to the same offset it came from, so the image is not
                        // flipped. The loop direction does not change the result.
                        for (int y = sh - 1; y >= 0; y--)
                        {
                            int offset = stride * y;
                            for (int x = 0; x < sw; x++)
                            {
                                ushort val = (ushort)((ushort)(imgbuf[offset + x * bytesPerPixel] | (imgbuf[offset + x * bytesPerPixel + 1] << 8)) >> rightshift);
                                greybuf[offset + x * bytesPerPixel] = (byte)(val & 0xff);
                                greybuf[offset + x * bytesPerPixel + 1] = (byte)((val >> 8) & 0xff);
                            }
                        }
                        // The depth is declared as 12 bits even when no shift was needed because
                        // the largest sample already fit.
                        depth = 12;
                    }
                    else
                    {
                        // Eight-bit grey samples are copied across unchanged.
                        for (int y = sh - 1; y >= 0; y--)
                        {
                            int offset = stride * y;
                            for (int x = 0; x < sw; x++)
                            {
                                byte val = imgbuf[offset + x];
                                greybuf[offset + x] = val;
                            }
                        }
                        depth = 8;
                    }

                    // The window width is max - min; the window centre is placed
                    // halfway between min and max, e.g. min 100 and max 4000 give width 3900 and
                    // centre 2050.
                    int windowWidth = max - min;
                    // The window is set on the legacy image's LUT object, and UseLUT is turned
                    // off.
                    CDRImageLUT Lut = img.GetImageLUT();
                    Lut.WindowWidth = windowWidth;
                    Lut.WindowCenter = min + windowWidth / 2;
                    Lut.UseLUT = false;
                }

                DateTime acdate;
                // The acquisition date is either the one picked in the dialog, applied to every
                // image, or the file's own creation time.
                if (importDialogContext.IsCustomDate)
                {
                    acdate = importDialogContext.SelectedDate;
                }
                else
                {
                    acdate = imageInfo.CreationTime;
                }

                // These attributes assume a single-channel grey image. The 24-bit and 32-bit
                // branches below overwrite them for colour. For grey images, BitsAlloc is 16 or 8,
                // while BitsStored is the 12 or 8 chosen above.
                img.Number = (short)imgNumber;
                img.Rotation = angle;
                img.HorizontalFlip = hflip;
                img.SensorType = "Digital Camera";
                img.SensorMode = "Belvoto Kortimport";
                img.ImageSource = 0xA;
                DateTime now = DateTime.Now;
                img.ImageDate = now;
                img.AcqDate = acdate;
                img.ModifiedDate = now;
                img.Depth = depth;
                img.BitsAlloc = (short)bitmapSource.Format.BitsPerPixel;
                img.BitsStored = depth;
                img.HighBit = (short)(depth - 1);
                img.PixelRep = 0;
                img.SamplesPerPixel = 1;
                img.Photometric = PHOTOMETRIC_REPRESENTATION.PHOTO_REP_MONOCHROME2;
                // The EXIF date text and the user's comment are joined with no separator between
                // them.
                img.Comments = comments + importDialogContext.Comment;
                img.Compression = comp;

                Object pbuf = greybuf;

                // A Bgr24 source keeps swapped true and has its bytes reordered to R, G, B. For
                // example, stored bytes 10, 20, 30 become 30, 20, 10. Sources converted to Rgb24
                // above are already in that order.
                if (bitmapSource.Format.BitsPerPixel == 24)
                {
                    img.Depth = 24;
                    img.BitsAlloc = 8;
                    img.BitsStored = 8;
                    img.HighBit = 7;
                    img.Photometric = PHOTOMETRIC_REPRESENTATION.PHOTO_REP_RGB;
                    img.SamplesPerPixel = 3;
                    img.PlanarConfig = 0;
                    if (swapped)
                    {
                        for (int i = 0; i < bufferSize; i += 3)
                        {
                            byte r = imgbuf[i];
                            imgbuf[i] = imgbuf[i + 2];
                            imgbuf[i + 2] = r;
                        }
                    }
                    pbuf = imgbuf;
                }
                // Bgra32 stores blue, green, red, alpha. Writing c.B, c.G, c.R emits source bytes
                // 2, 1, 0 in that order, which are red, green and blue, so the result is packed
                // RGB with 3 bytes per pixel. Transparency is flattened onto black.
                if (bitmapSource.Format.BitsPerPixel == 32)
                {
                    img.Depth = 24;
                    img.BitsAlloc = 8;
                    img.BitsStored = 8;
                    img.HighBit = 7;
                    img.Photometric = PHOTOMETRIC_REPRESENTATION.PHOTO_REP_RGB;
                    img.SamplesPerPixel = 3;

                    List<byte> buffer = new List<byte>();

                    for (int i = 0; i < bufferSize; i += 4)
                    {
                        var B = imgbuf[i + 2];
                        var G = imgbuf[i + 1];
                        var R = imgbuf[i + 0];
                        System.Windows.Media.Color c = System.Windows.Media.Color.FromArgb(imgbuf[i + 3], R, G, B);
                        c = RemoveAlpha(c, Colors.Black);
                        buffer.Add(c.B);
                        buffer.Add(c.G);
                        buffer.Add(c.R);
                    }

                    // The new buffer has 3 bytes per pixel instead of 4, which is why the pixel
                    // call below declares 24 bits for this case.
                    pbuf = buffer.ToArray();
                }

                if (bitmapSource.Format.BitsPerPixel == 32)
                    img.PutPixelsSingleDim(sw, 24, ref pbuf);
                else
                    img.PutPixelsSingleDim(sw, (short)bitmapSource.Format.BitsPerPixel, ref pbuf);

                // A failed save is reported through the callback, and the stream is disposed on
                // the way out.
                try
                {
                    await onepixImage.UpdateAsync();
                }
                catch (Exception exc)
                {
                    finishedCallback(null, exc);
                    return;
                }

                bitmapSource = null;
            }

            // Called only after the using block has closed the file, so a later deletion of the
            // source file is not blocked by this stream.
            finishedCallback(onepixImage, null);
        }

        /// <summary>
        /// Returns a lazily transformed view of source. The angles passed from this class are all
        /// multiples of 90, which are the only rotations TransformedBitmap accepts.
        /// </summary>
        public static BitmapSource RotateImage(BitmapSource source, int angle)
        {
            var img = new System.Windows.Media.Imaging.TransformedBitmap(); //Creates a new Image 

            img.BeginInit();

            img.Source = source; //Any BitmapSource

            var transform = new RotateTransform(angle); //Angle you want to turn image
            img.Transform = transform;

            img.EndInit();
            return img;
        }

        /// <summary>
        /// Scales x by −1, so the image is mirrored left to right, not top to bottom.
        /// </summary>
        public static BitmapSource FlipYImage(BitmapSource source)
        {
            var img = new System.Windows.Media.Imaging.TransformedBitmap(); //Creates a new Image 

            img.BeginInit();

            img.Source = source; //Any BitmapSource

            var transform = new ScaleTransform(-1.0, 1.0, 0.0, 0.0);
            img.Transform = transform;

            img.EndInit();
            return img;
        }

        /// <summary>
        /// Scales y by −1, so the image is mirrored top to bottom.
        /// </summary>
        public static BitmapSource FlipXImage(BitmapSource source)
        {
            var img = new System.Windows.Media.Imaging.TransformedBitmap(); //Creates a new Image 

            img.BeginInit();

            img.Source = source; //Any BitmapSource

            var transform = new ScaleTransform(1.0, -1.0, 0.0, 0.0);
            img.Transform = transform;

            img.EndInit();
            return img;
        }

        /// <summary>
        /// Encodes the bitmap as PNG and writes it to a fixed path, replacing any existing file
        /// there.
        /// </summary>
        public static void SaveImageToFile(BitmapSource image)
        {
            using (var stream = new FileStream("C:\\Users\\user\\Documents\\save.jpg", FileMode.Create))
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// The scale factors come from the pixel sizes; for example, a width of 4000 resized to
        /// 1280 gives 0.32. If the transform produces a different pixel format, the result is
        /// converted back so the caller's format checks still hold.
        /// </summary>
        public static BitmapSource ResizeImage(BitmapSource source, int newWidth, int newHeight)
        {
            TransformedBitmap img = new TransformedBitmap();
            img.BeginInit();
            img.Source = source;


            var transform = new System.Windows.Media.ScaleTransform(newWidth / (double)source.PixelWidth, newHeight / (double)source.PixelHeight);
            img.Transform = transform;
            img.EndInit();

            if (img.Format != source.Format)
            {
                var converted = new FormatConvertedBitmap();
                converted.BeginInit();
                converted.Source = img;
                converted.DestinationFormat = source.Format;
                converted.EndInit();
                return converted;
            }
            else
            {
                return img;
            }
        }

        /// <summary>
        /// Blends foreground over an opaque background by its alpha. For example, alpha 128 and red
        /// 200 over black give red 200 × 0.502 ≈ 100. The casts truncate fractions, and an opaque
        /// colour is returned unchanged.
        /// </summary>
        public static System.Windows.Media.Color RemoveAlpha(System.Windows.Media.Color foreground, System.Windows.Media.Color background)
        {
            if (foreground.A == 255)
                return foreground;

            double a0 = foreground.A / 255.0;
            double a1 = 1 - a0;
            return System.Windows.Media.Color.FromArgb(
                255,
                (byte)((foreground.R * a0) + (background.R * a1)),
                (byte)((foreground.G * a0) + (background.G * a1)),
                (byte)((foreground.B * a0) + (background.B * a1)));
        }

        /// <summary>
        /// The plugin has no settings dialog; the returned task is already completed.
        /// </summary>
        public Task ShowSettingsDialog(IntPtr parentWindow)
        {
            return Task.Delay(0);
        }

        /// <summary>
        /// Leaves settingsObject unchanged.
        /// </summary>
        public void InitSettings(ref object settingsObject)
        {
        }
    } // end class

    /// <summary>
    /// Uppercases string values for display, and any other value, including null, shows as an empty
    /// string. ConvertBack throws, so the converter only suits bindings that go from source to
    /// target.
    /// </summary>
    public sealed class StringToUpConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string sval)
            {
                return sval.ToUpper();
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
} // end Plugin namespace
