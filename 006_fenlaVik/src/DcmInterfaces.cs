using _fenlaVik.VRs;
using System;
using System.Collections.Generic;

namespace _fenlaVik.Interfaces
{
    /// <summary>
    /// Attribute keywords. Each value is the tag number (group &lt;&lt; 16) | element, so a keyword
    /// and a tag convert into each other by plain casts.
    /// </summary>
    public enum Keyword
    {
        STDUID = 0x0020000D
    }

    /// <summary>
    /// A DICOM data set that knows the sequences containing it and passes its size changes up to them.
    /// </summary>
    public interface IDcmDataSet
    {
        /// <summary>
        /// The first value converted to T; default when the element is absent.
        /// </summary>
        T Get<T>(Keyword tag);
        T Get<T>(int Group, int Element);

        /// <summary>
        /// Adds or replaces the element. With no VR given the dictionary's VR is used; a private
        /// creator slot (gggg,0010-00FF) is LO.
        /// </summary>
        void Set<T>(int Group, int Element, T Value, bool DeepCopy = false, string VR = null);

        /// <summary>
        /// The SOP Instance UID (0008,0018).
        /// </summary>
        string InstanceUID { get; }

        void OnDeletedFrom(IDcmSequence FormerParent);

        /// <summary>
        /// The over-estimated encoded size, as it was passed up to the containing sequences.
        /// </summary>
        ulong AccumulatedSizeChanges { get; }
    }

    public interface IDcmSequence : ICloneable
    {
        void Add(IDcmDataSet Item, bool DeepCopy = false);
        int Count { get; }
        IDcmDataSet this[int Index] { get; }
        object Clone(bool Deep);
        bool Remove(IDcmDataSet Item);
        ulong OverEstimatedSize { get; set; }
        void Clear();
        int GetCount();
    }

    public interface IDcmHugeSequence : IDcmSequence
    {
        int InMemoryCount { get; }
        IEnumerable<PerFrameFunctionalGroupSequence> PFEnumerator { get; }
    }

    public interface IDcmPrivateBlock
    {
        bool IsCreatorFound { get; }
        void Set(byte ElementWithinBlock, double Value, VRs.VRs VR, bool DeepCopy = false);
        void Set<T>(byte ElementWithinBlock, T Value, VRs.VRs VR, bool DeepCopy = false);
        bool Exists(int ElemCode);
        T GetWithValueType<T>(int ElemCode);
        T GetWithSingleValueType<T>(int ElemCode);
        T Get<T>(int ElemCode);
        T[] GetValues<T>(int ElemCode);
        IDcmSequence GetWrappedSequence(int ElemCode);
        void MergeTo(IDcmDataSet Target, bool DeepCopy = false);
        Keyword GetKeyword(byte Element);
    }

    public interface IDcmUtilities
    {
        IDcmDataSet ConvertJsonStringToDicom(string json, bool autoValidate = true);

        /// <summary>
        /// The ReferencedSOPInstanceUIDs of a STOW-RS JSON response's ReferencedSOPSequence; null
        /// when there are none or the JSON cannot be read.
        /// </summary>
        List<string> GetSuccessfullyUploadedInstanceUIDListFromJson(string json);
        List<string> GetRetriveURLListFromJson(string json);
        List<string> GetFailUploadedInstanceUIDListFromJson(string json);
    }

    /// <summary>
    /// Geometry of one frame for its per-frame functional groups.
    /// </summary>
    public interface IFunctionalGroupsDataType
    {
        /// <summary>
        /// Negative when the frame has no optical path.
        /// </summary>
        int OpticalPathIdentifier { get; }
        string XOffsetinSlideCoordinateSystemAsString { get; }
        string YOffsetinSlideCoordinateSystemAsString { get; }
        string ZOffsetinSlideCoordinateSystemAsString { get; }

        /// <summary>
        /// 1-based.
        /// </summary>
        int ColumnPositionInTotalImagePixelMatrix { get; }
        int RowPositionInTotalImagePixelMatrix { get; }
    }

    /// <summary>
    /// Supplies the next item on demand. Null is allowed only with IsConcatLimit set, which marks
    /// the last item of a concatenation.
    /// </summary>
    public delegate IDcmDataSet ItemGetterCallbackType(bool IsFirst, out bool DontStore, out bool IsConcatLimit);

    /// <summary>
    /// Like ItemGetterCallbackType, but yields the frame geometry instead of a data set.
    /// </summary>
    public delegate IFunctionalGroupsDataType DataGetterCallbackType(bool IsFirst, out bool DontStore, out bool IsConcatLimit);
}
