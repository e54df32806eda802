using _fenlaVik.Interfaces;
using _fenlaVik.VRs;
using FellowOakDicom;
using System;
using System.Globalization;

namespace FellowOakDicomAPIWrapper
{
    /// <summary>
    /// We are able to construct a private block with a target calss derivation.
    /// This class is very experimental so IMPORTANT: use it with care because it violates
    /// the rule that we can only add a private creator tag to a dataset ONLY while saving
    /// the dataset.
    /// The removal of the need to do so is only for easy interop with fo-dicom and the viewer.
    /// Therefore, the functions like Exists() is added to do minimal damage to the application
    /// logic because the private block allocated by this class even might not exist when the time
    /// to save the dataset come.
    /// * Do not rely on Exist()
    /// * Better to make sure you handle the cases where the private creator is not found.
    /// * Call Exists() if you can figure out a reasonable way to recover when the Private
    ///   creator does not exist and you have done your measurements while testing your logic
    /// </summary>
    public class DcmPrivateBlock : IDcmPrivateBlock
    {
        #region Attributes
        private DicomDataset m_ContainingDataset;

        private int m_Group;
        private string m_PrivateIdentificationCode;
        private string m_PrivateCreator;
        private bool m_IsBlockCodeForced;
        private byte m_ForcedBlockCode;

        private int m_BlockCode;

        /// <summary>
        /// Values set through Set are kept here with the placeholder block 0x10 until MergeTo moves
        /// them to the block code it picks.
        /// </summary>
        DcmDataSet m_Representation = new DcmDataSet();

        #endregion

        /// <summary>
        /// Only the lookup constructor can set this to false.
        /// </summary>
        public bool IsCreatorFound { get; private set; } = true;

        #region constructors and destructor

        public DcmPrivateBlock(string PrivateIdentificationCode, int Group, byte ForcedBlockCode)
        {
            // Block codes 0x00 to 0x0F cannot hold a private creator, so the lowest allowed value
            // is 0x10.
            if (ForcedBlockCode<16)
                throw new ArgumentException("The block code of the private creator cannot be less than 0x10!");

            m_IsBlockCodeForced = true;
            m_ForcedBlockCode = ForcedBlockCode;

            Init(PrivateIdentificationCode, Group);
        }

        public DcmPrivateBlock(string PrivateIdentificationCode, int Group)
        {
            Init(PrivateIdentificationCode, Group);
        }

        // Derived from a containing dataset
        // This will invalidate the constructors per design
        // All set, has to be taken up at the disk accesser
        public DcmPrivateBlock(string Creator, int Group, IDcmDataSet ContainingDataset, bool IsMandatory = true)
        {
            // Looks for the creator in every creator slot (gggg,0010) to (gggg,00FF) and takes the
            // first match. The block code found then becomes the high byte of the element numbers
            // this block reads.
            for (int i = 0x10; i <= 0xFF; i++)
            {
                if (ContainingDataset.Get<string>(Group, i) != Creator)
                    continue;

                m_ContainingDataset = ContainingDataset as DcmDataSet;
                m_Group = Group;
                m_BlockCode = i;
                m_PrivateCreator = Creator;
                return;
            }


            // With IsMandatory false the object is still created, but the containing dataset stays
            // null, so the getters depend on ExceptionUtilities.Try handling the failure.
            IsCreatorFound = false;
            if (IsMandatory)
                throw new ArgumentException("Wished creator not found");
        }
        #endregion

        public void Set(byte ElementWithinBlock, double Value, VRs VR, bool DeepCopy = false)
        {
            // The double is written with the invariant culture and passed through FitInto16Chars,
            // matching the 16-character limit of DS values.
            Set(ElementWithinBlock, TypeHelper.FitInto16Chars(Value.ToString(CultureInfo.InvariantCulture)),
                VR, DeepCopy);
        }

        public void Set<T>(byte ElementWithinBlock, T Value, VRs VR, bool DeepCopy = false)
        {
            // The element is stored under block 0x10, so ElementWithinBlock 0x05 becomes
            // (gggg,1005). MergeTo moves it to the block code it actually uses.
            m_Representation.Set<T>(m_Group, 0x1000 | ElementWithinBlock, Value, DeepCopy, VR.ToString());
        }

