/*
 * Converts a file path string into a file URI.
 */
namespace Belvoto.Plugins.ImportPlugin.Extensions
{
    using System;

    public static class StringExtensions
    {
        public static Uri FilePathToUri(this string path)
        {
            // EscapeUriString turns backslashes into %5C, which become slashes; it leaves # and ?
            // unescaped, so they are escaped here to keep them out of the fragment and query.
            return new Uri($"file:///{Uri.EscapeUriString(path).Replace("%5C", "/").Replace("#", "%23").Replace("?", "%3F")}");
        }
    }
}
