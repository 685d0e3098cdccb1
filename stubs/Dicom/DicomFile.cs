// Stand-in for the DicomFile type of the DICOM library (namespace Dicom) used by DalviLio and the
// imaging store stand-in: reads and writes DICOM Part 10 files (128-byte preamble, "DICM", group 0002
// file meta information, then the data set), all in explicit VR little endian, the form the store
// writes its files in.
using System;
using System.IO;
using System.Text;

namespace Dicom
{
    public class DicomFile
    {
        private const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";
        // UUID-derived UID (root 2.25) naming this implementation in the file meta information.
        private const string ImplementationUID = "2.25.224098236967118047104930967172220275470";

        // VRs whose explicit length field is 2 bytes; all others have 2 reserved bytes and 4 length bytes.
        private const string ShortLengthVRs = "AE AS AT CS DA DS DT FL FD IS LO LT PN SH SL SS ST TM UI UL US";

        public DicomFile(DicomDataset dataset)
        {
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

            // The file meta information is made again from the data set when the file is saved.
            int pos = 132;
            var dataset = new DicomDataset();
            while (pos < bytes.Length)
            {
                DicomElement element = ReadElement(bytes, ref pos);
                if (element.Tag.Group != 0x0002)
                {
                    dataset.Put(element);
                }
            }
            return new DicomFile(dataset);
        }

        /// <summary>
        /// Writes the file; the file meta information takes its SOP class and instance UIDs from the
        /// data set.
        /// </summary>
        public void Save(string fileName)
        {
            var meta = new DicomDataset();
            meta.AddOrUpdate(DicomTag.FileMetaInformationVersion, new byte[] { 0, 1 });
            if (Dataset.Contains(DicomTag.SOPClassUID))
            {
                meta.AddOrUpdate(DicomTag.MediaStorageSOPClassUID, Dataset.GetString(DicomTag.SOPClassUID));
            }
            if (Dataset.Contains(DicomTag.SOPInstanceUID))
            {
                meta.AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, Dataset.GetString(DicomTag.SOPInstanceUID));
            }
            meta.AddOrUpdate(DicomTag.TransferSyntaxUID, ExplicitVRLittleEndian);
            meta.AddOrUpdate(DicomTag.ImplementationClassUID, ImplementationUID);

            var metaBody = new MemoryStream();
            foreach (DicomElement element in meta.Elements)
            {
                WriteElement(metaBody, element);
            }

            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                stream.Write(new byte[128], 0, 128);
                stream.Write(Encoding.ASCII.GetBytes("DICM"), 0, 4);
                WriteElement(stream, new DicomElement(DicomTag.FileMetaInformationGroupLength, "UL", BitConverter.GetBytes((uint)metaBody.Length)));
                metaBody.WriteTo(stream);
                foreach (DicomElement element in Dataset.Elements)
                {
                    WriteElement(stream, element);
                }
            }
        }

        private static DicomElement ReadElement(byte[] bytes, ref int pos)
        {
            var tag = new DicomTag(BitConverter.ToUInt16(bytes, pos), BitConverter.ToUInt16(bytes, pos + 2));
            string vr = Encoding.ASCII.GetString(bytes, pos + 4, 2);
            int length;
            if (ShortLengthVRs.Contains(vr))
            {
                length = BitConverter.ToUInt16(bytes, pos + 6);
                pos += 8;
            }
            else
            {
                length = (int)BitConverter.ToUInt32(bytes, pos + 8);
                pos += 12;
            }

            var value = new byte[length];
            Buffer.BlockCopy(bytes, pos, value, 0, length);
            pos += length;
            return new DicomElement(tag, vr, value);
        }

        private static void WriteElement(Stream stream, DicomElement element)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(element.Tag.Group);
            writer.Write(element.Tag.Element);
            writer.Write(Encoding.ASCII.GetBytes(element.VR));
            if (ShortLengthVRs.Contains(element.VR))
            {
                writer.Write((ushort)element.Buffer.Length);
            }
            else
            {
                writer.Write((ushort)0);
                writer.Write((uint)element.Buffer.Length);
            }
            writer.Write(element.Buffer);
            writer.Flush();
        }
    }
}
