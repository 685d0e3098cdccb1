/*
 * An exception that carries only a message, handed to the base Exception.
 */
using System;

namespace OnepixPlugins.Study
{
    public class OnepixStudyPluginException : Exception
    {
        public OnepixStudyPluginException(string message) : base(message)
        {
        }
    }
}
