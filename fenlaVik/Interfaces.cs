using _fenlaVik.Interfaces;
using _fenlaVik.VRs;
using System;
using System.Linq;

namespace _fenlaVik
{
    /// <summary>
    /// Provides the frames and instances parsed from relevant data sources.
    /// </summary>
    public interface IDirectorySource : ISource
    {
        /// <summary>
        /// Gets an in-memory bool (not async) value on whether the extended focus image is used, so that the client knows how to access the supersets of WSI data objects.
        /// </summary>
        bool IsExtendedFocus();

        /// <summary>
        /// Opens the given zoom level and returns its data set.
        /// </summary>
        IDcmDataSet OpenZoomLevel(bool IsExtendedFocus, int ZoomLevel, bool DoIndex = true);


        /// <summary>
        /// Gets the macroscopic label image
        /// </summary>
        bool GetLabelImage(out byte[] LabelImage, out WSITransferSyntaxes TransferSyntax, out ushort SamplesPerPixel, out ushort BitsStored, out ushort Width, out ushort Height, out string Barcode);
        /// <summary>
        /// Returns false when no preview image is available; the out values then hold no usable
        /// image.
        /// </summary>
        bool GetGeneratedPreviewImage(out byte[] PreviewImage, out WSITransferSyntaxes TransferSyntax, out ushort SamplesPerPixel, out ushort BitsStored, out ushort Width, out ushort Height);
        bool IsIncrementalMortonCode();
    }

    /// <summary>
    /// Receives the last sent amount as a long so that large transfers do not overflow.
    /// </summary>
    public delegate void NodeTargetProgressCallback(long lastSent);
    /// <summary>
    /// Handles copying the output WSI to the network DICOM node
    /// </summary>
    public interface ITarget
    {
        /// <summary>
        /// When set, the basic offset table is left out of written data.
        /// </summary>
        bool OmitBOT { get; set; }

        /// <summary>
        /// Optional arguments use empty strings, 0 and -1 to mean not set; -1 marks an instance
        /// that is not part of a concatenation.
        /// </summary>
        string Write(IDcmDataSet Data, int imageIndex, string TransferSyntax, string ImageFlavorName = "", int InstanceNumber = 0, string InstanceUID = "", int InConcatenationNumber = -1, string ConcatenationUID = "", bool CanOverwrite = false);
        void Stop();

        /// <summary>
        /// Gets a string[] of the SOP instance UIDs that were sent successfully.
        /// </summary>
        /// <returns></returns>
        string[] GetSuccessfullySentSOPInstanceUIDs();
    }

    /// <summary>
    /// Provides the DICOM frame parsers with access to the actual files using whatever API the client may be using.
    /// </summary>
    public interface ISource
    {
        void Stop();
        void Close();

        /// <summary>
        /// Gets the optical paths in order to prepare for OpticalPath creation.
        /// </summary>
        OpticalPathsCommonData GetOpticalPaths(bool IsExtendedFocus, int ZoomLevel);

        /// <summary>
        /// Gets the Z-coordinates of the focal planes
        /// </summary>
        double[] GetZStackCoords(int ZoomLevel);

        int GetZStackCount(int ZoomLevel);

        double GetObjectiveLensPower(int OrdinalNumber);
    }

    /// <summary>
    /// Specialized interface for random access to the tiles of a source.
    /// </summary>
    public interface IRandomAccessSource : ISource
    {
        /// <summary>
        /// Gets the scanmap as RGB
        /// </summary>
        Byte[] GetScanmap(int ZoomLevel, out long Width, out long Height);
        /// <summary>
        /// Gives the scanmap size without reading its pixels; false means no size is available.
        /// </summary>
        bool GetScanmapSizes(int ZoomLevel, out long Width, out long Height);
        bool IsUnmixedBrightfield();

        /// <summary>
        /// Used to fetch a frame from a scanmap coordinate, focal plane and channel
        /// </summary>
        Byte[] ReadEncodedTile(int ZoomLevel, int ZStack, int ScanmapX, int ScanmapY, int Channel, out bool HasChangedInstance);
        /// <summary>
        /// Like ReadEncodedTile but with no Z stack argument, since the extended focus image has a
        /// single plane.
        /// </summary>
        Byte[] ReadEncodedTileFromExtendedFocus(int ZoomLevel, int ScanmapX, int ScanmapY, int Channel, out bool HasChangedInstance);

        /// <summary>
        /// Gets the current image instance for the given zoom level.
        /// </summary>
        IDcmDataSet GetCurrentInstance(bool IsExtendedFocus, int ZoomLevel);
    }
}
