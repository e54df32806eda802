/*
 * Converts colors between 8-bit sRGB, CIE XYZ and CIE Lab, using the white point in CIEXYZ.D65.
 * Forward conversions go RGB to XYZ to Lab and backward ones go Lab to XYZ to RGB, and the methods
 * at the end only chain these single steps.
 */
using System;
using System.Drawing;

namespace _fenlaVik.Colors
{
    public static class ColorConverter
    {
        public static CIEXYZ RGBtoXYZ(int red, int green, int blue)
        {
            // Each channel is scaled to 0..1 for the sRGB transfer curve, and inputs outside
            // 0..255 are not clamped. Example: 128 becomes about 0.502, which passes the threshold
            // and linearizes to about 0.216.
            var r = red / 255.0;    // R from 0 to 255
            var g = green / 255.0;  // G from 0 to 255
            var b = blue / 255.0;   // B from 0 to 255

            // Values at or below 0.04045 use the linear segment; above it the power curve uses an
            // exponent of 2.4.
            r = r > 0.04045 ? Math.Pow((r + 0.055) / 1.055, 2.4) : r / 12.92;
            g = g > 0.04045 ? Math.Pow((g + 0.055) / 1.055, 2.4) : g / 12.92;
            b = b > 0.04045 ? Math.Pow((b + 0.055) / 1.055, 2.4) : b / 12.92;

            // Each matrix row sums so that white (1,1,1) gives Y = 1.0, and gray 128 gives Y of
            // about 0.216.
            return new CIEXYZ(r * 0.4124 + g * 0.3576 + b * 0.1805,
                r * 0.2126 + g * 0.7152 + b * 0.0722,
                r * 0.0193 + g * 0.1192 + b * 0.9505);
        }

        /// <summary>
        /// The CIE XYZ to Lab transfer function, CIE Standard Illuminant D65.
        /// </summary>
        /// <param name="t">A CIEXYZ value</param>
        /// <returns>The converted value</returns>
        private static double Fxyz(double t)
        {
            // Below the threshold, a linear segment with offset 4/29 replaces the steep cube root
            // near zero.
            return t > 0.008856 ? Math.Pow(t, (1.0 / 3.0)) : (7.787 * t) + (4.0 / 29.0);
        }

        public static CIELab XYZtoLab(CIEXYZ xyz)
        {
            var X = xyz.X;
            var Y = xyz.Y;
            var Z = xyz.Z;

            CIELab lab = CIELab.Empty;

            // Each component is divided by the white point first, so an XYZ equal to CIEXYZ.D65
            // gives L 100 and A, B 0.
            lab.L = 116.0 * Fxyz(Y / CIEXYZ.D65.Y) - 16.0;
            lab.A = 500.0 * (Fxyz(X / CIEXYZ.D65.X) - Fxyz(Y / CIEXYZ.D65.Y));
            lab.B = 200.0 * (Fxyz(Y / CIEXYZ.D65.Y) - Fxyz(Z / CIEXYZ.D65.Z));

            return lab;
        }

        /// <summary>
        /// Returns a CIEXYZ instance with the converted values.
        /// The inverse function of Fxyz, CIE Standard Illuminant D65.
        /// </summary>
        public static CIEXYZ LabtoXYZ(double l, double a, double b)
        {
            // Recovers the transfer-function values. Example: L 100 with a and b 0 gives y = fx =
            // fz = 1, all above 6/29, so the result is exactly the D65 white point.
            double y = (l + 16) / 116;
            double fx = y + a / 500;
            double fz = y - b / 200;
            double threshold = 6.0 / 29.0;

            double x = fx > threshold ?
                CIEXYZ.D65.X * (fx * fx * fx) :
                3 * (threshold * threshold) * (fx - 4.0 / 29.0) * CIEXYZ.D65.X;

            y = y > threshold ?
                CIEXYZ.D65.Y * (y * y * y) :
                3 * (threshold * threshold) * (y - 4.0 / 29.0) * CIEXYZ.D65.Y;

            double z = fz > threshold ?
                CIEXYZ.D65.Z * (fz * fz * fz) :
                3 * (threshold * threshold) * (fz - 4.0 / 29.0) * CIEXYZ.D65.Z;

            return new CIEXYZ(x, y, z);
        }

        public static CIEXYZ LabtoXYZ(ushort[] LabAsICCValues)
        {
            CIELab cielab = new CIELab(LabAsICCValues);
            // Decoding of the ICC-encoded array is left to the CIELab constructor.
            return LabtoXYZ(cielab.L, cielab.A, cielab.B);
        }

        // https://www.nixsensor.com/free-color-converter/
        public static RGB XYZtoRGB(CIEXYZ xyz)
        {
            var X = xyz.X;
            var Y = xyz.Y;
            var Z = xyz.Z;

            double[] rgb = new double[3];
            // This is the inverse of the RGBtoXYZ matrix. Colors outside sRGB fall below 0 or
            // above 1 and are not clamped here.
            rgb[0] = X * 3.241 - Y * 1.5374 - Z * 0.4986;
            rgb[1] = -X * 0.9692 + Y * 1.876 + Z * 0.0416;
            rgb[2] = X * 0.0556 - Y * 0.204 + Z * 1.057;

            for (int i = 0; i < 3; i++)
            {
                // Negative values take the linear branch, so they never reach Math.Pow.
                rgb[i] = rgb[i] <= 0.0031308 ? 
                    12.92 * rgb[i] : 
                    1.055 * Math.Pow(rgb[i], (1.0 / 2.4)) - 0.055;
            }

            // Each channel is rounded to two decimals by formatting and parsing, then to an
            // integer by Convert.ToInt32, which rounds halves to even.
            return new RGB(
                Convert.ToInt32(double.Parse(string.Format("{0:0.00}", rgb[0] * 255))),
                Convert.ToInt32(double.Parse(string.Format("{0:0.00}", rgb[1] * 255))),
                Convert.ToInt32(double.Parse(string.Format("{0:0.00}", rgb[2] * 255))));
        }

        public static CIELab RGBtoLab(int red, int green, int blue)
        {
            return XYZtoLab(RGBtoXYZ(red, green, blue));
        }

        public static CIELab ColortoLab(Color color)
        {
            return RGBtoLab(color.R, color.G, color.B);
        }

        public static RGB LabtoRGB(double l, double a, double b)
        { 
            return XYZtoRGB(LabtoXYZ(l, a, b));
        }

        public static RGB LabAsICCValuestoRGB(ushort[] LabAsICCValues)
        {
            return XYZtoRGB(LabtoXYZ(LabAsICCValues));
        }
    }
}