        public bool Exists(int ElemCode)
        {
            return ExceptionUtilities.Try(() =>
            {
                // The element number is the block code in the high byte plus ElemCode in the low
                // byte. For example block 0x11 and ElemCode 0x05 give 0x1105.
                return m_ContainingDataset.Contains(new DicomTag((ushort)m_Group, (ushort)((m_BlockCode << 8) | ElemCode),
                    m_PrivateCreator));
            });
        }

        public T GetWithValueType<T>(int ElemCode)
        {
            return ExceptionUtilities.Try(() =>
            {
                return m_ContainingDataset.GetValue<T>(new DicomTag((ushort)m_Group, (ushort)((m_BlockCode << 8) | ElemCode),
                    m_PrivateCreator), 0);
            });
        }

        public T GetWithSingleValueType<T>(int ElemCode)
        {
            return GetWithValueType<T>(ElemCode);
        }

        public T Get<T>(int ElemCode)
        {
            return ExceptionUtilities.Try(() =>
            {
                return m_ContainingDataset.GetValue<T>(new DicomTag((ushort)m_Group, (ushort)((m_BlockCode << 8) | ElemCode),
                    m_PrivateCreator), 0);
            });
        }

        public T[] GetValues<T>(int ElemCode)
        {
            return ExceptionUtilities.Try(() =>
            {
                return m_ContainingDataset.GetValues<T>(new DicomTag((ushort)m_Group, (ushort)((m_BlockCode << 8) | ElemCode),
                    m_PrivateCreator));
            });
        }


        public IDcmSequence GetWrappedSequence(int ElemCode)
        {
            return ExceptionUtilities.Try<IDcmSequence>(() =>
            {
                return new DcmSequence(m_ContainingDataset.GetSequence(new DicomTag((ushort)m_Group, (ushort)((m_BlockCode << 8) | ElemCode),
                    m_PrivateCreator)));
            });
        }

        // Its getting very cumbersome to assume and dilude between private and standard tags
        public void MergeTo(IDcmDataSet Target, bool DeepCopy = false)
        {
            byte BlockCodeUsed;
            DcmDataSet TargetDS=Target as DcmDataSet;
            if (m_IsBlockCodeForced)
            {
                // A forced code that is already in use is rejected, so an existing creator is
                // never overwritten.
                if (TargetDS.ContainsTag(m_Group, m_ForcedBlockCode))
                    throw new ArgumentException("The private block is already reserved with a code of " + m_ForcedBlockCode.ToString());

                BlockCodeUsed = m_ForcedBlockCode;
            }
            else
            {
                // Takes the lowest free creator slot from 0x10 upward, so an earlier gap is filled
                // before a later one.
                int i = 0x10;
                for (; i <= 0xFF; i++)
                {
                    if (!TargetDS.ContainsTag(m_Group, i))
                        break;
                }

                if (i > 0xFF)
                    throw new InvalidOperationException("No free reservable private block found!");

                BlockCodeUsed = (byte)i;
            }

            // The creator element goes in first, then the stored values are moved to the chosen
            // block.
            Target.Set<string>(m_Group, BlockCodeUsed, m_PrivateIdentificationCode, DeepCopy: DeepCopy);
            DcmDataSet.MergeDataset(m_Representation, TargetDS, DeepCopy, BlockCodeUsed);
        }

        public Keyword GetKeyword(byte Element)
        {
            // Always uses block 0x10, matching how Set stores values before merging, not the block
            // code used when merging.
            return (Keyword)((m_Group << 16) | 0x1000 | Element);
        }

        private void Init(string PrivateIdentificationCode, int Group)
        {
            // Private groups must be odd. Even groups belong to the standard.
            if ((Group & 1) == 0)
                throw new ArgumentException("The group ID has to be odd!");
            // The upper check excludes 0xFFFF only, so odd groups up to 0xFFFD pass. The message
            // also states the lower bound as 0x9.
            if (Group < 0x09 || Group >= 0xFFFF)
                throw new ArgumentException("The range of Group IDs has to fall between 0x9 and 0xFFFD!");

            m_PrivateIdentificationCode = PrivateIdentificationCode;
            m_Group = Group;
        }
    }
}
