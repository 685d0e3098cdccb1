// Stand-in for the DicomDataset type of the DICOM library (namespace Dicom) used by DalviLio and the
// imaging store stand-in: the elements of a data set in tag order, each a value representation and
// the raw little endian value bytes, with the few typed AddOrUpdate/Get members those callers need: text
// values and the ushort values of US elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Dicom
{
    // One element: its tag, VR and value bytes as stored in the file.
    internal sealed class DicomElement
    {
        public DicomElement(DicomTag tag, string vr, byte[] buffer)
        {
            Tag = tag;
            VR = vr;
            Buffer = buffer;
        }

        public DicomTag Tag { get; }

        public string VR { get; }

        public byte[] Buffer { get; }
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

        /// <summary>Adds the element or replaces the value the data set holds for the tag.</summary>
        public DicomDataset AddOrUpdate(DicomTag tag, string value) => Set(tag, value);

        public DicomDataset AddOrUpdate(DicomTag tag, ushort value) => Set(tag, value);

        public DicomDataset AddOrUpdate(DicomTag tag, byte[] value) => Set(tag, value);

        public bool Contains(DicomTag tag) => _elements.ContainsKey(tag.Key);

        /// <summary>The value as text, trailing padding removed.</summary>
        public string GetString(DicomTag tag)
        {
            return Latin1.GetString(Get(tag).Buffer).TrimEnd('\0', ' ');
        }

        /// <summary>
        /// The value converted to T: the number of a US element, or for T = byte[] the raw value bytes.
        /// </summary>
        public T GetValue<T>(DicomTag tag)
        {
            DicomElement element = Get(tag);
            if (typeof(T) == typeof(byte[]))
            {
                return (T)(object)element.Buffer.ToArray();
            }
            return (T)Convert.ChangeType(BitConverter.ToUInt16(element.Buffer, 0), typeof(T), CultureInfo.InvariantCulture);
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

        private DicomDataset Set(DicomTag tag, object value)
        {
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
                vr = "US";
                buffer = BitConverter.GetBytes((ushort)value);
            }

            // Values have even length: text is padded with a space, UIDs and binary data with zero.
            if (buffer.Length % 2 != 0)
            {
                byte pad = (byte)(TextVRs.Contains(vr) ? ' ' : 0);
                buffer = buffer.Concat(new[] { pad }).ToArray();
            }

            Put(new DicomElement(tag, vr, buffer));
            return this;
        }
    }
}
