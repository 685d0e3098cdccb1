using Dicom;
using DalviLio.Exceptions;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;

namespace DalviLio
{
	/// <summary>
	/// Wraps a legacy COM image object; every property reads and writes it directly, so nothing is
	/// cached here except the series wrapper.
	/// </summary>
	internal class OnepixImage : ICalmelinImage
	{
		private CDRDATALib.ICDRImage _cdrImage = null;

		private CDRImageProcessLib.CDRImageProcessor _imageProcessor;

		private static class NativeMethods
		{
			[DllImport("kernel32.dll", SetLastError = true)]
			public static extern IntPtr LoadLibrary(string dllToLoad);

			[DllImport("kernel32.dll")]
			public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

			[DllImport("kernel32.dll")]
			public static extern bool FreeLibrary(IntPtr hModule);
		}

		/// <summary>
		/// Height, Width and Depth come from the COM image; their setters are deliberately no-ops,
		/// so assigning them changes nothing.
		/// </summary>
		public int Height { get => _cdrImage.Height; set { } }

		public int Width { get => _cdrImage.Width; set { } }

		private ICalmelinSeries _series = null;
		public ICalmelinSeries Series
		{
			get 
			{
				// Re-wrapped on every read, so the cached field is overwritten with whatever the
				// COM image currently reports.
				_series = DalviLioFactory.Instance.WrapCDRSeries(_cdrImage.GetSeries(), false);
				return _series;
			}
			set
			{
				_series = value;
				// The update is started but not awaited, so the setter returns before the save
				// finishes and its failures are not seen here.
				DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(_series, true);
			}
		}

		public string UID { get => _cdrImage.UID; set => _cdrImage.UID = value; }

		/// <summary>
		/// The COM field is a short; values above 32767 wrap when cast.
		/// </summary>
		public int Number { get => _cdrImage.Number; set => _cdrImage.Number = (short)value; }

		public string AnatomicRegion { get => _cdrImage.AnatomicRegion; set => _cdrImage.AnatomicRegion = value; }

		public string AnatomicRegionModifier { get => _cdrImage.AnatomicRegionMod; set => _cdrImage.AnatomicRegionMod = value; }

		public string AnatomicStructure { get => _cdrImage.AnatomicStructure; set => _cdrImage.AnatomicStructure = value; }

		public string AnatomicStructureModifier { get => _cdrImage.AnatomicStructureMod; set => _cdrImage.AnatomicStructureMod = value; }

		public string Laterality { get => _cdrImage.Laterality; set => _cdrImage.Laterality = value; }

		public string Comments { get => _cdrImage.Comments; set => _cdrImage.Comments = value; }

		public bool HorizontalFlip { get => _cdrImage.HorizontalFlip; set => _cdrImage.HorizontalFlip = value; }

		public int Rotation { get => _cdrImage.Rotation; set => _cdrImage.Rotation = (short)value; }

