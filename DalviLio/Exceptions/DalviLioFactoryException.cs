/*
 * Declares an exception type that derives directly from Exception and adds no fields. Its
 * constructors only pass a message, an inner exception or serialized state to the base.
 */
using System;
using System.Runtime.Serialization;

namespace DalviLio.Exceptions
{
    /// <summary>
    /// Together with the protected constructor below, this attribute lets instances be serialized
    /// and restored as this type.
    /// </summary>
    [Serializable()]
    public class DalviLioFactoryException : Exception
    {
        public DalviLioFactoryException():base()
        {
        }

        public DalviLioFactoryException(string message) : base(message)
        {
        }

        public DalviLioFactoryException(string message, System.Exception inner) : base(message, inner)
        {
        }

        protected DalviLioFactoryException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }
}
