namespace CDRImportPlugInLib
{
    /// <summary>
    /// Import plug-in of the imaging host, created by ProgID and run on a view set. No copy of its
    /// type library is in the tree and its IID is unknown, so it is a plain interface with the
    /// members callers use.
    /// </summary>
    public interface ICDRPlugIn
    {
        string Name { get; }

        /// <summary>
        /// Runs the plug-in on the view set (a CDRDATALib.ICDRViewSet).
        /// </summary>
        void Run(object pViewSet);
    }
}
