/*
 * Wraps a fo-dicom DicomSequence together with a local list of wrapper datasets and keeps an
 * over-estimated byte size that is pushed up to every registered parent dataset. Add puts an item
 * into both the list and the wrapped sequence, links this sequence as the item's parent and adds
 * the item's size. Remove and Clear undo those links and subtract sizes. Count and the indexer
 * read the wrapped sequence whenever one exists and fall back to the local list otherwise;
 * BuildWrappedSequence can create that wrapped sequence later from the list.
 */
using _fenlaVik.Interfaces;
using FellowOakDicom;
using System;
using System.Collections.Generic;

namespace FellowOakDicomAPIWrapper
{
    public class DcmSequence : IDcmSequence
    {
        #region Attributes
        private List<DcmDataSet> m_Items = new List<DcmDataSet>();
        /// <summary>
        /// Baseline size counted for the sequence attribute itself; Init starts the estimate at
        /// this value and Clear returns it to this value.
        /// </summary>
        private const ulong c_OverEstimatedAttributeOverheadSize = 16; //  8E39 0001 3F2B 0000 8E39 0004 4F42 0000

        /// <summary>
        /// Created lazily on the first AddParent, so a sequence that never gets a parent keeps it
        /// null and skips parent propagation.
        /// </summary>
        private List<DcmDataSet> m_Parents = null;

        /// <summary>
        /// Handed out as-is through the implicit conversion below. The public constructor always
        /// creates it, while the internal constructor takes whatever fo-dicom sequence it is given.
        /// </summary>
        protected DicomSequence m_WrappedSQ;
        #endregion

        #region constructors and deconstructor
        public DcmSequence(Keyword tag)
        {
            m_WrappedSQ = new DicomSequence((DicomTag)(uint)tag);
            
            Init();
        }
        #endregion

        #region Properties

        public void Add(IDcmDataSet Item, bool DeepCopy = false)
        {
            DcmDataSet ds = Item as DcmDataSet;
            // With DeepCopy the stored wrapper is a clone, so later changes to the caller's
            // dataset do not reach this sequence.
            if (DeepCopy)
                ds = (DcmDataSet)ds.Clone(true);

            m_Items.Add(ds);
            // This is to enable the dataset to know about any change that may happen in the future
            // despite NOT having any control over changes to the dataset that get to the embedded
            // sequences
            if (m_WrappedSQ != null)
                ExceptionUtilities.WrapException(() => m_WrappedSQ.Items.Add(ds));

            ds.AddParent(this);
            // The item's accumulated size is added here and forwarded to this sequence's parents.
            OnSizeIncreased(ds.AccumulatedSizeChanges);
        }

        public virtual int Count
        {
            get
            {
                CheckState();
                return GetCount();
            }
        }

        /// <summary>
        /// One lock shared by all sequences, used only so that each m_Parents list is created once.
        /// </summary>
        private static object s_ParentsLock = new object();

        public virtual IDcmDataSet this[int Index]
        {
            get
            {
                CheckState();
                if (m_WrappedSQ != null)
                    return new DcmDataSet(ExceptionUtilities.Try(() => m_WrappedSQ.Items[Index]));

                return m_Items[Index];
            }
        }
        #endregion

        #region Standard non-critical functions of the interface

        public object Clone()
        {
            return Clone(false);
        }

        public virtual object Clone(bool Deep)
        {
            if (!Deep)
                return this.MemberwiseClone();

            // The new DcmSequence wraps a new DicomSequence of the same tag, and m_Items is copied
            // deeply into it.
            DcmSequence Return = new DcmSequence((Keyword)(uint)m_WrappedSQ.Tag);
            DeepCopyTo(Return);
            return Return;
        }

        public bool Remove(IDcmDataSet Item)
        {
            CheckState();
            // The indexer hands out new wrappers, so the stored wrapper of the same fo-dicom
            // dataset is the one removed.
            DicomDataset Wrapped = Item as DcmDataSet;
            Item = m_Items.Find(ds => (DicomDataset)ds == Wrapped) ?? Item;
            Item.OnDeletedFrom(this);
            // Items are removed from m_Items and from the wrapped sequence, which GetCount and the
            // indexer read from when it exists.
            bool Return = m_Items.Remove(Item as DcmDataSet);
            m_WrappedSQ?.Items.Remove(Item as DcmDataSet);
            // Sizes are subtracted only when the wrapper was found in the local list.
            if (Return)
                OnSizeDecreased(Item.AccumulatedSizeChanges);
            return Return;
        }
        #endregion

