/*
 * Loads an image file from disk into a caller-supplied CDRDATALib image and turns it to suit the
 * view it is placed in. The file is first rotated 90 degrees and saved over itself as TIFF. It is
 * then decoded again with WPF, and its first frame is rotated, mirrored and flipped according to
 * the view-set item's type and orientation. The pixels are either inverted into a grayscale buffer
 * or, for 24-bit frames, kept as RGB. They are written into a fresh image from the library's
 * factory, which is then copied into the caller's image, and each step is logged through
 * CaltetixAcquisitionModule.WriteLog.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using CDRDATALib;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
namespace ZenriVio
{
    /// <summary>
    /// Holds no state: each call to AddImageToOnepix works only on its arguments and the file at
    /// imagePath.
    /// </summary>
    class AddImage
    {
        /// <summary>
        /// Both COM arguments must support the interfaces cast to below, or the method throws
        /// before touching the file. imagePath must name a file that can be read and written, since
        /// it is rewritten in place. An exception from any later step leaves the file already
        /// rotated and the caller's image unchanged.
        /// </summary>
        public void AddImageToOnepix([In, MarshalAs(UnmanagedType.IDispatch)]object pImage, [In, MarshalAs(UnmanagedType.IDispatch)]object pViewSetItem, string imagePath)
        {
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] imagePath: " + imagePath);

            // An as cast yields null instead of throwing, and the check below turns a failure of
            // either argument into one exception.
            CDRDATALib.ICDRImage2 image = pImage as CDRDATALib.ICDRImage2;
            CDRDATALib.ICDRViewSetItem viewSetItem = pViewSetItem as CDRDATALib.ICDRViewSetItem;
            
            if (image == null || viewSetItem == null)
            {
                CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] error: null queryInterface");
                throw (new Exception("QueryInterface error"));
            }
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] QueryInterface");

            // Creates the library's data factory by COM activation from its class GUID. The
            // unassigned image it returns is the scratch image that is filled below and copied
            // into the caller's image at the end.
            CDRDataFactory factory = (CDRDataFactory)Activator.CreateInstance(System.Type.GetTypeFromCLSID(new Guid("169591B7-5A92-11D5-81EA-00B0D0403E92")));
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] Factory");
            CDRDATALib.ICDRImage2 tempImage = factory.CreateUnassignedImage() as CDRDATALib.ICDRImage2;
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] CreateUnassigned");
            if (tempImage == null)
            {
                CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] AcquireImage invalid unassigned image from factory");
                throw new Exception("Invalid anassigned image from factory");
            }
            tempImage.Clear();
            
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] AcquireNewImage");

            //Rotate파일만 덮어씌우기
            // Read through a copy in memory, so that the file is not held open while it is saved
            // over.
            using (Image fileImage = Image.FromStream(new MemoryStream(File.ReadAllBytes(imagePath))))
            {
                // This 90-degree turn is stored on disk, so each call on the same path turns the
                // file a further 90 degrees before the view-specific transforms below are applied.
                fileImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                fileImage.Save(imagePath, ImageFormat.Tiff);
            }

            // With BitmapCacheOption.OnLoad the decoder reads the frames when it is created, so the
            // stream is closed right after and the file is not left open.
            FileStream stream = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] Read");
            TiffBitmapDecoder decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            stream.Close();
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] Decode");
            // Only the first frame is used; any further pages in the TIFF are ignored.
            BitmapSource bitmapSource = decoder.Frames[0];
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] oneframe");
            // The switch below sets these three values from the item's type and orientation. A
            // type that is not listed keeps angle 0 and both flags false, so only the
            // unconditional transforms below apply.
            bool haveToFlip = false;
            bool haveToMirrorFlip = false;
            int rotationAngle = 0;
            switch ((CDRDatatypeEnum)viewSetItem.Type)
            {
                case CDRDatatypeEnum.CDR_BITEWINGS_RIGHT:
                    if (viewSetItem.Orientation == (int)CDROrientationEnum.CDR_RIGHT)
                    {
                        rotationAngle = 270;
                        haveToFlip = true;
                    }
                    break;
                case CDRDatatypeEnum.CDR_OCCLUSAL_LOWERARCH:
                    if (viewSetItem.Orientation == (int)CDROrientationEnum.CDR_RIGHT)
                    {
                        rotationAngle = 90;
                        haveToFlip = true;
                    }
                    break;
                case CDRDatatypeEnum.CDR_CEPH_LATERAL_RIGHT:
                    if (viewSetItem.Orientation == (int)CDROrientationEnum.CDR_RIGHT)
                    {
                        rotationAngle = 270;
                        haveToFlip = true;
                    }
                    else
                    {
                        rotationAngle = 180;
                        haveToFlip = true;
                    }
                    break;
                // For CDR_CEPH_PA the vertical flip is set whatever the orientation; a right
                // orientation adds only the 270-degree turn.
                case CDRDatatypeEnum.CDR_CEPH_PA:
                    if (viewSetItem.Orientation == (int)CDROrientationEnum.CDR_RIGHT)
                    {
                        rotationAngle = 270;
                        haveToFlip = true;
                    }
                    haveToFlip = true;
                    break;
                case CDRDatatypeEnum.CDR_CEPH_AP:
                    rotationAngle = 180;
                    haveToFlip = true;
                    break;
                case CDRDatatypeEnum.CDR_CEPH_LATERAL_LEFT:
                    rotationAngle = 180;
                    haveToMirrorFlip = true;
                    break;
                case CDRDatatypeEnum.CDR_VIEW_REF_PA:
                    haveToFlip = true;
                    break;
                case CDRDatatypeEnum.CDR_VIEW_REF_AP:
                    haveToMirrorFlip = true;
                    break;
            }
            // An angle of 0 still wraps the frame but leaves its pixels as they are. Angles of 90
            // and 270 swap PixelWidth and PixelHeight, and the sizes read below pick that up.
            TransformedBitmap rotated = new TransformedBitmap();
            rotated.BeginInit();
            rotated.Source = bitmapSource;
            RotateTransform rotateTransform = new RotateTransform(rotationAngle);
            rotated.Transform = rotateTransform;
            rotated.EndInit();
            bitmapSource = rotated;

            // The horizontal mirror is applied on every path, and the second mirror under
            // haveToMirrorFlip undoes it. For example, CDR_CEPH_LATERAL_LEFT ends as a plain
            // 180-degree turn with no mirror.
            TransformedBitmap mirrored = new TransformedBitmap();
            mirrored.BeginInit();
            mirrored.Source = bitmapSource;
            ScaleTransform mirrorTransform = new ScaleTransform(-1, 1, 0, 0);
            mirrored.Transform = mirrorTransform;
            mirrored.EndInit();
            bitmapSource = mirrored;
            if (haveToMirrorFlip)
            {
                TransformedBitmap mirroredBack = new TransformedBitmap();
                mirroredBack.BeginInit();
                mirroredBack.Source = bitmapSource;
                ScaleTransform mirrorBackTransform = new ScaleTransform(-1, 1, 0, 0);
                mirroredBack.Transform = mirrorBackTransform;
                mirroredBack.EndInit();
                bitmapSource = mirroredBack;
            }
            if (haveToFlip)
            {
                TransformedBitmap flipped = new TransformedBitmap();
                flipped.BeginInit();
                flipped.Source = bitmapSource;
                // A scale of -1 on Y turns the image upside down about its top edge.
                ScaleTransform flipTransform = new ScaleTransform(1, -1, 0, 0);
                flipped.Transform = flipTransform;
                flipped.EndInit();
                bitmapSource = flipped;
            }

            int width = bitmapSource.PixelWidth;
            int height = bitmapSource.PixelHeight;
            // Rows are packed with no padding to four bytes, and stride is the row size rounded up
            // to whole bytes. For example, 1000 pixels at 16 bits give (16000 + 7) / 8 = 2000
            // bytes.
            int stride = (bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel + 7) / 8;
            int bytesNumber = bitmapSource.PixelHeight * stride;
            byte[] pixels = new byte[bytesNumber];
            byte[] invertedPixels = new byte[bytesNumber];

            bitmapSource.CopyPixels(pixels, stride, 0);
            tempImage.Width = width;
            tempImage.Height = height;
#region monochrome
            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] Convert to monochrome");
            // Integer division gives 2 for 16-bit frames, 1 for 8-bit and 3 for 24-bit. Any value
            // above 1 takes the two-byte path, which reads the first two bytes of each pixel as a
            // little-endian value.
            int bytesPerPixel = bitmapSource.Format.BitsPerPixel / 8;
            // Only maxVal feeds the inversion mask below.
            ushort maxVal = 0;
            ushort minVal = ushort.MaxValue;
            if (bytesPerPixel > 1)
            {
                for (int i = 0; i < height; i++)
                {
                    int idx = stride * i;
                    for (int j = 0; j < width; j++)
                    {
                        ushort val = (ushort)(pixels[idx + j * bytesPerPixel] | pixels[idx + j * bytesPerPixel + 1] << 8);
                        if (val > maxVal)
                        {
                            maxVal = val;
                        }
                        else if (val < minVal)
                        {
                            minVal = val;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < height; i++)
                {
                    int idx = stride * i;
                    for (int j = 0; j < width; j++)
                    {
                        byte val = pixels[idx + j];
                        if (val > maxVal)
                        {
                            maxVal = val;
                        }
                        else if (val < minVal)
                        {
                            minVal = val;
                        }
                    }
                }
            }
            short bitsStored = 8;

            // The smallest all-ones mask that holds the brightest raw value, e.g. maxVal 3000 or
            // 2100 gives log2 12 and a mask of 4095, so no sample exceeds the mask.
            int log2 = (int)Math.Ceiling(Math.Log(maxVal + 1) / Math.Log(2));
            // If every sample is 0, log2 is 0 and so is the mask. For 8-bit frames the mask is at
            // most 255; for example, maxVal 100 gives 7 bits and a mask of 127, so a sample of 100
            // inverts to 27.
            ushort maxIntensityOneBits = (ushort)((1 << log2) - 1);
            if (bytesPerPixel > 1)
            {
                // Rows are visited from last to first, but each pass writes only its own row, so
                // the order does not change the result.
                for (int i = height - 1; i >= 0; i--)
                {
                    int idx = stride * i;
                    for (int j = 0; j < width; j++)
                    {
                        // Inverts each 16-bit sample against that mask, then shifts right by 4,
                        // e.g. mask 4095 and raw 1000 give 3095 >> 4 = 193.
                        ushort val = (ushort)((ushort)(maxIntensityOneBits - ((ushort)(pixels[idx + j * bytesPerPixel] | pixels[idx + j * bytesPerPixel + 1] << 8))) >> 4);
                        // The result is written back low byte first, the same order in which it
                        // was read.
                        invertedPixels[idx + j * bytesPerPixel] = (byte)(val & 255);
                        invertedPixels[idx + j * bytesPerPixel + 1] = (byte)((val >> 8) & 255);
                    }
                }
                // Samples stay in their two-byte slots, so BitsAlloc below keeps the frame's bit
                // count while BitsStored and HighBit become 12 and 11.
                bitsStored = 12;
            }
            else
            {
                for (int i = height - 1; i >= 0; i--)
                {
                    int idx = stride * i;
                    for (int j = 0; j < width; j++)
                    {
                        // An 8-bit sample is inverted against the mask.
                        byte val = (byte)(maxIntensityOneBits - pixels[idx + j]);
                        invertedPixels[idx + j] = val;
                    }
                }
                bitsStored = 8;
            }

#endregion monochrome

            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix] Set propeties of tempImage");
            // Comments holds the file name without its folder, and both dates are the time of this
            // call.
            tempImage.Comments = Path.GetFileName(imagePath);
            tempImage.ImageDate = DateTime.Now;
            tempImage.AcqDate = DateTime.Now;
            tempImage.Width = width;
            tempImage.Height = height;
            tempImage.Depth = bitsStored;
            tempImage.BitsAlloc = (short)bitmapSource.Format.BitsPerPixel;
            tempImage.BitsStored = bitsStored;
            tempImage.HighBit = (short)(bitsStored - 1);
            tempImage.PixelRep = 0;
            tempImage.SamplesPerPixel = 1;
            // MONOCHROME1 is the photometric interpretation in which the lowest sample value is
            // shown brightest.
            tempImage.Photometric = CDRDATALib.PHOTOMETRIC_REPRESENTATION.PHOTO_REP_MONOCHROME1;
            tempImage.ClassUID = "1.2.840.10008.5.1.4.1.1.1.3";
            object pixelArray = invertedPixels;
            // A 24-bit frame bypasses the inverted buffer: its raw pixels go in as three 8-bit
            // samples per pixel, overriding the grayscale fields set above.
            if (bitmapSource.Format.BitsPerPixel == 24)
            {
                CaltetixAcquisitionModule.WriteLog("[AcquireImage] bitsper pixel 24");
                tempImage.BitsAlloc = 8;
                tempImage.BitsStored = 8;
                tempImage.Depth = 8;
                tempImage.HighBit = 7;
                tempImage.Photometric = PHOTOMETRIC_REPRESENTATION.PHOTO_REP_RGB;
                tempImage.SamplesPerPixel = 3;
                // Swaps the first and third byte of each pixel, so a Bgr24 triple B,G,R becomes
                // R,G,B. Stepping straight through bytesNumber works because the rows carry no
                // padding.
                for (int i = 0; i < bytesNumber; i = i + 3)
                {
                    byte temp = pixels[i];
                    pixels[i] = pixels[i + 2];
                    pixels[i + 2] = temp;
                }
                pixelArray = pixels;
            }
            // The byte array is passed as an object by reference, as this call's signature
            // requires. Width and the frame's bits per pixel tell the image how to lay the bytes
            // out.
            tempImage.PutPixelsSingleDim(width, (short)bitmapSource.Format.BitsPerPixel, ref pixelArray);

            // Only here is the caller's image changed, when the filled scratch image is copied
            // into it.
            image.CopyFrom(tempImage, 0);

            CaltetixAcquisitionModule.WriteLog("[AddImageToOnepix]AcquireImage");
        }
    }
}
