/*
 * Declares an exception type that derives directly from Exception and adds no members. It offers
 * the usual empty, message and message-plus-inner constructors, plus a serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace DalviLio.Exceptions
{
    [Serializable()]
    public class CalmelinImageExportException : Exception
    {
        public CalmelinImageExportException():base()
        {
        }

        public CalmelinImageExportException(string message) : base(message)
        {
        }

        public CalmelinImageExportException(string message, System.Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; it works together with the Serializable
        /// attribute on the class.
        /// </summary>
        protected CalmelinImageExportException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }
}
