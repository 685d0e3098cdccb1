using System;
using DalviLio;

namespace OnepixPlugins.Study
{
    /// <summary>
    /// What the host gives a running study plug-in.
    /// </summary>
    public interface IOnepixStudyPluginContext
    {
        ICalmelinViewSet Viewset { get; }
        /// <summary>
        /// Handle of the host's WPF window, the owner of the plug-in's dialogs.
        /// </summary>
        IntPtr ParentHwnd { get; }

        void Log(PluginLogLevel level, string message);
        /// <summary>
        /// Tells the host about an image the plug-in has added, so the host can keep it with its own
        /// images.
        /// </summary>
        void AddImageToCache(ICalmelinImage image);
    }
}
