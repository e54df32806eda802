/*
 * Checks ColorConverter's RGB to CIELab conversion against known Lab values and that LabtoRGB
 * returns the same integer RGB. White must also come back from Lab given as ICC 16-bit values.
 */
using _fenlaVik.Colors;
using Xunit;

public class ColorConverterTests
{
    private static (int, int, int) Tuple(RGB rgb)
    {
        return (rgb.R, rgb.G, rgb.B);
    }

    [Fact]
    public void White_IsLab100_AndConvertsBack()
    {
        CIELab white = ColorConverter.RGBtoLab(255, 255, 255);

        Assert.Equal(100, white.L, 6);
        Assert.Equal(0, white.A, 6);
        Assert.Equal(0, white.B, 6);
        Assert.Equal((255, 255, 255), Tuple(ColorConverter.LabtoRGB(white.L, white.A, white.B)));
        // In the ICC 16-bit Lab encoding 65535 is L 100, and 32896 / 257 = 128 is the offset of a
        // and b, so both are 0.
        Assert.Equal((255, 255, 255), Tuple(ColorConverter.LabAsICCValuestoRGB(new ushort[] { 65535, 32896, 32896 })));
    }

    [Theory]
    [InlineData(255, 0, 0, 53.24, 80.09, 67.20)]
    public void Colour_HasItsLabValues_AndConvertsBack(int r, int g, int b, double l, double a, double bLab)
    {
        CIELab lab = ColorConverter.RGBtoLab(r, g, b);

        // A tolerance of 0.05 fits expected values given to two decimals.
        Assert.InRange(lab.L, l - 0.05, l + 0.05);
        Assert.InRange(lab.A, a - 0.05, a + 0.05);
        Assert.InRange(lab.B, bLab - 0.05, bLab + 0.05);
        Assert.Equal((r, g, b), Tuple(ColorConverter.LabtoRGB(lab.L, lab.A, lab.B)));
    }
}
