// Stand-in for the fo-dicom toolkit (not served here): the DICOM tag, with value equality, the
// numeric casts and the few dictionary tags that the wrappers, FileTarget, DirectorySource and the
// STOW-RS server stand-in use.
using System.Collections.Generic;

namespace FellowOakDicom
{
    public sealed class DicomTag
    {
        // VRs of the dictionary tags below; must stay above them (static fields start in order).
        private static readonly Dictionary<uint, string> s_DictionaryVRs = new Dictionary<uint, string>();

        public static readonly DicomTag ImageType = Known(0x0008, 0x0008, "CS");
        public static readonly DicomTag SOPClassUID = Known(0x0008, 0x0016, "UI");
        public static readonly DicomTag SOPInstanceUID = Known(0x0008, 0x0018, "UI");
        public static readonly DicomTag RetrieveURL = Known(0x0008, 0x1190, "UR");
        public static readonly DicomTag ReferencedSOPInstanceUID = Known(0x0008, 0x1155, "UI");
        public static readonly DicomTag FailedSOPSequence = Known(0x0008, 0x1198, "SQ");
        public static readonly DicomTag ReferencedSOPSequence = Known(0x0008, 0x1199, "SQ");
        public static readonly DicomTag StudyInstanceUID = Known(0x0020, 0x000D, "UI");
        public static readonly DicomTag SeriesInstanceUID = Known(0x0020, 0x000E, "UI");
        public static readonly DicomTag NumberOfFrames = Known(0x0028, 0x0008, "IS");
        public static readonly DicomTag Rows = Known(0x0028, 0x0010, "US");
        public static readonly DicomTag Columns = Known(0x0028, 0x0011, "US");
        public static readonly DicomTag TotalPixelMatrixColumns = Known(0x0048, 0x0006, "UL");
        public static readonly DicomTag TotalPixelMatrixRows = Known(0x0048, 0x0007, "UL");
        public static readonly DicomTag PlanePositionSlideSequence = Known(0x0048, 0x021A, "SQ");
        public static readonly DicomTag ColumnPositionInTotalImagePixelMatrix = Known(0x0048, 0x021E, "SL");
        public static readonly DicomTag RowPositionInTotalImagePixelMatrix = Known(0x0048, 0x021F, "SL");
        public static readonly DicomTag PerFrameFunctionalGroupsSequence = Known(0x5200, 0x9230, "SQ");

        public ushort Group { get; }
        public ushort Element { get; }

        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        /// <summary>
        /// The callers have already resolved the private block into the element number, so the
        /// creator is not needed to find the element.
        /// </summary>
        public DicomTag(ushort group, ushort element, string privateCreator) : this(group, element)
        {
        }

        /// <summary>
        /// The VR the dictionary gives this tag: LO for a private creator slot (gggg,0010-00FF),
        /// null when the tag is not known here.
        /// </summary>
        internal string DictionaryVR
        {
            get
            {
                if ((Group & 1) == 1 && Element >= 0x10 && Element <= 0xFF)
                    return "LO";
                string vr;
                return s_DictionaryVRs.TryGetValue((uint)this, out vr) ? vr : null;
            }
        }

        public static explicit operator uint(DicomTag tag) => ((uint)tag.Group << 16) | tag.Element;

        public static explicit operator DicomTag(uint tag) => new DicomTag((ushort)(tag >> 16), (ushort)tag);

        public override bool Equals(object obj) => obj is DicomTag other && other.Group == Group && other.Element == Element;

        public override int GetHashCode() => (int)(uint)this;

        public override string ToString() => $"({Group:X4},{Element:X4})";

        private static DicomTag Known(ushort group, ushort element, string vr)
        {
            DicomTag tag = new DicomTag(group, element);
            s_DictionaryVRs[(uint)tag] = vr;
            return tag;
        }
    }
}
