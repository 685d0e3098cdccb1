// Stand-in for the DicomDataset type of the DICOM library (namespace Dicom) used by DalviLio and the
// imaging store stand-in: the elements of a data set in tag order, each a value representation and
// the raw little endian value bytes, with the few typed Add/Get members those callers need.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Dicom
{
    // One element: its tag, VR and value bytes as stored in the file. A sequence (or an item list of
    // undefined length) is kept raw, in the encoding it was read in, without its delimitation item.
    internal sealed class DicomElement
    {
        public DicomElement(DicomTag tag, string vr, byte[] buffer, bool undefinedLength)
        {
            Tag = tag;
            VR = vr;
            Buffer = buffer;
            UndefinedLength = undefinedLength;
        }

        public DicomTag Tag { get; }

        public string VR { get; }

        public byte[] Buffer { get; }

        public bool UndefinedLength { get; }
    }

    public class DicomDataset
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private const string TextVRs = "AE AS CS DA DS DT IS LO LT PN SH ST TM UC UR UT";

        private readonly SortedDictionary<uint, DicomElement> _elements = new SortedDictionary<uint, DicomElement>();

        internal IEnumerable<DicomElement> Elements => _elements.Values;

        internal void Put(DicomElement element)
        {
            _elements[element.Tag.Key] = element;
        }

        /// <summary>Adds the element; throws if the data set already holds the tag.</summary>
        public DicomDataset Add(DicomTag tag, string value) => Set(tag, value, false);

        public DicomDataset Add(DicomTag tag, ushort value) => Set(tag, value, false);

        public DicomDataset Add(DicomTag tag, int value) => Set(tag, value, false);

        public DicomDataset Add(DicomTag tag, byte[] value) => Set(tag, value, false);

        /// <summary>Adds the element or replaces the value the data set holds for the tag.</summary>
        public DicomDataset AddOrUpdate(DicomTag tag, string value) => Set(tag, value, true);

        public DicomDataset AddOrUpdate(DicomTag tag, ushort value) => Set(tag, value, true);

        public DicomDataset AddOrUpdate(DicomTag tag, int value) => Set(tag, value, true);

        public DicomDataset AddOrUpdate(DicomTag tag, byte[] value) => Set(tag, value, true);

        public bool Contains(DicomTag tag) => _elements.ContainsKey(tag.Key);

        /// <summary>
        /// The value as text, trailing padding removed; several values are joined by '\'. Numbers
        /// stored in binary are written out in the invariant culture.
        /// </summary>
        public string GetString(DicomTag tag)
        {
            DicomElement element = Get(tag);
            int size = BinarySize(element.VR);
            if (size == 0)
            {
                return Latin1.GetString(element.Buffer).TrimEnd('\0', ' ');
            }

            var parts = new List<string>();
            for (int i = 0; i < element.Buffer.Length / size; i++)
            {
                parts.Add(Convert.ToString(Number(element, i), CultureInfo.InvariantCulture));
            }
            return string.Join("\\", parts);
        }

        /// <summary>
        /// The value at the index converted to T: a number (from a binary VR or from IS/DS text), a
        /// string, or for T = byte[] the raw value bytes.
        /// </summary>
        public T GetValue<T>(DicomTag tag, int index = 0)
        {
            DicomElement element = Get(tag);
            if (typeof(T) == typeof(byte[]))
            {
                return (T)(object)element.Buffer.ToArray();
            }

            object value = BinarySize(element.VR) != 0
                ? Number(element, index)
                : GetString(tag).Split('\\')[index].Trim();
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>Copies every element of this data set into the destination, replacing its values.</summary>
        public void CopyTo(DicomDataset destination)
        {
            foreach (DicomElement element in _elements.Values)
            {
                destination.Put(element);
            }
        }

        private DicomElement Get(DicomTag tag)
        {
            if (!_elements.TryGetValue(tag.Key, out DicomElement element))
            {
                throw new KeyNotFoundException("Tag " + tag + " not found in dataset");
            }
            return element;
        }

        private DicomDataset Set(DicomTag tag, object value, bool replace)
        {
            if (!replace && _elements.ContainsKey(tag.Key))
            {
                throw new ArgumentException("Dataset already contains tag " + tag);
            }

            string vr = tag.DictionaryVR;
            byte[] buffer;
            if (value is byte[] bytes)
            {
                buffer = bytes;
            }
            else if (value is string text)
            {
                buffer = Latin1.GetBytes(text);
            }
            else
            {
                long number = Convert.ToInt64(value);
                if (vr == "UN")
                {
                    vr = value is ushort ? "US" : "SL";
                }
                switch (vr)
                {
                    case "US": buffer = BitConverter.GetBytes((ushort)number); break;
                    case "SS": buffer = BitConverter.GetBytes((short)number); break;
                    case "UL": buffer = BitConverter.GetBytes((uint)number); break;
                    case "SL": buffer = BitConverter.GetBytes((int)number); break;
                    default: buffer = Latin1.GetBytes(number.ToString(CultureInfo.InvariantCulture)); break;
                }
            }

            // Values have even length: text is padded with a space, UIDs and binary data with zero.
            if (buffer.Length % 2 != 0)
            {
                byte pad = (byte)(TextVRs.Contains(vr) ? ' ' : 0);
                buffer = buffer.Concat(new[] { pad }).ToArray();
            }

            Put(new DicomElement(tag, vr, buffer, false));
            return this;
        }

        private static int BinarySize(string vr)
        {
            switch (vr)
            {
                case "US":
                case "SS":
                    return 2;
                case "UL":
                case "SL":
                case "FL":
                    return 4;
                case "FD":
                    return 8;
                default:
                    return 0;
            }
        }

        private static object Number(DicomElement element, int index)
        {
            int offset = index * BinarySize(element.VR);
            switch (element.VR)
            {
                case "US": return BitConverter.ToUInt16(element.Buffer, offset);
                case "SS": return BitConverter.ToInt16(element.Buffer, offset);
                case "UL": return BitConverter.ToUInt32(element.Buffer, offset);
                case "SL": return BitConverter.ToInt32(element.Buffer, offset);
                case "FL": return BitConverter.ToSingle(element.Buffer, offset);
                default: return BitConverter.ToDouble(element.Buffer, offset);
            }
        }
    }
}
