namespace DalviLio
{
    /// <summary>
    /// A class representing image info
    /// </summary>
    class ImageInfo : IImageInfo
    {
        /// <summary>
        /// The image UID
        /// </summary>
        string _imageUID;

        /// <summary>
        /// The series UID
        /// </summary>
        string _seriesUID;

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="imageUID">The image UID</param>
        /// <param name="seriesUID">The series UID</param>
        public ImageInfo(string imageUID, string seriesUID)
        {
            // Both values are stored as given, with no null or format check.
            _imageUID = imageUID;
            _seriesUID = seriesUID;
        }

        /// <summary>
        /// The image UID accessor
        /// </summary>
        public string ImageUID
        {
            get
            {
                return _imageUID;
            }

            // Changing the UID here only affects this object, not any store entry that was created
            // with the original UID.
            set
            {
                _imageUID = value;
            }
        }

        /// <summary>
        /// The series UID accessor
        /// </summary>
        public string SeriesUID
        {
            get
            {
                return _seriesUID;
            }

            set
            {
                _seriesUID = value;
            }
        }
    }
}
