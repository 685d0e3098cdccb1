using System;
using System.Collections.Generic;
using DalviLio;
using NLog;
using NLog.Config;
using NLog.Targets;
using OnepixPlugins;
using OnepixPlugins.Study;
using Xunit;

namespace OnepixPlugins.Tests
{
    public class StudyPluginContextTests
    {
        [Fact]
        public void ContextLogsToHostLoggerAndPassesAddedImagesToHostCache()
        {
            var memory = new MemoryTarget { Layout = "${level}|${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(memory);
            var logFactory = new LogFactory(config);
            var added = new List<ICalmelinImage>();

            // As RssClientSocketService's runplugin creates it, but with an image cache.
            var context = OnepixPluginFactory.Instance.CreateOnepixStudyPluginContext("en", null, null, null, (IntPtr)42, logFactory.GetLogger("host"), added.Add, null);
            context.Log(PluginLogLevel.Info, "---------- staring import");
            context.Log(PluginLogLevel.Error, "failed");
            context.AddImageToCache(null);

            Assert.Equal(new[] { "Info|---------- staring import", "Error|failed" }, memory.Logs);
            Assert.Single(added);

            // The host passes no cache: an added image is dropped.
            var hostContext = OnepixPluginFactory.Instance.CreateOnepixStudyPluginContext("en", null, null, null, (IntPtr)42, logFactory.GetLogger("host"), null, null);
            hostContext.AddImageToCache(null);
        }
    }
}
