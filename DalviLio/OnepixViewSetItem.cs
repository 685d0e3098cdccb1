using GartaNo;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace DalviLio
{
    /// <summary>
    /// A class for handling onepix's viewsetitems
    /// </summary>
    class OnepixViewSetItem : ICalmelinViewSetItem
    {
        /// <summary>
        /// The viewset this item is linked to
        /// </summary>
        private ICalmelinViewSet _viewSet = null;

        /// <summary>
        /// The onepix viewset item this wrapper wraps
        /// </summary>
        internal GartaNo.ICalmelinViewSetItem _viewSetItem = null;

        /// <summary>
        /// The active image info
        /// </summary>
        private IImageInfo _activeImage;

        /// <summary>
        /// Height accessor
        /// </summary>
        double _height;

        /// <summary>
        /// Width accessor
        /// </summary>
        double _width;

        /// <summary>
        /// X position accessor
        /// </summary>
        double _xpos;

        /// <summary>
        /// Y position accessor
        /// </summary>
        double _ypos;

        /// <summary>
        /// Order accessor
        /// </summary>
        int _order;

        /// <summary>
        /// The orientation accessor
        /// </summary>
        int _orientation;

        /// <summary>
        /// Image info list
        /// </summary>
        private List<IImageInfo> _imageList = new List<IImageInfo>();

        /// <summary>
        /// Number accessor
        /// </summary>
        int _number;

        /// <summary>
        /// Viewset item types
        /// </summary>
        short _type;

        /// <summary>
        /// The description of the viewset item
        /// </summary>
        string _description;

        /// <summary>
        /// The default constructor pre posulating the viewsetitem values
        /// </summary>
        /// <param name="onepixViewSetItem">The onepix viewset item</param>
        internal OnepixViewSetItem(GartaNo.ICalmelinViewSetItem onepixViewSetItem)
        {
            // The wrapped item is kept for later writes, and its fields are copied once here, so
            // the getters return cached values and never re-read the store.
            _viewSetItem = onepixViewSetItem;
            _height = _viewSetItem.ViewRectHeight;
            _width = _viewSetItem.ViewRectWidth;
            _xpos = _viewSetItem.ViewRectLeft;
            _ypos = _viewSetItem.ViewRectTop;
            _order = _viewSetItem.Order;
            _orientation = _viewSetItem.Orientation;
            _number = _viewSetItem.Number;
            _type = _viewSetItem.Type;
            _description = _viewSetItem.Description;

            // An item with no images leaves the list empty and the active image null.
            if (_viewSetItem.ImageCount > 0)
            {
                for (short i = 0; i < _viewSetItem.ImageCount; i++)
                {
                    _imageList.Add(new ImageInfo(_viewSetItem.GetImageUID(i), _viewSetItem.GetSeriesUID(i)));
                }

                // This relies on the store's active index lying within 0..ImageCount-1. Otherwise
                // the list indexer throws.
                _activeImage = _imageList[_viewSetItem.ActiveImageIndex];
            }
        }
        /// <summary>
        /// Each setter updates the cached double and then writes a truncated short to the store.
        /// Setting 12.7 caches 12.7 but stores 12, so the getter and the store can disagree until
        /// the item is reloaded.
        /// </summary>
        public double Height
        {
            get
            {
                return _height;
            }

            set
            {
                _height = value;
                // This cast drops the fraction, and values outside the short range wrap around
                // without an error in an unchecked context.
                _viewSetItem.ViewRectHeight = (short)value;
            }
        }

        public double Width
        {
            get
            {
                return _width;
            }

            set
            {
                _width = value;
                _viewSetItem.ViewRectWidth = (short)value;
            }
        }

        public double XPos
        {
            get
            {
                return _xpos;
            }

            set
            {
                _xpos = value;
                _viewSetItem.ViewRectLeft = (short)value;
            }
        }

        public double YPos
        {
            get
            {
                return _ypos;
            }

            set
            {
                _ypos = value;
                _viewSetItem.ViewRectTop = (short)value;
            }
        }

        public int Order
        {
            get
            {
                return _order;
            }

            // Order, Orientation and Number take an int but are stored as short, so values above
            // 32767 wrap when written to the store.
            set
            {
                _order = value;
                _viewSetItem.Order = (short)value;
            }
        }

        public ICalmelinViewSet ViewSet
        {
            get
            {
                return _viewSet;
            }

            // This only sets the link held here. AddImage needs the link to record series UIDs on
            // the viewset.
            set
            {
                _viewSet = value;
            }
        }

        public int Orientation
        {
            get
            {
                return _orientation;
            }

            set
            {
                _orientation = value;
                _viewSetItem.Orientation = (short)value;
            }
        }

        public short Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
                _viewSetItem.Type = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                _viewSetItem.Description = value;
            }
        }

        /// <summary>
        /// Every get reads the tooth list afresh from the store, so the returned list is a copy and
        /// adding to it changes nothing.
        /// </summary>
        public List<ToothInfo> Teeth
        {
            get
            {
                List<ToothInfo> teeth = new List<ToothInfo>();

                int count = _viewSetItem.Count;

                if (count > 0)
                {
                    // The store indexer is used 1-based here, with 1 through Count inclusive.
                    for (int i = 1; i <= count; i++)
                    {
                        ToothInfo tooth = new ToothInfo(_viewSetItem[i]);
                        teeth.Add(tooth);
                    }
                }

                return teeth;
            }
            // Setting replaces all teeth. The store is cleared first, so a null value throws after
            // the clear and leaves the item with no teeth.
            set
            {
                _viewSetItem.ClearTeeth();

                foreach (ToothInfo toothInfo in value)
                {
                    _viewSetItem.AddTooth((short)toothInfo.ISONumber);
                }
            }
        }

        /// <summary>
        /// Adds a image to the item
        /// <param name="imageUID">The UID of the image to add</param>
        /// <param name="seriesUID">The UID of the series</params>
        /// </summary>
        public void AddImage(string imageUID, string seriesUID)
        {
            // Duplicates are not checked, so adding the same UID twice gives two list entries. The
            // new image always becomes the active one here.
            IImageInfo imageInfo = new ImageInfo(imageUID, seriesUID);
            _imageList.Add(imageInfo);
            _activeImage = imageInfo;
            _viewSetItem.AddImage(imageUID, seriesUID);

            // The cast assumes the linked viewset is a CalmelinViewSet. Any other implementation
            // would throw InvalidCastException.
            if (ViewSet != null)
            {
                ((CalmelinViewSet)ViewSet).AddSeriesUID(seriesUID);
            }
        }

        /// <summary>
        /// Unmounts a specific image from the item
        /// <param name="imageUID">The UID of the image to unmount</param>
        /// </summary>
        public void UnmountImage(string imageUID)
        {
            // The store is told to unmount before the list lookup, so an unknown UID still reaches
            // the store but leaves the list and active image unchanged.
            _viewSetItem.UnmountImage(imageUID);
            IImageInfo info = _imageList.Find(x => (x.ImageUID == imageUID));

            if (info != null)
            {
                _imageList.Remove(info);

                if (_imageList.Count > 0)
                {
                    // The new active image is taken from the store's index after removal. This
                    // assumes the store's image order matches this list's order.
                    _activeImage = _imageList[_viewSetItem.ActiveImageIndex];
                }
                else
                {
                    _activeImage = null;
                }
            }
        }

        /// <summary>
        /// Unmounts the active image from the item
        /// </summary>
        public void UnmountImage()
        {
            // A null or empty active UID makes this a no-op, so it is safe to call when nothing is
            // mounted.
            if (_activeImage != null && !string.IsNullOrEmpty(_activeImage.ImageUID))
            {
                UnmountImage(_activeImage.ImageUID);
            }
        }

        /// <summary>
        /// Gets an image list of the images linked to this item
        /// </summary>
        public List<IImageInfo> ImageList
        {
            get
            {
                return _imageList;
            }
        }

        /// <summary>
        /// Gets the current active image info
        /// </summary>
        public IImageInfo ActiveImage
        {
            get
            {
                return _activeImage;
            }
        }

        /// <summary>
        /// Number accessor
        /// </summary>
        public int Number
        {
            get
            {
                return _number;
            }

            set
            {
                _number = value;
                _viewSetItem.Number = (short)value;
            }
        }

        /// <summary>
        /// Sets the active image
        /// <param name="imageUID">The UID of the image to make active</param>
        /// </summary>
        public void SetActiveImage(string imageUID)
        {
            // A UID that is not in the list is ignored, and the active image stays as it was.
            int index = _imageList.FindIndex(x => (x.ImageUID == imageUID));

            if (index >= 0)
            {
                // The store is updated before the cached reference, using the same index, so both
                // point at the same position.
                _viewSetItem.ActiveImageIndex = (short)index;
                _activeImage = _imageList[index];
            }
        }
    }
}
