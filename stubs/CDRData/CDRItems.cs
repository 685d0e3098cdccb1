// Stand-in for the small coclasses of the imaging store's COM servers (CDR Data, CDRDATALib:
// CDRChangeItem, CDRChangeList, CDRNoteItem, CDRNoteList, CDRImageThumb, CDRImageLUT; and
// CDRImageProcessLib: CDRImageProcessor). The change and note lists of an image are counted from 0
// and are saved with the image; the thumbnail is saved by SaveImageThumb. The processor re-applies
// an image's change list to its pixels: the operations that need no parameters (positive, flips,
// rotations); the others keep the pixels as they are.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CDRDATALib
{
    public class CDRChangeItem : ICDRChangeItem
    {
        public string ChangeUID { get; set; } = "";

        public DateTime ChangeDate { get; set; }

        public short ChangeOp { get; set; }

        internal CDRChangeItem Copy()
        {
            return (CDRChangeItem)MemberwiseClone();
        }
    }

    // The members that the change list and the note list share.
    public class CDRItemList<TItem>
    {
        protected List<TItem> _items = new List<TItem>();

        public TItem this[int Index]
        {
            get { return _items[Index]; }
            set { _items[Index] = value; }
        }

        public int Count => _items.Count;

        public void Add(TItem pItem)
        {
            _items.Add(pItem);
        }

        public void Remove(int Index)
        {
            _items.RemoveAt(Index);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class CDRChangeList : CDRItemList<ICDRChangeItem>, ICDRChangeList
    {
        internal CDRChangeList Copy()
        {
            return new CDRChangeList { _items = _items.Select(i => (ICDRChangeItem)((CDRChangeItem)i).Copy()).ToList() };
        }
    }

    public class CDRNoteItem : ICDRNoteItem
    {
        public DateTime NoteDate { get; set; }

        public string NoteText { get; set; } = "";

        public string UserName { get; set; } = "";

        public short XCoord { get; set; }

        public short YCoord { get; set; }

        internal CDRNoteItem Copy()
        {
            return (CDRNoteItem)MemberwiseClone();
        }
    }

    public class CDRNoteList : CDRItemList<ICDRNoteItem>, ICDRNoteList
    {
        internal CDRNoteList Copy()
        {
            return new CDRNoteList { _items = _items.Select(i => (ICDRNoteItem)((CDRNoteItem)i).Copy()).ToList() };
        }
    }

    public class CDRImageThumb : ICDRImageThumb
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public int Depth { get; set; }

        public string Format { get; set; } = "";

        public object ThumbnailData { get; set; }

        public bool IsValid()
        {
            return ThumbnailData is byte[] data && data.Length > 0;
        }

        public void CopyFrom(ICDRImageThumb pThumb)
        {
            Width = pThumb.Width;
            Height = pThumb.Height;
            Depth = pThumb.Depth;
            Format = pThumb.Format;
            ThumbnailData = (pThumb.ThumbnailData as byte[])?.Clone();
        }

        internal CDRImageThumb Copy()
        {
            var copy = new CDRImageThumb();
            copy.CopyFrom(this);
            return copy;
        }
    }

    // The class behind the CDRImageLUT coclass interface of Interop.
    public class CDRImageLUTClass : CDRImageLUT
    {
        public bool UseLUT { get; set; }

        public int WindowCenter { get; set; }

        public int WindowWidth { get; set; }

        internal CDRImageLUTClass Copy()
        {
            return (CDRImageLUTClass)MemberwiseClone();
        }
    }
}

namespace CDRImageProcessLib
{
    using CDRDATALib;

    public class CDRImageProcessor : ICDRImageProcessorGeneric
    {
        // Operations of the change list (CDR_PROCESS_OP in DalviLio's CDRImageData.cs).
        private const short PositiveOp = 11;
        private const short FlipLeftRightOp = 21;
        private const short FlipUpDownOp = 22;
        private const short Rotate180Op = 23;
        private const short Rotate270Op = 24;
        private const short Rotate90Op = 25;

        public void ProcessImage(object pCDRImage, bool applyChangeList)
        {
            var image = (CDRImage)pCDRImage;
            if (!applyChangeList || !image.LoadImageData())
            {
                return;
            }
            foreach (ICDRChangeItem change in image.GetChangeList())
            {
                switch (change.ChangeOp)
                {
                    case PositiveOp:
                        Invert(image);
                        break;
                    case FlipLeftRightOp:
                        Remap(image, false, (x, y, w, h) => (w - 1 - x, y));
                        break;
                    case FlipUpDownOp:
                        Remap(image, false, (x, y, w, h) => (x, h - 1 - y));
                        break;
                    case Rotate180Op:
                        Remap(image, false, (x, y, w, h) => (w - 1 - x, h - 1 - y));
                        break;
                    case Rotate90Op:
                        Remap(image, true, (x, y, w, h) => (y, h - 1 - x));
                        break;
                    case Rotate270Op:
                        Remap(image, true, (x, y, w, h) => (w - 1 - y, x));
                        break;
                }
            }
        }

        // Samples of 8 bits turn against 255, samples of 16 bits against the largest value of the
        // image's depth.
        private static void Invert(CDRImage image)
        {
            var pixels = image._pixels;
            if (image._pixelBits == 16)
            {
                int max = (1 << (image.Depth > 0 && image.Depth <= 16 ? image.Depth : 16)) - 1;
                for (int i = 0; i + 1 < pixels.Length; i += 2)
                {
                    int value = Math.Max(0, max - BitConverter.ToUInt16(pixels, i));
                    pixels[i] = (byte)value;
                    pixels[i + 1] = (byte)(value >> 8);
                }
            }
            else
            {
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = (byte)(255 - pixels[i]);
                }
            }
        }

        // Builds the new pixels: the pixel at (x, y) comes from source(x, y, old width, old height).
        // A rotation by 90 or 270 degrees swaps width and height.
        private static void Remap(CDRImage image, bool swap, Func<int, int, int, int, (int X, int Y)> source)
        {
            int width = image.Width, height = image.Height, bytes = (image._pixelBits + 7) / 8;
            int newWidth = swap ? height : width, newHeight = swap ? width : height;
            var pixels = new byte[image._pixels.Length];
            for (int y = 0; y < newHeight; y++)
            {
                for (int x = 0; x < newWidth; x++)
                {
                    var (sx, sy) = source(x, y, width, height);
                    Buffer.BlockCopy(image._pixels, (sy * width + sx) * bytes, pixels, (y * newWidth + x) * bytes, bytes);
                }
            }
            image._pixels = pixels;
            image.Width = newWidth;
            image.Height = newHeight;
        }
    }
}
