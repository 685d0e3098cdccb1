/*
 * Declares a subtype of CalmelinImageUpdateException. Each constructor just forwards to the
 * matching base constructor, so it adds no data and is told apart only by its type.
 */
using System;
using System.Runtime.Serialization;

namespace DalviLio.Exceptions
{
    [Serializable()]
    public class CalmelinImageUpdateLockedException : CalmelinImageUpdateException
    {
        public CalmelinImageUpdateLockedException():base()
        {
        }

        public CalmelinImageUpdateLockedException(string message) : base(message)
        {
        }

        public CalmelinImageUpdateLockedException(string message, System.Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Chains to the base serialization constructor, which restores the inherited Exception
        /// state.
        /// </summary>
        protected CalmelinImageUpdateLockedException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }
}
