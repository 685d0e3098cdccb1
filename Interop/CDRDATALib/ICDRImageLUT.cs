namespace CDRDATALib
{
    /// <summary>
    /// Display look-up table of an image (ICDRImage2.GetImageLUT). No copy of the type library in
    /// the tree declares it and its IID is unknown, so it is a plain interface with the members
    /// callers use.
    /// </summary>
    public interface ICDRImageLUT
    {
        int WindowWidth { get; set; }

        int WindowCenter { get; set; }

        bool UseLUT { get; set; }
    }

    /// <summary>
    /// The coclass name, under which callers hold the table.
    /// </summary>
    public interface CDRImageLUT : ICDRImageLUT
    {
    }
}
