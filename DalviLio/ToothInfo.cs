namespace DalviLio
{
    /// <summary>
    /// A class representing tooth information
    /// </summary>
    public class ToothInfo
    {
        /// <summary>
        /// The tooth number accessor
        /// </summary>
        int _toothNumber;

        /// <summary>
        /// The default toothinfo constructor
        /// </summary>
        public ToothInfo()
        {
        }

        /// <summary>
        /// The toothinfo constructor with initial number value
        /// </summary>
        /// <param name="toothNumber">The tooth number</param>
        public ToothInfo(int toothNumber)
        {
            // The number is kept unvalidated. The Teeth setter narrows it to a short when writing
            // it to the store.
            _toothNumber = toothNumber;
        }

        /// <summary>
        /// The ISO number of the tooth accessor
        /// </summary>
        public int ISONumber
        {
            get
            {
                return _toothNumber;
            }

            // No range check is made, so any int is accepted, including ones that will not survive
            // the short cast.
            set
            {
                _toothNumber = value;
            }
        }
    }
}
