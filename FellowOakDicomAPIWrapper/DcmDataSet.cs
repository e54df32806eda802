using _fenlaVik.Interfaces;
using FellowOakDicom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FellowOakDicomAPIWrapper
{
    /// <summary>
    /// Wraps a fo-dicom DicomDataset by reference and keeps an overestimated encoded size, which it
    /// passes up to the sequences that contain it (the mirror of DcmSequence's parent links).
    /// </summary>
    public class DcmDataSet : IDcmDataSet
    {
        #region Attributes
        /// <summary>
        /// Per-attribute overhead, as in DcmSequence.
        /// </summary>
        private const ulong c_OverEstimatedAttributeOverheadSize = 16;

        private DicomDataset m_WrappedDS;

        private List<DcmSequence> m_Parents = new List<DcmSequence>();
        #endregion

        #region constructors and deconstructor
        public DcmDataSet()
            : this(new DicomDataset())
        {
        }

        public DcmDataSet(DicomDataset Wrapped)
        {
            m_WrappedDS = Wrapped;
            AccumulatedSizeChanges = EstimateSize(Wrapped);
        }
        #endregion

        #region Properties
        public ulong AccumulatedSizeChanges { get; private set; }

        public string InstanceUID
        {
            get
            {
                return Get<string>(0x0008, 0x0018);
            }
        }
        #endregion

        public T Get<T>(Keyword tag)
        {
            return Get<T>((int)tag >> 16, (int)tag & 0xFFFF);
        }

        public T Get<T>(int Group, int Element)
        {
            return m_WrappedDS.GetValueOrDefault<T>(new DicomTag((ushort)Group, (ushort)Element), 0, default);
        }

        /// <summary>
        /// A DcmSequence value is stored under its own tag, by reference (or as a deep copy with
        /// DeepCopy); an array gives one value per entry, except byte[], which is one binary value.
        /// </summary>
        public void Set<T>(int Group, int Element, T Value, bool DeepCopy = false, string VR = null)
        {
            DicomItem item;
            if (Value is DcmSequence sequence)
            {
                item = DeepCopy ? ((DicomSequence)sequence).Clone() : (DicomSequence)sequence;
                if (!DeepCopy)
                    sequence.AddParent(this);
            }
            else if (Value is Array values && !(Value is byte[]))
                item = new DicomItem(new DicomTag((ushort)Group, (ushort)Element), VR, values.Cast<object>().ToArray());
            else
                item = new DicomItem(new DicomTag((ushort)Group, (ushort)Element), VR, Value);
            SetItem(item);
        }

        public bool ContainsTag(int Group, int Element)
        {
            return m_WrappedDS.Contains(new DicomTag((ushort)Group, (ushort)Element));
        }

        public object Clone(bool Deep)
        {
            if (!Deep)
                return this.MemberwiseClone();
            return new DcmDataSet(m_WrappedDS.Clone());
        }

        /// <summary>
        /// Copies every element of Source into Target. Private data elements of the placeholder
        /// block 0x10, (gggg,10xx), move to block BlockCode: (gggg,bbxx).
        /// </summary>
        public static void MergeDataset(DcmDataSet Source, DcmDataSet Target, bool DeepCopy, byte BlockCode)
        {
            DicomDataset source = DeepCopy ? Source.m_WrappedDS.Clone() : Source.m_WrappedDS;
            foreach (DicomItem item in source)
            {
                DicomTag tag = item.Tag;
                if ((tag.Group & 1) == 1 && (tag.Element >> 8) == 0x10)
                    tag = new DicomTag(tag.Group, (ushort)((BlockCode << 8) | (tag.Element & 0xFF)));

                if (item is DicomSequence sequence)
                    Target.SetItem(new DicomSequence(tag, sequence.Items.ToArray()));
                else
                    Target.SetItem(new DicomItem(tag, item.ValueRepresentation, item.Values));
            }
        }

        public static implicit operator DicomDataset(DcmDataSet DataSet)
        {
            return DataSet?.m_WrappedDS;
        }

        #region internal functions
        internal void AddParent(DcmSequence Parent)
        {
            m_Parents.Add(Parent);
        }

        public void OnDeletedFrom(IDcmSequence FormerParent)
        {
            m_Parents.Remove(FormerParent as DcmSequence);
        }

        internal void OnSizeIncreased(ulong SizeIncrement)
        {
            AccumulatedSizeChanges += SizeIncrement;
            foreach (DcmSequence sq in m_Parents)
                sq.OnSizeIncreased(SizeIncrement);
        }

        internal void OnSizeDecreased(ulong SizeDecrement)
        {
            AccumulatedSizeChanges -= SizeDecrement;
            foreach (DcmSequence sq in m_Parents)
                sq.OnSizeDecreased(SizeDecrement);
        }
        #endregion

        #region Private Functions
        private void SetItem(DicomItem Item)
        {
            ulong oldSize = EstimateSize(m_WrappedDS.GetDicomItem<DicomItem>(Item.Tag));
            ulong newSize = EstimateSize(Item);
            m_WrappedDS.AddOrUpdate(Item);
            if (newSize >= oldSize)
                OnSizeIncreased(newSize - oldSize);
            else
                OnSizeDecreased(oldSize - newSize);
        }

        private static ulong EstimateSize(DicomDataset DataSet)
        {
            ulong size = 0;
            foreach (DicomItem item in DataSet)
                size += EstimateSize(item);
            return size;
        }

        /// <summary>
        /// The overhead plus, per value, the bytes of a binary value or its text length + 1; a
        /// sequence counts the sizes of its items.
        /// </summary>
        private static ulong EstimateSize(DicomItem Item)
        {
            if (Item == null)
                return 0;
            ulong size = c_OverEstimatedAttributeOverheadSize;
            if (Item is DicomSequence sequence)
                foreach (DicomDataset ds in sequence.Items)
                    size += EstimateSize(ds);
            else
                foreach (object value in Item.Values)
                    size += value is byte[] bytes ? (ulong)bytes.Length : (ulong)Convert.ToString(value).Length + 1;
            return size;
        }
        #endregion
    }
}
