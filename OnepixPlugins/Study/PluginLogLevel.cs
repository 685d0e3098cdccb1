namespace OnepixPlugins.Study
{
    /// <summary>
    /// Same order as NLog's levels, so a value maps to the NLog level of the same ordinal.
    /// </summary>
    public enum PluginLogLevel { Trace, Debug, Info, Warn, Error, Fatal }
}
