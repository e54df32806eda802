using System.Collections.Generic;
using System.Globalization;

namespace _fenlaVik.VRs
{
    /// <summary>
    /// The DICOM value representations; each name is the VR code written into the data set.
    /// </summary>
    public enum VRs
    {
        AE, AS, AT, CS, DA, DS, DT, FD, FL, IS, LO, LT, OB, OD, OF, OL, OV, OW, PN,
        SH, SL, SQ, SS, ST, SV, TM, UC, UI, UL, UN, UR, US, UT, UV
    }

    public static class TypeHelper
    {
        /// <summary>
        /// The transfer syntaxes an image can be read in, by UID.
        /// </summary>
        public static readonly Dictionary<string, WSITransferSyntaxes> WSIUsableTransferSyntaxesMapperToEnumsTable = new Dictionary<string, WSITransferSyntaxes>
        {
            { "1.2.840.10008.1.2", WSITransferSyntaxes.ImplicitVRLittleEndian },
            { "1.2.840.10008.1.2.1", WSITransferSyntaxes.ExplicitVRLittleEndian },
            { "1.2.840.10008.1.2.4.50", WSITransferSyntaxes.JPEGBaseline },
            { "1.2.840.10008.1.2.4.90", WSITransferSyntaxes.JPEG2000LOSSLESS },
            { "1.2.840.10008.1.2.4.91", WSITransferSyntaxes.JPEG2000 }
        };

        /// <summary>
        /// Shortens the text of a number to the 16 characters a DS value may have, giving up
        /// precision (e.g. "0.12345678901234567" becomes "0.12345678901235").
        /// </summary>
        public static string FitInto16Chars(string value)
        {
            if (value.Length <= 16)
                return value;
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            for (int digits = 15; ; digits--)
            {
                string text = number.ToString("G" + digits, CultureInfo.InvariantCulture);
                if (text.Length <= 16)
                    return text;
            }
        }
    }

    /// <summary>
    /// One item of the Per-Frame Functional Groups Sequence as it is handed out one by one: the
    /// plane position in the slide coordinate system (DS texts), the 1-based position in the total
    /// pixel matrix and, when not "", the optical path identifier.
    /// </summary>
    public class PerFrameFunctionalGroupSequence
    {
        public string XOffsetInSlideCoordinateSystem { get; }
        public string YOffsetInSlideCoordinateSystem { get; }
        public string ZOffsetInSlideCoordinateSystem { get; }
        public int ColumnPositionInTotalImagePixelMatrix { get; }
        public int RowPositionInTotalImagePixelMatrix { get; }
        public string OpticalPathIdentifier { get; }

        public PerFrameFunctionalGroupSequence(string X, string Y, string Z, int Column, int Row, string OpticalPathIdentifier)
        {
            XOffsetInSlideCoordinateSystem = X;
            YOffsetInSlideCoordinateSystem = Y;
            ZOffsetInSlideCoordinateSystem = Z;
            ColumnPositionInTotalImagePixelMatrix = Column;
            RowPositionInTotalImagePixelMatrix = Row;
            this.OpticalPathIdentifier = OpticalPathIdentifier;
        }
    }
}