		public System.Windows.Media.Imaging.BitmapSource Pixels { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		public int Depth { get => _cdrImage.Depth; set { } }

		public int NoteCount 
		{ 
			get 
			{
				// The richer interface exposes a count directly; the fallback has to fetch the
				// whole note list just to count it.
				if (_cdrImage is GartaNo.IOnepixImage onepixImage)
				{
					return onepixImage.NoteCount;
				}
				else
				{
					return _cdrImage.GetNoteList().Count;
				}
			} 
		}

		public ICalmelinChangeList ChangeList => DalviLioFactory.Instance.CreateOnepixChangeList(_cdrImage.GetChangeList());

		public ICalmelinNoteList NoteList => DalviLioFactory.Instance.CreateOnepixNoteList(_cdrImage.GetNoteList());

		public Dicom.DicomDataset Dataset 
		{
			get
			{
				try
				{
					// Reads the DICOM file behind the image on each access, so repeated reads
					// reopen the file.
					return DicomFile.Open(_cdrImage.ImageFileName).Dataset;
				}
				catch (Exception e)
				{
					throw new CalmelinImageLoadException("Could not load dataset.", e);
				}
			}
			set
			{
				try
				{
					var dicomFile = DicomFile.Open(_cdrImage.ImageFileName);
					// A null value leaves the file unchanged; otherwise the given elements are
					// copied over the existing dataset and the file is rewritten in place.
					if (value != null)
					{
						value.CopyTo(dicomFile.Dataset);
						dicomFile.Save(_cdrImage.ImageFileName);
					}
				}
				catch (Exception e)
				{
					throw new CalmelinImageUpdateException("Could not save dataset.", e);
				}
			}
		}

		public DateTime AcquisitionDate { get => _cdrImage.AcqDate; set => throw new NotSupportedException(); }

		public DateTime ImageDate { get => _cdrImage.ImageDate; set => throw new NotSupportedException(); }

		public bool IsLoaded => _cdrImage.IsLoaded();

		public string SourceUUID 
		{ 
			get
			{
				if (_cdrImage is GartaNo.IOnepixImage onepixImage)
				{
					return onepixImage.SourceUUID;
				}
				else
					throw new InvalidOperationException("SourceUUID not implemented");
			} 
			set
			{
				(_cdrImage as GartaNo.IOnepixImage).SourceUUID = value;
			}
		}

		public DicomCompressionType Compression
		{
			get
			{
				// The cast assumes both enums share numeric values.
				return (DicomCompressionType)(_cdrImage as CDRDATALib.ICDRImage2).Compression;
			}
			set
			{
				(_cdrImage as CDRDATALib.ICDRImage2).Compression = (CDRDATALib.DICOM_COMPRESSION)value;
			}
		}


		/// <summary>
		/// Passed by value to the native export function, so member order must match the native
		/// enum exactly; do not reorder or insert members.
		/// </summary>
		enum LEAD_COMPRESSION_TYPE
		{
			NO_COMPRESSION,         // uncompressed
			LEADTOOLS,              // Leadtools compression (Presentation Quality (PQ), def = 25:1 )
			LEAD_PQ1,               // LEAD Lossy Sequential (Presentation Quality) Type 1
			LEAD_PQ2,               // LEAD Lossy Sequential (Presentation Quality) Type 2
			LEAD_QFS,               // LEAD Lossy Sequential (Quality Fixed Size) method
			LEAD_QMS,               // LEAD Lossy Sequential (Quality Max Size) - PQ1  method
			LEAD_QS,                // LEAD Lossy Sequential (Quality) Type 1
			LEAD_SQS,               // LEAD Lossy Sequential (Predefined Size) method
			LEAD_SQT,               // LEAD Lossy Progressive (Progressive Quality) Type 1
			LEAD_MCQ,               // LEAD Lossy Hierarchial (Hierarchial / Max Compression Quality) type 1
			LEAD_MC,                // LEAD Lossy Hierarchial (Hierarchial / Max Compression Quality) type 2
			LT_JFIF,                // Jpeg default (Quality Type 2)
			LT_LEAD2JFIF,           // the DICOM Standard image compression with LeadTools tables
			LT_LEAD1JFIF,           // the DICOM Standard image compression with JPEG tables
			LT_JTIF,                // Jpeg default, with JTIF header
			LT_LEAD2JTIF,           // the DICOM Standard image compression with Leadtools tables, with JTIF header
			LT_LEAD1JTIF,           // the DICOM Standard image compression with JPEG tables, wtih JTIF header
			RLE,                    // Implicit Value Representation with Run-Length Encoding
			SCHICK,                 // Schick image MIG
			LT_GIF,                 // GIF
			LT_PCX,                 // PCX
			LT_TGA,                 // TGA
			LT_TIFF_FLAT,           // TIFF uncompressed
			LT_TIFF_RLE,            // run length encoding
			LT_TIFF_LZW,            // LzW encoding
			LEAD_LOSSLESS,
			LT_EPS,                 // encapsulated posscript
			LT_BMP,                 // BMP
			LT_WPG                  // WordPerfect Graphics
		}

		/// <summary>
		/// Must match the native export signature: cdecl, a wide-string file name and the image
		/// passed as IDispatch.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate int do_export_file_fp(
		[In(), MarshalAs(UnmanagedType.LPWStr)]
		string export_fname, [In(), MarshalAs(UnmanagedType.IDispatch)] object cdrimage, LEAD_COMPRESSION_TYPE type);


