using System;

namespace OnepixPlugins.Study
{
    /// <summary>
    /// Version of IOnepixStudyPlugin that the plug-in class implements.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class OnepixStudyPluginVersionAttribute : Attribute
    {
        public OnepixStudyPluginVersionAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}
