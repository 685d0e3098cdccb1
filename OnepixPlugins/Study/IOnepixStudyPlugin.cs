using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;

namespace OnepixPlugins.Study
{
    /// <summary>
    /// A study plug-in. The host finds its class by this interface's name in an assembly under
    /// Plugins\Study, creates it through OnepixPluginFactory, keeps one per UUID and runs it by Name.
    /// </summary>
    public interface IOnepixStudyPlugin
    {
        string Name { get; }
        string Description { get; }
        /// <summary>
        /// Version of this interface that the plug-in implements.
        /// </summary>
        string Version { get; }
        /// <summary>
        /// Image for the plug-in's menu entry.
        /// </summary>
        ImageSource Icon { get; }
        HashSet<string> Modalities { get; }
        string UUID { get; }

        /// <summary>
        /// Runs the plug-in on the UI thread over the context's view set; the task ends when the plug-in
        /// is done with it.
        /// </summary>
        Task Run(IOnepixStudyPluginContext studyPluginContext);
        Task ShowSettingsDialog(IntPtr parentWindow);
        void InitSettings(ref object settingsObject);
    }
}
