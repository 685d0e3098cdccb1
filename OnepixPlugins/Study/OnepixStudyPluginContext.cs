using System;
using DalviLio;
using NLog;

namespace OnepixPlugins.Study
{
    /// <summary>
    /// The host's context: the plug-in's log lines go to the host's logger, and added images go to the
    /// host's image cache when the host has one.
    /// </summary>
    internal sealed class OnepixStudyPluginContext : IOnepixStudyPluginContext
    {
        private readonly Logger _logger;
        private readonly Action<ICalmelinImage> _imageCache;

        internal OnepixStudyPluginContext(ICalmelinViewSet viewset, IntPtr parentHwnd, Logger logger, Action<ICalmelinImage> imageCache)
        {
            Viewset = viewset;
            ParentHwnd = parentHwnd;
            _logger = logger;
            _imageCache = imageCache;
        }

        public ICalmelinViewSet Viewset { get; }

        public IntPtr ParentHwnd { get; }

        public void Log(PluginLogLevel level, string message)
        {
            _logger.Log(LogLevel.FromOrdinal((int)level), message);
        }

        public void AddImageToCache(ICalmelinImage image)
        {
            _imageCache?.Invoke(image);
        }
    }
}
