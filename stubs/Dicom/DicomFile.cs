// Stand-in for the DicomFile type of the DICOM library (namespace Dicom) used by DalviLio and the
// imaging store stand-in: reads and writes DICOM Part 10 files (128-byte preamble, "DICM", group 0002
// file meta information in explicit VR little endian, then the data set). Files are written in
// explicit VR little endian; files in implicit VR little endian are read as well.
using System;
using System.IO;
using System.Text;

namespace Dicom
{
    public class DicomFile
    {
        private const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        private const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";
        // UUID-derived UID (root 2.25) naming this implementation in the file meta information.
        private const string ImplementationUID = "2.25.224098236967118047104930967172220275470";
        private const uint UndefinedLength = 0xFFFFFFFF;

        // VRs whose explicit length field is 2 bytes; all others have 2 reserved bytes and 4 length bytes.
        private const string ShortLengthVRs = "AE AS AT CS DA DS DT FL FD IS LO LT PN SH SL SS ST TM UI UL US";

        private readonly DicomDataset _fileMetaInfo;

        public DicomFile(DicomDataset dataset)
            : this(new DicomDataset(), dataset)
        {
        }

        private DicomFile(DicomDataset fileMetaInfo, DicomDataset dataset)
        {
            _fileMetaInfo = fileMetaInfo;
            Dataset = dataset;
        }

        public DicomDataset Dataset { get; }

        /// <summary>Reads the whole file; the file is not kept open.</summary>
        public static DicomFile Open(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            if (bytes.Length < 132 || Encoding.ASCII.GetString(bytes, 128, 4) != "DICM")
            {
                throw new InvalidDataException("Not a DICOM Part 10 file: " + fileName);
            }

            int pos = 132;
            var meta = new DicomDataset();
            while (pos < bytes.Length && BitConverter.ToUInt16(bytes, pos) == 0x0002)
            {
                meta.Put(ReadElement(bytes, ref pos, true));
            }

            bool explicitVR = !meta.Contains(DicomTag.TransferSyntaxUID)
                || meta.GetString(DicomTag.TransferSyntaxUID) != ImplicitVRLittleEndian;
            var dataset = new DicomDataset();
            while (pos < bytes.Length)
            {
                dataset.Put(ReadElement(bytes, ref pos, explicitVR));
            }
            return new DicomFile(meta, dataset);
        }

        /// <summary>
        /// Writes the file in explicit VR little endian. The file meta information read with the file
        /// is kept; its SOP class and instance UIDs are taken from the data set.
        /// </summary>
        public void Save(string fileName)
        {
            var meta = new DicomDataset();
            _fileMetaInfo.CopyTo(meta);
            meta.AddOrUpdate(DicomTag.FileMetaInformationVersion, new byte[] { 0, 1 });
            if (Dataset.Contains(DicomTag.SOPClassUID))
            {
                meta.AddOrUpdate(DicomTag.MediaStorageSOPClassUID, Dataset.GetString(DicomTag.SOPClassUID));
            }
            if (Dataset.Contains(DicomTag.SOPInstanceUID))
            {
                meta.AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, Dataset.GetString(DicomTag.SOPInstanceUID));
            }
            // The data set is always written in explicit VR; a file read in implicit VR changes syntax.
            if (!meta.Contains(DicomTag.TransferSyntaxUID) || meta.GetString(DicomTag.TransferSyntaxUID) == ImplicitVRLittleEndian)
            {
                meta.AddOrUpdate(DicomTag.TransferSyntaxUID, ExplicitVRLittleEndian);
            }
            if (!meta.Contains(DicomTag.ImplementationClassUID))
            {
                meta.AddOrUpdate(DicomTag.ImplementationClassUID, ImplementationUID);
            }