		/// <summary>
		/// The library is loaded and freed on every export but a DICOM one. The relative path is
		/// resolved against the DLL search path, so it depends on the working directory. Errors are
		/// collected inside the task and thrown after it completes.
		/// </summary>
		public async Task ExportAsync(string path, ImageExportType type)
		{
			CalmelinImageExportException exportException = null;
			await Task.Run(() =>
			{
				// DICOM export goes through the COM image itself and needs no native library.
				if (type == ImageExportType.Dicom)
				{
					if (_cdrImage.ExportDicomImage(path) == false)
					{
						exportException = new CalmelinImageExportException($"Unable to export DICOM file '{path}'");
					}
					return;
				}
				var module = NativeMethods.LoadLibrary(@"lib\imageio.dll");
				if (IntPtr.Zero != module)
				{
					var fnptr = NativeMethods.GetProcAddress(module, "do_export_file");
					if (IntPtr.Zero != fnptr)
					{
						do_export_file_fp do_export_file = (do_export_file_fp)Marshal.GetDelegateForFunctionPointer(fnptr, typeof(do_export_file_fp));
						switch (type)
						{
							case ImageExportType.Jpeg:
								int err = do_export_file(path, _cdrImage, LEAD_COMPRESSION_TYPE.LT_JFIF);
								// The native function returns 0 on success; any other value is
								// reported as the error code.
								if(err != 0)
								{
									exportException = new CalmelinImageExportException($"Unable to export Jpeg file '{path}' (error:{err})");
								}
								break;
							case ImageExportType.TiffFlat:
								err = do_export_file(path, _cdrImage, LEAD_COMPRESSION_TYPE.LT_TIFF_FLAT);
								if (err != 0)
								{
									exportException = new CalmelinImageExportException($"Unable to export Tiff Flat file '{path}' (error:{err})");
								}
								break;
							case ImageExportType.TiffRLE:
								err = do_export_file(path, _cdrImage, LEAD_COMPRESSION_TYPE.LT_TIFF_RLE);
								if (err != 0)
								{
									exportException = new CalmelinImageExportException($"Unable to export Tiff RLE file '{path}' (error:{err})");
								}
								break;
							case ImageExportType.TiffLZW:
								err = do_export_file(path, _cdrImage, LEAD_COMPRESSION_TYPE.LT_TIFF_LZW);
								if (err != 0)
								{
									exportException = new CalmelinImageExportException($"Unable to export Tiff file '{path}' (error:{err})");
								}
								break;
							case ImageExportType.Bmp:
								err = do_export_file(path, _cdrImage, LEAD_COMPRESSION_TYPE.LT_BMP);
								if (err != 0)
								{
									exportException = new CalmelinImageExportException($"Unable to export Bmp file '{path}' (error:{err})");
								}
								break;
							default:
								exportException = new CalmelinImageExportException($"Unknown export type: '{type}'");
								break;
						}
					}
					else
                    {
						exportException = new CalmelinImageExportException($"Cannot find function 'do_export_file' in 'imageio.dll'");
                    }
					// Freed only after the delegate has finished being used; freeing earlier would
					// leave it pointing into unloaded code.
					NativeMethods.FreeLibrary(module);
				}
				else
				{
					exportException = new CalmelinImageExportException($"Unable to load 'imageio.dll' ({Marshal.GetLastWin32Error()})");
				}
			});
			if (exportException != null)
				throw exportException;
		}


		public async Task LoadImageDataAsync()
		{
			await Task.Run(() =>
			{
				try
				{
					if (this._cdrImage.LoadImageData() == false)
					{
						throw new CalmelinImageLoadException($"LoadImageData() failed for image with UID: '{_cdrImage.UID}'");
					}
				}
				catch (Exception e)
				{
					// This catch also wraps the exception thrown just above, so a false return is
					// reported with its message appended.
					throw new CalmelinImageLoadException($"LoadImageData() failed for image with UID: '{_cdrImage.UID}', {e.Message}");
				}
			});
		}

