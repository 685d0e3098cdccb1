/*
 * Declares an exception type that derives directly from Exception and adds no members, so catch
 * clauses can tell it apart from its base only by its type.
 */
using System;
using System.Runtime.Serialization;

namespace DalviLio.Exceptions
{
    [Serializable()]
    public class CalmelinImageLoadException : Exception
    {
        public CalmelinImageLoadException():base()
        {
        }

        public CalmelinImageLoadException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the given exception as InnerException, so its details stay reachable from the new
        /// one.
        /// </summary>
        public CalmelinImageLoadException(string message, System.Exception inner) : base(message, inner)
        {
        }

        protected CalmelinImageLoadException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }
}
