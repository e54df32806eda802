/*
 * Checks that ThumbnailGenerator builds the thumbnail of a 16 x 16 JPEG image from the middle
 * focal plane when tiles of three planes are added. Each tile's frame reference is added just
 * before its JPEG frame, and ProcessIfEnough then stitches them.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using _fenlaVik;
using _fenlaVik.MapHandlers;
using Xunit;

public class ThumbnailGeneratorTests
{
    /// <summary>
    /// An 8 x 8 bitmap of a single colour, saved as JPEG bytes.
    /// </summary>
    private static ByteStream JpegTile(Color colour)
    {
        using (Bitmap tile = new Bitmap(8, 8, PixelFormat.Format24bppRgb))
        using (MemoryStream jpeg = new MemoryStream())
        {
            using (Graphics g = Graphics.FromImage(tile))
                g.Clear(colour);
            tile.Save(jpeg, ImageFormat.Jpeg);
            return new ByteStream(jpeg.ToArray());
        }
    }

    /// <summary>
    /// Allows 8 per channel, since JPEG compression shifts colours slightly.
    /// </summary>
    private static void AssertColour(Color expected, Color actual)
    {
        Assert.InRange(actual.R, expected.R - 8, expected.R + 8);
        Assert.InRange(actual.G, expected.G - 8, expected.G + 8);
        Assert.InRange(actual.B, expected.B - 8, expected.B + 8);
    }

    [Fact]
    public void TilesOfSeveralFocalPlanes_AreStitchedFromTheCentralPlane()
    {
        WSIImageBase image = new WSIImageBase { TotalPixelMatrixColumns = 16, TotalPixelMatrixRows = 16 };
        image.CommonImageData.TransferSyntax = "1.2.840.10008.1.2.4.50";
        ThumbnailGenerator generator = new ThumbnailGenerator(image, 3);
        Color[][] planes =
        {
            new[] { Color.Red, Color.Red },
            new[] { Color.Lime, Color.Blue },
            new[] { Color.Black, Color.Black }
        };
        for (int z = 0; z < planes.Length; z++)
            for (int t = 0; t < 2; t++)
            {
                // Positions are 1-based: tile 0 starts at column 1 and tile 1 at column 9, both on
                // row 1, so the bottom half of the image gets no tile.
                generator.AddOriginMetadata(new FrameReference { ZOffsetinSlideCoordinateSystem = z * 0.5, TopLeftColOfVolFrame = 1 + 8 * t, TopLeftRowOfVolFrame = 1 });
                generator.AddOriginFrame(JpegTile(planes[z][t]));
            }

        generator.ProcessIfEnough();

        // The planes lie at z 0, 0.5 and 1.0; the middle one, 0.5, holds the lime and blue tiles.
        Assert.Equal(0.5, generator.GetCenterFocalCoord());
        AssertColour(Color.Lime, generator.Thumbnail.GetPixel(3, 3));
        AssertColour(Color.Blue, generator.Thumbnail.GetPixel(12, 4));
        // The area that no tile covers stays white.
        AssertColour(Color.White, generator.Thumbnail.GetPixel(5, 12));
    }
}