		/// <summary>
		/// Replaces the stored thumbnail with the bitmap encoded as JPEG at the given quality,
		/// which JpegBitmapEncoder takes as 1 to 100. Width and height are truncated to integers.
		/// </summary>
		public void SaveThumbnail(BitmapSource bitmapSource, int quality)
		{
			var image3 = this._cdrImage as CDRDATALib.ICDRImage3;
			var thumb = image3.GetImageThumb();
			var newthumb = new CDRDATALib.CDRImageThumb();
			newthumb.Width = (int)bitmapSource.Width;
			newthumb.Height = (int)bitmapSource.Height;
			newthumb.Depth = 24;
			newthumb.Format = "jpeg";
			JpegBitmapEncoder encoder = new JpegBitmapEncoder();
			encoder.QualityLevel = quality;
			using (MemoryStream outStream = new MemoryStream())
			{
				encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
				encoder.Save(outStream);
				newthumb.ThumbnailData = outStream.ToArray();
				outStream.Close();
			}
			// The new data is copied into the image's existing thumb object, since saving writes
			// that object rather than a new one.
			thumb.CopyFrom(newthumb);
			image3.SaveImageThumb();
		}

		/// <summary>
		/// note: this is a hack to create a BitmapSource that will be scaled with a nice filter
		/// if you ask the Bitmap to be transformed to a smaller Size, the .NET runtime will use
		/// the most simple algorithm to scale down the image. This function here will bake a scaling
		/// ScaleTransform into the image, and use a RenderTargetBitmap to scale the image down with
		/// the algorithm set with scalingMode
		/// </summary>
		/// <param name="bitmapSource">The image to scale</param>
		/// <param name="scaleToMaxWidth">The target width</param>
		/// <param name="scaleToMaxHeight">The target height</param>
		/// <param name="scalingMode">Which algorithm to use for downscaling</param>
		/// <returns>Bitmap scaled to fit in <paramref name="scaleToMaxWidth"/> x <paramref name="scaleToMaxHeight"/></returns>
		private BitmapSource RescaleBitmapSource(BitmapSource bitmapSource, double scaleToMaxWidth, double scaleToMaxHeight, BitmapScalingMode scalingMode)
		{
			// A zero bound means no scaling. Images that already fit are returned unchanged, so
			// this only ever shrinks.
			if (scaleToMaxWidth == 0 || scaleToMaxHeight == 0 || (scaleToMaxWidth >= bitmapSource.Width && scaleToMaxHeight >= bitmapSource.Height))
				return bitmapSource;
			var drawingGroup = new DrawingGroup();
			RenderOptions.SetBitmapScalingMode(drawingGroup, scalingMode);
			// The smaller ratio keeps the aspect ratio. For example, 2000x1000 into 500x500 gives
			// min(0.25, 0.5) = 0.25, so the result is 500x250.
			var scale = Math.Min(scaleToMaxWidth / bitmapSource.Width, scaleToMaxHeight / bitmapSource.Height);
			var transformedSize = new System.Windows.Rect(0, 0, bitmapSource.Width * scale, bitmapSource.Height * scale);
			drawingGroup.Children.Add(new ImageDrawing(bitmapSource, transformedSize));
			var drawingVisual = new DrawingVisual();
			var drawingContext = drawingVisual.RenderOpen();
			drawingContext.DrawDrawing(drawingGroup);
			drawingContext.Close();
			// The size is truncated to whole pixels. At 96 DPI, device pixels equal WPF units.
			var scaledBitmap = new RenderTargetBitmap((int)transformedSize.Width, (int)transformedSize.Height, 96, 96, PixelFormats.Default);
			scaledBitmap.Render(drawingVisual);
			return BitmapFrame.Create(scaledBitmap);
		}