        #region Internal functions

        internal void BuildWrappedSequence(DicomTag tag)
        {
            if (m_WrappedSQ != null)
                return;

            lock (m_Items)
            {
                // Checked both before and after taking the lock so that two threads cannot both
                // build a wrapped sequence. Once it is built, the local items are copied into it
                // in list order.
                if (m_WrappedSQ != null)
                    return;

                ExceptionUtilities.WrapException(() =>
                {
                    m_WrappedSQ = new DicomSequence(tag);
                    foreach (DcmDataSet ds in m_Items)
                        m_WrappedSQ.Items.Add(ds);
                });
            }
        }

        internal DcmSequence(DicomSequence WrappedSQ)
        {
            m_WrappedSQ = WrappedSQ;
            Init();
        }
        #endregion

        #region Private Properties
        public ulong OverEstimatedSize { get; set; }
        #endregion

        #region public internal function
        internal void AddParent(DcmDataSet Parent)
        {
            if (Parent == null)
                return;

            if (m_Parents == null)
            {
                // Same double check as BuildWrappedSequence: only the thread that finds the list
                // still missing inside the lock creates it.
                lock (s_ParentsLock)
                {
                    if (m_Parents == null)
                        m_Parents = new List<DcmDataSet>();
                }
            }

            lock (m_Parents)
                m_Parents.Add(Parent);
        }

        internal void OnDeletedFrom(DcmDataSet FormerParent)
        {
            m_Parents.Remove(FormerParent);
        }

        internal void OnSizeDecreased(ulong SizeDecrement)
        {
            OverEstimatedSize -= SizeDecrement;
            DecreaseParentSize(SizeDecrement);
        }

        internal void OnSizeIncreased(ulong SizeIncrement)
        {
            // Example: an estimate of 40 with an increment of 24 becomes 64, and each parent
            // receives the same 24.
            OverEstimatedSize += SizeIncrement;
            IncreaseParentSize(SizeIncrement);
        }

        public virtual void Clear()
        {
            if (m_WrappedSQ != null)
                m_WrappedSQ.Items.Clear();

            // The local items go too, and each stops passing its size changes to this sequence.
            for (int i = m_Items.Count - 1; i >= 0; i--)
            {
                m_Items[i].OnDeletedFrom(this);
                m_Items.RemoveAt(i);
            }
            m_Items.Clear();

            // Parents lose everything above the baseline: an estimate of 116 sends a decrease of
            // 100, and the estimate is then reset to 16.
            OnSizeDecreased(OverEstimatedSize - c_OverEstimatedAttributeOverheadSize);
            OverEstimatedSize = c_OverEstimatedAttributeOverheadSize;

        }

        public static implicit operator DicomSequence(DcmSequence Sequence)
        {
            // Returns the wrapped fo-dicom object itself, so changes made through either side are
            // seen by the other.
            return Sequence.m_WrappedSQ;
        }

        #endregion

        #region protected internal functions
        protected internal void AddToInternalSequence(DcmDataSet dcmDataSet)
        {
            ExceptionUtilities.WrapException(() =>
            {
                // Only the wrapped sequence receives the item and m_Items is left unchanged, so
                // the item can be reached through the wrapped sequence alone.
                m_WrappedSQ.Items.Add(dcmDataSet);
            });
        }

        protected internal void DeepCopyTo(DcmSequence NewSequence)
        {
            foreach (DcmDataSet ds in m_Items)
                NewSequence.Add(ds, true);
            // Each deep Add grows the new estimate item by item; this assignment replaces that
            // running total with the source's value.
            NewSequence.OverEstimatedSize = this.OverEstimatedSize;
        }
        #endregion

        #region Private Functions
        private void Init()
        {
            OverEstimatedSize = c_OverEstimatedAttributeOverheadSize;
        }

        private void CheckState()
        {
        }

        private void IncreaseParentSize(ulong SizeDiff)
        {
            if (m_Parents == null)
                return;

            foreach (DcmDataSet ds in m_Parents)
                ds.OnSizeIncreased(SizeDiff);
        }

        private void DecreaseParentSize(ulong SizeDiff)
        {
            if (m_Parents == null)
                return;

            foreach (DcmDataSet ds in m_Parents)
                ds.OnSizeDecreased(SizeDiff);
        }
        #endregion

        public int GetCount()
        {
            // The wrapped sequence takes precedence, so items added only through
            // AddToInternalSequence are counted too.
            if (m_WrappedSQ != null)
                return m_WrappedSQ.Items.Count;
            return m_Items.Count;
        }
    }
}