            var metaBody = new MemoryStream();
            foreach (DicomElement element in meta.Elements)
            {
                if (element.Tag.Element != 0x0000)
                {
                    WriteElement(metaBody, element);
                }
            }

            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                stream.Write(new byte[128], 0, 128);
                stream.Write(Encoding.ASCII.GetBytes("DICM"), 0, 4);
                WriteElement(stream, new DicomElement(DicomTag.FileMetaInformationGroupLength, "UL", BitConverter.GetBytes((uint)metaBody.Length), false));
                metaBody.WriteTo(stream);
                // Group lengths are left out: they would be stale after a change.
                foreach (DicomElement element in Dataset.Elements)
                {
                    if (element.Tag.Element != 0x0000)
                    {
                        WriteElement(stream, element);
                    }
                }
            }
        }

        private static DicomElement ReadElement(byte[] bytes, ref int pos, bool explicitVR)
        {
            var tag = new DicomTag(BitConverter.ToUInt16(bytes, pos), BitConverter.ToUInt16(bytes, pos + 2));
            string vr = ReadHeader(bytes, ref pos, explicitVR, out uint length);
            if (vr == null)
            {
                vr = tag.DictionaryVR;
            }

            int start = pos;
            if (length == UndefinedLength)
            {
                // A sequence or encapsulated pixel data: keep the items raw, drop the delimiter. Items
                // of a UN value are in implicit VR.
                pos = SkipItems(bytes, pos, explicitVR && vr != "UN");
                return new DicomElement(tag, explicitVR ? vr : "UN", Slice(bytes, start, pos - 8 - start), true);
            }

            pos += (int)length;
            return new DicomElement(tag, vr, Slice(bytes, start, (int)length), false);
        }

        // Reads tag, VR (explicit only; null for implicit) and length, leaving pos at the value.
        private static string ReadHeader(byte[] bytes, ref int pos, bool explicitVR, out uint length)
        {
            ushort group = BitConverter.ToUInt16(bytes, pos);
            pos += 4;
            if (!explicitVR || group == 0xFFFE)
            {
                length = BitConverter.ToUInt32(bytes, pos);
                pos += 4;
                return null;
            }

            string vr = Encoding.ASCII.GetString(bytes, pos, 2);
            if (ShortLengthVRs.Contains(vr))
            {
                length = BitConverter.ToUInt16(bytes, pos + 2);
                pos += 4;
            }
            else
            {
                length = BitConverter.ToUInt32(bytes, pos + 4);
                pos += 8;
            }
            return vr;
        }

        // Skips the items of a value of undefined length and returns the position just after its
        // sequence delimitation item (FFFE,E0DD).
        private static int SkipItems(byte[] bytes, int pos, bool explicitVR)
        {
            while (true)
            {
                ushort element = BitConverter.ToUInt16(bytes, pos + 2);
                uint length = BitConverter.ToUInt32(bytes, pos + 4);
                pos += 8;
                if (element == 0xE0DD)
                {
                    return pos;
                }
                if (length != UndefinedLength)
                {
                    pos += (int)length;
                    continue;
                }

                // An item of undefined length: its elements up to the item delimitation item (FFFE,E00D).
                while (BitConverter.ToUInt16(bytes, pos) != 0xFFFE || BitConverter.ToUInt16(bytes, pos + 2) != 0xE00D)
                {
                    ReadHeader(bytes, ref pos, explicitVR, out uint elementLength);
                    pos = elementLength == UndefinedLength ? SkipItems(bytes, pos, explicitVR) : pos + (int)elementLength;
                }
                pos += 8;
            }
        }

        private static void WriteElement(Stream stream, DicomElement element)
        {
            var writer = new BinaryWriter(stream);
            uint length = element.UndefinedLength ? UndefinedLength : (uint)element.Buffer.Length;
            writer.Write(element.Tag.Group);
            writer.Write(element.Tag.Element);
            writer.Write(Encoding.ASCII.GetBytes(element.VR));
            if (ShortLengthVRs.Contains(element.VR))
            {
                writer.Write((ushort)length);
            }
            else
            {
                writer.Write((ushort)0);
                writer.Write(length);
            }
            writer.Write(element.Buffer);
            if (element.UndefinedLength)
            {
                writer.Write((ushort)0xFFFE);
                writer.Write((ushort)0xE0DD);
                writer.Write(0u);
            }
            writer.Flush();
        }

        private static byte[] Slice(byte[] bytes, int start, int count)
        {
            var slice = new byte[count];
            Buffer.BlockCopy(bytes, start, slice, 0, count);
            return slice;
        }
    }
}