		/// <summary>
		/// Reports its result through the callback rather than a return value. The bool argument is
		/// true when the thumbnail was used. Some failures go to the callback and others are
		/// thrown, so callers must handle both.
		/// </summary>
		public void GetDisplayImage(ImageDisplayType type, bool useThumbs, Action<BitmapSource, BitmapSource, bool, Exception> callback, double scaleToMaxWidth, double scaleToMaxHeight, BitmapScalingMode scalingMode)
		{
			var image3 = this._cdrImage as CDRDATALib.ICDRImage3;
			BitmapSource img = null;
			BitmapSource orig = null;

			// check if thumbnails can be used - special case for internal viewer, when thumbnails it doesn't need full pixeldata
			CDRDATALib.ICDRImageThumb thumb = null;
			if (useThumbs && image3.LoadImageThumb())
			{
				thumb = image3.GetImageThumb();
			}

			if (thumb != null && thumb.IsValid())
			{
				// Only JPEG thumbnails are decoded; any other format is reported as a load failure
				// instead of falling back to the full image.
				using (MemoryStream thumbStream = new MemoryStream((byte[])thumb.ThumbnailData))
				{
					string thumbFormat = thumb.Format;
					if ("jpeg".Equals(thumbFormat))
					{
						JpegBitmapDecoder decoder = new JpegBitmapDecoder(thumbStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
						orig = decoder.Frames[0];
						img = RescaleBitmapSource(orig, scaleToMaxWidth, scaleToMaxHeight, scalingMode);
					}
					else
					{
						callback(null, null, false, new CalmelinImageLoadException($"Thumbnail loading failed"));
						return;
					}
					// Frozen so the bitmaps can be handed to another thread, such as the UI
					// thread.
					orig.Freeze();
					img.Freeze();
					callback(img, orig, true, null);
					return;
				}
			}

			// load imagedata if missing
			if (image3.IsLoaded() == false)
			{
				try
				{
					if (!image3.LoadImageData())
					{
						throw new CalmelinImageLoadException("LoadImageData() failed");
					}
				}
				catch (Exception e)
				{
					throw new CalmelinImageLoadException($"LoadImageData() failed for image with UID: '{image3.UID}', {e.Message}");
				}
			}

			if (image3.ImageSize <= 0)
			{
				throw new CalmelinImageLoadException($"Imagesize == 0 for '{image3.ImageFileName}'");
			}

			var changelist = _cdrImage.GetChangeList();
			// Processing runs on a copy, so the enhancement never changes the stored image.
			var copy = new CDRDATALib.CDRDataFactory().CreateUnassignedImage();
			copy.CopyFrom(image3, 0);
			if (type == ImageDisplayType.Enhanced)
			{
				_imageProcessor.ProcessImage(copy, true);
			}
			else if (type == ImageDisplayType.Original)
			{
				_imageProcessor.ProcessImage(copy, false);
			}
			else
			{
				throw new CalmelinImageLoadException($"Unknown ImageDisplayType: {type}");
			}
			int pixelsPerRow = 0;
			short bitDepth = 0;
			PixelFormat format;
			// Depths of 12, 14 and 16 bits are all shown as Gray16, so their values are not
			// rescaled to the 16-bit range.
			switch (copy.Depth)
			{
				case 8:
					format = PixelFormats.Gray8;
					break;
				case 12:
				case 14:
				case 16:
					format = PixelFormats.Gray16;
					break;
				case 24:
					format = PixelFormats.Rgb24;
					break;
				default:
					callback(null, null, false, new CalmelinImageLoadException($"Unknown image depth: {copy.Depth}"));
					return;
			}
			byte[] imagedata = copy.GetPixelsSingleDim(out pixelsPerRow, out bitDepth);
			if (imagedata != null)
			{
				int height = copy.Height;
				double horizontalResolution = 96.0;
				double verticalResolution = 96.0;

				int width = pixelsPerRow;
				// pixelsPerRow is used as the row width. Bytes per pixel are rounded up: Gray16 gives
				// 2, so a 1000-pixel row has a stride of 2000.
				int stride = ((format.BitsPerPixel + 7) / 8) * pixelsPerRow;

				orig = BitmapSource.Create(width, height, horizontalResolution, verticalResolution, format, null, imagedata, stride);
				img = RescaleBitmapSource(orig, scaleToMaxWidth, scaleToMaxHeight, scalingMode);
			}
			else
			{
				callback(null, null, false, new CalmelinImageLoadException($"GetPixelsSingleDim() failed for image with UID: '{image3.UID}'"));
				return;
			}
			orig.Freeze();
			img.Freeze();
			callback(img, orig, false, null);
		}

		public async Task UpdateAsync()
		{
			await DalviLioFactory.Instance.UpdateStrategy.UpdateAsync(this);
		}

		public object GetLegacyObject()
		{
			return _cdrImage;
		}

		internal OnepixImage()
		{
		}

		/// <summary>
		/// Only this constructor creates the image processor; the parameterless one leaves both
		/// fields null.
		/// </summary>
		internal OnepixImage(CDRDATALib.ICDRImage cdrImage)
		{
			_imageProcessor = new CDRImageProcessLib.CDRImageProcessor();
			_cdrImage = cdrImage;
		}

		public async Task DeleteAsync(bool recurse = false, bool purge = false)
		{
			await DalviLioFactory.Instance.UpdateStrategy.DeleteAsync(this, recurse, purge);
		}
	}
}
