using _fenlaVik.Interfaces;
using _fenlaVik.VRs;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace _fenlaVik
{
    /// <summary>
    /// How the frames of an image are encoded.
    /// </summary>
    public enum WSITransferSyntaxes
    {
        ImplicitVRLittleEndian,
        ExplicitVRLittleEndian,
        JPEGBaseline,
        JPEG2000LOSSLESS,
        JPEG2000,
        AperioAPERIOJPEG2000LOSSY,
        AperioAPERIOJPEG2000LOSSLESS
    }

    /// <summary>
    /// The optical paths of an image, in ordinal order.
    /// </summary>
    public class OpticalPathsCommonData
    {
        public List<string> OpticalPathIdentifiers { get; } = new List<string>();

        /// <summary>
        /// RGB (0..255) of the optical paths that are shown in pseudo colour, by ordinal index;
        /// null when the image has none.
        /// </summary>
        public Dictionary<int, ushort[]> SegmentedPalettes { get; set; }

        /// <summary>
        /// The ordinal index of an optical path; -1 when it is unknown.
        /// </summary>
        public int GetIndex(string OpticalPathIdentifier)
        {
            return OpticalPathIdentifiers.IndexOf(OpticalPathIdentifier);
        }
    }

    /// <summary>
    /// Data shared by the instances of one image.
    /// </summary>
    public class WSICommonImageData
    {
        public OpticalPathsCommonData OpticalData { get; set; } = new OpticalPathsCommonData();

        /// <summary>
        /// The UID of the transfer syntax the frames are encoded in.
        /// </summary>
        public string TransferSyntax { get; set; }
    }

    /// <summary>
    /// An image of a slide (volume, label, overview, ...), as far as its thumbnail needs it.
    /// </summary>
    public class WSIImageBase
    {
        public WSICommonImageData CommonImageData { get; set; } = new WSICommonImageData();

        public OpticalPathsCommonData OpticalData
        {
            get
            {
                return CommonImageData.OpticalData;
            }
        }

        public uint TotalPixelMatrixColumns { get; set; }
        public uint TotalPixelMatrixRows { get; set; }

        /// <summary>
        /// Drops, in place, what comes before the JPEG 2000 codestream (SOC FF4F followed by SIZ
        /// FF51), e.g. a JP2 file wrapper. Returns the number of bytes removed.
        /// </summary>
        public int RemoveJPEGHeaders(ByteStream Tile, out string Info)
        {
            byte[] data = Tile.ToArray();
            int start = 0;
            while (start + 3 < data.Length && !(data[start] == 0xFF && data[start + 1] == 0x4F && data[start + 2] == 0xFF && data[start + 3] == 0x51))
                start++;
            if (start + 3 >= data.Length)
                start = 0;

            Info = start > 0 ? "Removed " + start + " header bytes" : "";
            Tile.Position = 0;
            Tile.Write(data, start, data.Length - start);
            Tile.SetLength(data.Length - start);
            return start;
        }
    }

    /// <summary>
    /// One encoded frame (tile).
    /// </summary>
    public class ByteStream : MemoryStream
    {
        public ByteStream(byte[] EncodedFrame)
            : base(EncodedFrame)
        {
        }
    }

    /// <summary>
    /// The position of one frame: offsets in the slide coordinate system (mm), 1-based top left
    /// position in the total pixel matrix, and its optical path (negative when none).
    /// </summary>
    public class FrameReference : IFunctionalGroupsDataType
    {
        public double XOffsetinSlideCoordinateSystem { get; set; }
        public double YOffsetinSlideCoordinateSystem { get; set; }
        public double ZOffsetinSlideCoordinateSystem { get; set; }
        public int TopLeftColOfVolFrame { get; set; }
        public int TopLeftRowOfVolFrame { get; set; }
        public int OpticalPathIdentifier { get; set; } = -1;

        public string XOffsetinSlideCoordinateSystemAsString => AsDS(XOffsetinSlideCoordinateSystem);
        public string YOffsetinSlideCoordinateSystemAsString => AsDS(YOffsetinSlideCoordinateSystem);
        public string ZOffsetinSlideCoordinateSystemAsString => AsDS(ZOffsetinSlideCoordinateSystem);
        public int ColumnPositionInTotalImagePixelMatrix => TopLeftColOfVolFrame;
        public int RowPositionInTotalImagePixelMatrix => TopLeftRowOfVolFrame;

        private static string AsDS(double Value)
        {
            return TypeHelper.FitInto16Chars(Value.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
