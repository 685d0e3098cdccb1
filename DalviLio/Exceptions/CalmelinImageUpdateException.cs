/*
 * Declares an exception type that derives from Exception with the standard constructor set.
 * CalmelinImageUpdateLockedException derives from it, so a catch for this type also receives that
 * subtype.
 */
using System;
using System.Runtime.Serialization;

namespace DalviLio.Exceptions
{
    [Serializable()]
    public class CalmelinImageUpdateException : Exception
    {
        public CalmelinImageUpdateException():base()
        {
        }

        public CalmelinImageUpdateException(string message) : base(message)
        {
        }

        public CalmelinImageUpdateException(string message, System.Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// It is protected, and the class is not sealed, so subclasses such as the locked variant
        /// can chain their own serialization constructor to it.
        /// </summary>
        protected CalmelinImageUpdateException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }
}
