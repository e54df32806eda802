/*
 * Presents a DICOM sequence whose items are pulled one at a time from an external callback instead
 * of all being held in memory together. GetEnumerator and StoringEnumerator call the item callback
 * set by one constructor, and PFEnumerator calls the data callback set by the other. Each loop
 * runs until the callback reports a concatenation boundary. Every item the callback flags as not
 * to be stored only raises m_NotStoredCount, so Count reports in-memory items plus skipped ones,
 * while the indexer reaches only items the base sequence actually holds.
 */
using _fenlaVik.Interfaces;
using _fenlaVik.VRs;
using FellowOakDicom;
using System;
using System.Collections.Generic;

namespace FellowOakDicomAPIWrapper
{
    // This class is to handle the cases where we do not expect to have enough memory
    // to have all the DICOM files in the memory at the same time
    public class DcmHugeSequence : DcmSequence, IDcmHugeSequence
    {
        #region Attributes
        /// <summary>
        /// Set only by the first public constructor and read by GetEnumerator and
        /// StoringEnumerator; PFEnumerator uses the data callback below instead.
        /// </summary>
        private ItemGetterCallbackType m_ExternalMetaFrameGetter;
        private DataGetterCallbackType m_ExternalMetaDataGetter;

        /// <summary>
        /// Counts items that were handed out but flagged as not to be stored; Count adds it to the
        /// in-memory count and Clear resets it.
        /// </summary>
        private int m_NotStoredCount = 0;

        #endregion

        #region Properties

        // To support the existing interfaces
        // implicit type conversion
        public IEnumerator<DicomDataset> GetEnumerator()
        {
            bool DontStore = false;

            DcmDataSet DS = null;
            bool IsConcatLimit = false;
            while (!IsConcatLimit)
            {
                // The first argument is true only while Count is zero: after one skipped item
                // m_NotStoredCount is 1 and later calls pass false. Kept items are added nowhere
                // on this path, so only skipped items move Count. A result that is not a
                // DcmDataSet also comes out as null here.
                DS = m_ExternalMetaFrameGetter(Count == 0, out DontStore, out IsConcatLimit) as DcmDataSet;
                if (DS == null)
                {
                    // A null item is accepted only at a concatenation boundary. A non-null item
                    // returned together with the boundary flag is still yielded, and the loop then
                    // ends.
                    if (!IsConcatLimit)
                        throw new InvalidOperationException("The item can only be null on concatenation boundary!");
                    yield break;
                }

                // Registering this sequence as parent lets later size changes of the dataset reach
                // this sequence's estimate and, through it, its own parents.
                DS.AddParent(this);
                OnSizeIncreased(DS.AccumulatedSizeChanges);

                if (DontStore)
                    m_NotStoredCount++;

                yield return DS;
            }
        }

        public IEnumerable<DicomDataset> StoringEnumerator
        {
            get
            {
                bool DontStore = false;

                DcmDataSet DS = null;
                bool IsConcatLimit = false;
                while (!IsConcatLimit)
                {
                    DS = m_ExternalMetaFrameGetter(Count == 0, out DontStore, out IsConcatLimit) as DcmDataSet;
                    if (DS == null)
                    {
                        if (!IsConcatLimit)
                            throw new InvalidOperationException("The item can only be null on concatenation boundary!");
                        yield break;
                    }

                    DS.AddParent(this);
                    OnSizeIncreased(DS.AccumulatedSizeChanges);

                    // Unlike GetEnumerator, this path also puts a kept item into the wrapped
                    // fo-dicom sequence, so those items stay in memory.
                    if (DontStore)
                        m_NotStoredCount++;
                    else
                        AddToInternalSequence(DS);

                    yield return DS;
                }
            }
        }

        public IEnumerable<PerFrameFunctionalGroupSequence> PFEnumerator
        {
            get
            {
                bool DontStore = false;

                IFunctionalGroupsDataType DS;
                bool IsConcatLimit = false;
                while (!IsConcatLimit)
                {
                    // Unlike the other two enumerators, the items here are not datasets, so no
                    // parent link or size change is recorded; each result is reshaped into a new
                    // PerFrameFunctionalGroupSequence.
                    DS = m_ExternalMetaDataGetter(Count == 0, out DontStore, out IsConcatLimit);
                    if (DS == null)
                    {
                        if (!IsConcatLimit)
                            throw new InvalidOperationException("The item can only be null on concatenation boundary!");
                        yield break;
                    }

                    if (DontStore)
                        m_NotStoredCount++;

                    // A negative identifier is passed on as an empty string: 3 becomes "3" and -1
                    // becomes "".
                    string s = DS.OpticalPathIdentifier>=0 ? DS.OpticalPathIdentifier.ToString() : "";


                    PerFrameFunctionalGroupSequence fgs = new PerFrameFunctionalGroupSequence(
                           DS.XOffsetinSlideCoordinateSystemAsString,
                           DS.YOffsetinSlideCoordinateSystemAsString, 
                           DS.ZOffsetinSlideCoordinateSystemAsString, 
                           DS.ColumnPositionInTotalImagePixelMatrix, 
                           DS.RowPositionInTotalImagePixelMatrix, 
                           s
                        );

                    yield return fgs;
                }
            }
        }

        public override int Count
        {
            get 
            {
                // Example: 5 items in the base sequence and 3 skipped ones give a Count of 8.
                return base.Count + m_NotStoredCount; 
            }
        }

        public override IDcmDataSet this[int Index]
        {
            get
            {
                // Only items held in memory can be indexed, so an index from InMemoryCount up to
                // Count - 1 is rejected even though Count includes it. Negative indexes go on to
                // the base indexer.
                if (Index > base.Count - 1)
                    throw new ArgumentException("The index given was greater than the number of items stored in memory!");
                return base[Index];
            }
        }
        #endregion

        public override object Clone(bool Deep)
        {
            if (!Deep)
                return this.MemberwiseClone();

            // The private constructor builds an empty sequence with the same tag and DeepCopyTo
            // copies the base items into it. The counter and both callbacks are then shared, so
            // the clone pulls from the same sources.
            DcmHugeSequence Return = new DcmHugeSequence((Keyword)(uint)m_WrappedSQ.Tag);
            DeepCopyTo(Return);

            Return.m_NotStoredCount = m_NotStoredCount;
            Return.m_ExternalMetaFrameGetter=m_ExternalMetaFrameGetter;
            Return.m_ExternalMetaDataGetter = m_ExternalMetaDataGetter;
            return Return;
        }


        #region constructors and deconstructor
        public DcmHugeSequence(ItemGetterCallbackType MetaFrameGetter, Keyword tag)
            : base(tag)
        {
            m_ExternalMetaFrameGetter = MetaFrameGetter;
        }

        public DcmHugeSequence(DataGetterCallbackType MetaDataGetter, Keyword tag)
            : base(tag)
        {
            m_ExternalMetaDataGetter = MetaDataGetter;
        }
        #endregion

        #region Public functions

        public int InMemoryCount
        {
            get
            {
                return base.Count;
            }
        }

        public override void Clear()
        {
            base.Clear();
            // Resetting the skipped counter together with the base items brings Count back to
            // zero.
            m_NotStoredCount = 0;
        }
        #endregion

        private DcmHugeSequence(Keyword tag) 
            : base(tag)
        {
        }
    }
}
