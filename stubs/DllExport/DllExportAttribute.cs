// Stand-in for the DllExport attribute of the unmanaged-exports build tool (RGiesecke.DllExport).
// It only marks the methods that the tool would export; this build exports nothing.
using System;
using System.Runtime.InteropServices;

namespace RGiesecke.DllExport
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class DllExportAttribute : Attribute
    {
        public DllExportAttribute(string exportName, CallingConvention callingConvention)
        {
        }
    }
}

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public sealed class DllExportAttribute : Attribute
{
    public DllExportAttribute(string exportName, CallingConvention callingConvention)
    {
    }
}
