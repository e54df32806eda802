namespace _fenlaVik.Colors
{
    /// <summary>
    /// A CIE XYZ colour on the 0..1 scale (white has Y = 1).
    /// </summary>
    public struct CIEXYZ
    {
        /// <summary>
        /// The D65 white point as ColorConverter.RGBtoXYZ gives it for RGB white.
        /// </summary>
        public static readonly CIEXYZ D65 = new CIEXYZ(0.9505, 1.0, 1.089);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public CIEXYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>
    /// A CIE L*a*b* colour.
    /// </summary>
    public struct CIELab
    {
        public static readonly CIELab Empty = new CIELab();

        public double L { get; set; }
        public double A { get; set; }
        public double B { get; set; }

        /// <summary>
        /// Decodes the 16-bit ICC / DICOM encoding: L 0..65535 is 0..100, a and b 0..65535 are
        /// -128..127.
        /// </summary>
        public CIELab(ushort[] LabAsICCValues)
        {
            L = LabAsICCValues[0] * 100.0 / 65535;
            A = LabAsICCValues[1] * 255.0 / 65535 - 128;
            B = LabAsICCValues[2] * 255.0 / 65535 - 128;
        }
    }

    /// <summary>
    /// An RGB colour; the values may lie outside 0..255.
    /// </summary>
    public struct RGB
    {
        public int R { get; }
        public int G { get; }
        public int B { get; }

        public RGB(int r, int g, int b)
        {
            (R, G, B) = (r, g, b);
        }
    }
}
