// Stand-in for the DicomTag type of the DICOM library (namespace Dicom) used by DalviLio and the
// imaging store stand-in: a group/element pair, the well-known tags those callers name or write, and
// the value representation each of them has in the DICOM data dictionary.
using System.Collections.Generic;

namespace Dicom
{
    public sealed class DicomTag
    {
        // Value representations of the tags below, used when a value is added. Declared first so
        // that the static fields below can fill it.
        private static readonly Dictionary<uint, string> _knownVRs = new Dictionary<uint, string>();

        // File meta information (group 0002).
        internal static readonly DicomTag FileMetaInformationGroupLength = new DicomTag(0x0002, 0x0000, "UL");
        internal static readonly DicomTag FileMetaInformationVersion = new DicomTag(0x0002, 0x0001, "OB");
        internal static readonly DicomTag MediaStorageSOPClassUID = new DicomTag(0x0002, 0x0002, "UI");
        internal static readonly DicomTag MediaStorageSOPInstanceUID = new DicomTag(0x0002, 0x0003, "UI");
        internal static readonly DicomTag TransferSyntaxUID = new DicomTag(0x0002, 0x0010, "UI");
        internal static readonly DicomTag ImplementationClassUID = new DicomTag(0x0002, 0x0012, "UI");

        internal static readonly DicomTag ImageType = new DicomTag(0x0008, 0x0008, "CS");
        internal static readonly DicomTag SOPClassUID = new DicomTag(0x0008, 0x0016, "UI");
        public static readonly DicomTag SOPInstanceUID = new DicomTag(0x0008, 0x0018, "UI");
        internal static readonly DicomTag StudyDate = new DicomTag(0x0008, 0x0020, "DA");
        internal static readonly DicomTag SeriesDate = new DicomTag(0x0008, 0x0021, "DA");
        internal static readonly DicomTag ContentDate = new DicomTag(0x0008, 0x0023, "DA");
        internal static readonly DicomTag AcquisitionDateTime = new DicomTag(0x0008, 0x002A, "DT");
        public static readonly DicomTag Modality = new DicomTag(0x0008, 0x0060, "CS");
        internal static readonly DicomTag ReferringPhysicianName = new DicomTag(0x0008, 0x0090, "PN");
        internal static readonly DicomTag StudyDescription = new DicomTag(0x0008, 0x1030, "LO");
        internal static readonly DicomTag PerformingPhysicianName = new DicomTag(0x0008, 0x1050, "PN");
        internal static readonly DicomTag PatientName = new DicomTag(0x0010, 0x0010, "PN");
        internal static readonly DicomTag PatientID = new DicomTag(0x0010, 0x0020, "LO");
        internal static readonly DicomTag OtherPatientIDs = new DicomTag(0x0010, 0x1000, "LO");
        public static readonly DicomTag StudyInstanceUID = new DicomTag(0x0020, 0x000D, "UI");
        public static readonly DicomTag SeriesInstanceUID = new DicomTag(0x0020, 0x000E, "UI");
        internal static readonly DicomTag SeriesNumber = new DicomTag(0x0020, 0x0011, "IS");
        internal static readonly DicomTag InstanceNumber = new DicomTag(0x0020, 0x0013, "IS");
        internal static readonly DicomTag ImageLaterality = new DicomTag(0x0020, 0x0062, "CS");
        internal static readonly DicomTag ImageComments = new DicomTag(0x0020, 0x4000, "LT");
        public static readonly DicomTag SamplesPerPixel = new DicomTag(0x0028, 0x0002, "US");
        internal static readonly DicomTag PhotometricInterpretation = new DicomTag(0x0028, 0x0004, "CS");
        public static readonly DicomTag Rows = new DicomTag(0x0028, 0x0010, "US");
        public static readonly DicomTag Columns = new DicomTag(0x0028, 0x0011, "US");
        public static readonly DicomTag BitsAllocated = new DicomTag(0x0028, 0x0100, "US");
        public static readonly DicomTag BitsStored = new DicomTag(0x0028, 0x0101, "US");
        public static readonly DicomTag HighBit = new DicomTag(0x0028, 0x0102, "US");
        public static readonly DicomTag PixelRepresentation = new DicomTag(0x0028, 0x0103, "US");
        internal static readonly DicomTag WindowCenter = new DicomTag(0x0028, 0x1050, "DS");
        internal static readonly DicomTag WindowWidth = new DicomTag(0x0028, 0x1051, "DS");
        // The private creator of the imaging store's own elements (0029,10xx); those stay UN.
        internal static readonly DicomTag PrivateCreator = new DicomTag(0x0029, 0x0010, "LO");
        internal static readonly DicomTag StudyComments = new DicomTag(0x0032, 0x4000, "LT");
        public static readonly DicomTag PixelData = new DicomTag(0x7FE0, 0x0010, "OW");

        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        private DicomTag(ushort group, ushort element, string vr)
            : this(group, element)
        {
            _knownVRs[Key] = vr;
        }

        public ushort Group { get; }

        public ushort Element { get; }

        // Sort key: DICOM orders elements by group, then element.
        internal uint Key => ((uint)Group << 16) | Element;

        // The dictionary VR of this tag; "UN" when the tag is not one of the tags above.
        internal string DictionaryVR => _knownVRs.TryGetValue(Key, out var vr) ? vr : "UN";

        public override string ToString() => $"({Group:X4},{Element:X4})";
    }
}
