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
    }

    public interface IDcmHugeSequence : IDcmSequence
    {
    }

    public interface IDcmPrivateBlock
    {
    }

    public interface IDcmUtilities
    {
        /// <summary>
        /// The ReferencedSOPInstanceUIDs of a STOW-RS JSON response's ReferencedSOPSequence; null
        /// when there are none or the JSON cannot be read.
        /// </summary>
        List<string> GetSuccessfullyUploadedInstanceUIDListFromJson(string json);
        List<string> GetRetrieveURLListFromJson(string json);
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
