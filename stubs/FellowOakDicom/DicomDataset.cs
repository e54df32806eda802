// Stand-in for the fo-dicom toolkit (not served here): datasets, their elements and sequences.
// An element keeps its VR code and its values as plain objects (strings, numbers, or one byte[]
// for the binary VRs); reads convert them to the type asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FellowOakDicom
{
    public class DicomItem
    {
        public DicomTag Tag { get; }
        public string ValueRepresentation { get; }
        public object[] Values { get; }

        /// <summary>
        /// With no VR given, the dictionary's VR is taken, else UN.
        /// </summary>
        public DicomItem(DicomTag tag, string vr, params object[] values)
        {
            Tag = tag;
            ValueRepresentation = vr ?? tag.DictionaryVR ?? "UN";
            Values = values;
        }
    }

    public class DicomSequence : DicomItem
    {
        /// <summary>
        /// Holds the datasets by reference, so later changes to an added dataset stay visible.
        /// </summary>
        public IList<DicomDataset> Items { get; }

        public DicomSequence(DicomTag tag, params DicomDataset[] items) : base(tag, "SQ")
        {
            Items = new List<DicomDataset>(items);
        }

        public DicomSequence Clone() => new DicomSequence(Tag, Items.Select(item => item.Clone()).ToArray());
    }

    /// <summary>
    /// Elements in ascending tag order, as they are written.
    /// </summary>
    public class DicomDataset : IEnumerable<DicomItem>
    {
        private readonly SortedDictionary<uint, DicomItem> m_Items = new SortedDictionary<uint, DicomItem>();

        public bool Contains(DicomTag tag) => m_Items.ContainsKey((uint)tag);

        public DicomDataset AddOrUpdate(DicomItem item)
        {
            m_Items[(uint)item.Tag] = item;
            return this;
        }

        /// <summary>
        /// Null when the element is absent or of another kind.
        /// </summary>
        public T GetDicomItem<T>(DicomTag tag) where T : DicomItem
        {
            DicomItem item;
            return m_Items.TryGetValue((uint)tag, out item) ? item as T : null;
        }

        /// <summary>
        /// Throws when the element is absent or not a sequence.
        /// </summary>
        public DicomSequence GetSequence(DicomTag tag) => (DicomSequence)Get(tag);

        public T GetValue<T>(DicomTag tag, int index) => Convert<T>(Get(tag).Values[index]);

        public T[] GetValues<T>(DicomTag tag) => Get(tag).Values.Select(Convert<T>).ToArray();

        public T GetValueOrDefault<T>(DicomTag tag, int index, T defaultValue)
        {
            DicomItem item = GetDicomItem<DicomItem>(tag);
            return item != null && index < item.Values.Length ? Convert<T>(item.Values[index]) : defaultValue;
        }

        /// <summary>
        /// False when the element is absent, has no value or more than one.
        /// </summary>
        public bool TryGetSingleValue<T>(DicomTag tag, out T value)
        {
            DicomItem item = GetDicomItem<DicomItem>(tag);
            value = default;
            if (item == null || item.Values.Length != 1)
                return false;
            value = Convert<T>(item.Values[0]);
            return true;
        }

        /// <summary>
        /// A deep copy: sequences and their items are copied, element values are shared (they are
        /// never changed in place).
        /// </summary>
        public DicomDataset Clone()
        {
            DicomDataset copy = new DicomDataset();
            foreach (DicomItem item in this)
                copy.AddOrUpdate(item is DicomSequence sequence ? sequence.Clone() : item);
            return copy;
        }

        public IEnumerator<DicomItem> GetEnumerator() => m_Items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private DicomItem Get(DicomTag tag)
        {
            DicomItem item;
            if (!m_Items.TryGetValue((uint)tag, out item))
                throw new KeyNotFoundException("Tag " + tag + " not found in dataset");
            return item;
        }

        /// <summary>
        /// Text is read with the invariant culture (DS, IS); numbers become text the same way.
        /// </summary>
        private static T Convert<T>(object value)
        {
            if (value is T same)
                return same;
            if (value is string text)
                value = text.Trim(' ', '\0');
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
