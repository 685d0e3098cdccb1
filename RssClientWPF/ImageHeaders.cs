using System.Runtime.InteropServices;

namespace RssClientWPF
{
    // One image of a plug-in's result list (flist.txt or the .NET plug-in's exports), kept until the peer fetches it with "go".
    internal struct TMPIMAGEHEADER
    {
        public bool deleteFile;
        public uint fileLength;
        public int vsiNbr;
        public uint compression;
        public double date;
        public string filePath;
    }

    // One image of a TWAIN plug-in's result list, kept until the peer fetches it with "go2".
    internal struct TMPTWAINIMAGEHEADER
    {
        public bool deleteFile;
        public uint fileLength;
        public uint vsiNbr;
        public uint imageWidth;
        public uint imageHeight;
        public uint bitsPerPixel;
        public uint pixelFormat;
        public uint imageCompression;
        public double imageDate;
        public double scanDPI;
        public string sourceName;
        public string filePath;
    }

    // Header sent before the file data of "go": fields at 0/4/8/12, file data at Marshal.SizeOf (20).
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IMAGEHEADER
    {
        public uint fileLength;
        public int vsiNbr;
        public uint compression;
        public double date;
    }

    // Header sent before the file data of "go2": 64-byte source name, six uints, two doubles and a uint, file data at Marshal.SizeOf (108).
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    internal struct TWAINIMAGEHEADER
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sourceName;
        public uint fileLength;
        public uint imageWidth;
        public uint imageHeight;
        public uint vsiNbr;
        public uint bitsPerPixel;
        public uint pixelFormat;
        public double scanDPI;
        public double imageDate;
        public uint imageCompression;
    }
}
