using System;
using DalviLio;
using NLog;
using OnepixPlugins.Study;

namespace OnepixPlugins
{
    /// <summary>
    /// Creates study plug-ins and the contexts they run in.
    /// </summary>
    public sealed class OnepixPluginFactory
    {
        private static readonly Lazy<OnepixPluginFactory> lazy =
            new Lazy<OnepixPluginFactory>(() => new OnepixPluginFactory());

        public static OnepixPluginFactory Instance { get { return lazy.Value; } }

        private OnepixPluginFactory() { }

        /// <summary>
        /// Creates the plug-in through its public parameterless constructor; a type that is not a study
        /// plug-in throws InvalidCastException.
        /// </summary>
        public IOnepixStudyPlugin CreateOnepixStudyPlugin(Type pluginType)
        {
            return (IOnepixStudyPlugin)Activator.CreateInstance(pluginType);
        }

        /// <summary>
        /// The host passes null for what it does not have. The plug-in runs under the UI culture that
        /// the host sets itself, and sees the study and patient through the view set's series; the
        /// context keeps the view set, window, logger and image cache.
        /// </summary>
        public IOnepixStudyPluginContext CreateOnepixStudyPluginContext(string cultureName, ICalmelinViewSet viewset, ICalmelinStudy study, ICalmelinPatient patient,
            IntPtr parentHwnd, Logger logger, Action<ICalmelinImage> imageCache, object settings)
        {
            return new OnepixStudyPluginContext(viewset, parentHwnd, logger, imageCache);
        }
    }
}
