using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SlideConverterManaged;
using SlideConverterManagedInterface;
using Xunit;

public class FormatCheckerTests : IDisposable
{
    private const string OmeNs = "xmlns=\"http://www.openmicroscopy.org/Schemas/OME/2016-06\"";

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "fmt-" + Guid.NewGuid().ToString("N"));
    private readonly FormatChecker _checker = new FormatChecker();

    public FormatCheckerTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
        _checker.Dispose();
        Directory.Delete(_folder, true);
    }

    private string Write(string name, byte[] bytes)
    {
        string path = Path.Combine(_folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    private static (int, object) Tag(int tag, object value)
    {
        return (tag, value);
    }

    /// <summary>
    /// A TIFF without pixels whose IFDs hold the given tags, each a LONG number or an ASCII text.
    /// </summary>
    private string WriteTiff(string name, bool bigTiff, bool bigEndian, params (int Tag, object Value)[][] ifds)
    {
        int size = bigTiff ? 8 : 4;
        var bytes = new List<byte>();
        void Put(ulong value, int n)
        {
            for (int i = 0; i < n; i++)
            {
                bytes.Add((byte)(value >> (8 * (bigEndian ? n - 1 - i : i))));
            }
        }
        bytes.AddRange(Encoding.ASCII.GetBytes(bigEndian ? "MM" : "II"));
        Put(bigTiff ? 43UL : 42UL, 2);
        if (bigTiff)
        {
            Put(8, 2);
            Put(0, 2);
        }
        Put((ulong)(bytes.Count + size), size);
        for (int i = 0; i < ifds.Length; i++)
        {
            var texts = new List<byte>();
            int textsAt = bytes.Count + (bigTiff ? 8 : 2) + ifds[i].Length * (bigTiff ? 20 : 12) + size;
            Put((ulong)ifds[i].Length, bigTiff ? 8 : 2);
            foreach ((int tag, object value) in ifds[i])
            {
                byte[] text = value is string s ? Encoding.ASCII.GetBytes(s + "\0") : new byte[0];
                Put((ulong)tag, 2);
                Put(value is string ? 2UL : 4UL, 2);
                Put(value is string ? (ulong)text.Length : 1UL, size);
                if (value is string)
                {
                    Put((ulong)(textsAt + texts.Count), size);
                }
                else
                {
                    Put(Convert.ToUInt64(value), 4);
                    Put(0, size - 4);
                }
                texts.AddRange(text);
            }
            Put(i + 1 < ifds.Length ? (ulong)(textsAt + texts.Count) : 0UL, size);
            bytes.AddRange(texts);
        }
        return Write(name, bytes.ToArray());
    }

    [Fact]
    public void GetSlideFormatReadsSignaturesAndTheFirstImageDescription()
    {
        var dicom = new byte[200];
        Encoding.ASCII.GetBytes("DICM").CopyTo(dicom, 128);
        Assert.Equal(SlideFormat.SF_DICOM, _checker.GetSlideFormat(Write("image", dicom)));
        Assert.Equal(SlideFormat.SF_Aperio, _checker.GetSlideFormat(WriteTiff("a.svs", false, false, new[] { Tag(256, 4000), Tag(270, "Aperio Image Library v12") })));
        Assert.Equal(SlideFormat.SF_PNG, _checker.GetSlideFormat(Write("p.png", new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0 })));
        Assert.Equal(SlideFormat.SF_NOT_IMPLEMENTED, _checker.GetSlideFormat(Write("notes.txt", Encoding.ASCII.GetBytes("just some text, no slide"))));
        Assert.Equal(SlideFormat.SF_NOT_IMPLEMENTED, _checker.GetSlideFormat(Path.Combine(_folder, "missing.svs")));

        // an .mrxs file is a slide only with its data folder beside it
        string mrxs = Write("s.mrxs", new byte[] { 1 });
        Assert.Equal(SlideFormat.SF_NOT_IMPLEMENTED, _checker.GetSlideFormat(mrxs));
        Write("s/Slidedat.ini", new byte[] { 1 });
        Assert.Equal(SlideFormat.MRXS, _checker.GetSlideFormat(mrxs));
    }

    [Fact]
    public void GetTiffFormatTellsTiledGenericPyramidalTiffsAndPlainImagesApart()
    {
        string tiled = WriteTiff("roche.tif", false, false,
            new[] { Tag(256, 500) },
            new[] { Tag(256, 80000), Tag(322, 256), Tag(700, "<x:xmpmeta><iScan Magnification=\"40\"/></x:xmpmeta>") });
        Assert.Equal(SlideFormat.sfTILEDTIFF, _checker.GetTiffFormat(tiled));
        Assert.Equal(SlideFormat.SF_ROCHE_TIFF, _checker.GetSlideFormat(tiled));

        Assert.Equal(SlideFormat.sfGENERIC_TIFF, _checker.GetTiffFormat(WriteTiff("one.tif", true, true, new[] { Tag(256, 3000), Tag(270, "a generic image") })));
        // tiles without the scanner's marker make a generic pyramid, not a Roche TIFF
        Assert.Equal(SlideFormat.sfPYRAMIDAL_GENERIC_TIFF, _checker.GetTiffFormat(WriteTiff("pyr.tif", false, true,
            new[] { Tag(256, 8000), Tag(322, 256) }, new[] { Tag(256, 4000), Tag(322, 256) })));
        Assert.Equal(SlideFormat.sfIMAGE, _checker.GetTiffFormat(Write("photo.bmp", Encoding.ASCII.GetBytes("BM......"))));
        Assert.Equal(SlideFormat.SF_NOT_IMPLEMENTED, _checker.GetTiffFormat(Write("damaged.tif", Encoding.ASCII.GetBytes("II*\0\u00ff\u00ff\0\0........"))));
    }

    [Fact]
    public void OmeTiffFolderGivesOneSlidePerMasterAndTimePointWithItsInvolvedFiles()
    {
        string ome = WriteTiff("a.ome.tif", true, false, new[] { Tag(270,
            $"<OME {OmeNs}><Image ID=\"Image:0\"><Pixels SizeT=\"2\"><TiffData FirstT=\"1\"><UUID FileName=\"b.ome.tif\">urn:uuid:2</UUID></TiffData></Pixels></Image></OME>") });
        WriteTiff("b.ome.tif", false, false, new[] { Tag(270, $"<OME {OmeNs}><BinaryOnly MetadataFile=\"a.ome.tif\" UUID=\"urn:uuid:1\"/></OME>") });
        Assert.Equal(SlideFormat.SF_OME_TIFF, _checker.GetSlideFormat(_folder));
        Assert.Equal(SlideFormat.SF_OME_TIFF, _checker.GetSlideFormat(ome));

        Assert.True(_checker.GetMasterFilesOfSlidesInDirectory(_folder, SlideFormat.sfOMETIFF, true, out object? masters));
        Assert.Equal(new object[,] { { 0, 1 }, { "a.ome.tif", "a.ome.tif" } }, (object[,])masters!);
        // without dedicated master files each OME-TIFF file is a slide of its own
        _checker.GetMasterFilesOfSlidesInDirectory(_folder, SlideFormat.sfOMETIFF, false, out masters);
        Assert.Equal(new object[,] { { 0, 1, 0 }, { "a.ome.tif", "a.ome.tif", "b.ome.tif" } }, (object[,])masters!);

        Assert.True(_checker.GetInvolvedFilesOfMasterFileInDirectory(_folder, "a.ome.tif", 1, SlideFormat.SF_OME_TIFF, out object? files));
        Assert.Equal(new[] { ome, Path.Combine(_folder, "b.ome.tif") }, (string[])files!);
        // time point 0 lies in the master alone
        _checker.GetInvolvedFilesOfMasterFileInDirectory(_folder, "a.ome.tif", 0, SlideFormat.SF_OME_TIFF, out files);
        Assert.Equal(new[] { ome }, (string[])files!);
    }

    [Fact]
    public void FoldersWithoutSlidesAndEmptyDirectoryArgumentsGiveNoFiles()
    {
        Write("notes.txt", new byte[] { 1 });
        Assert.Equal(SlideFormat.SF_NOT_IMPLEMENTED, _checker.GetSlideFormat(_folder));
        Assert.True(_checker.GetMasterFilesOfSlidesInDirectory(_folder, SlideFormat.sfOMETIFF, false, out object? masters));
        Assert.Null(masters);

        Assert.False(_checker.GetMasterFilesOfSlidesInDirectory(" ", SlideFormat.sfOMETIFF, false, out masters));
        Assert.False(_checker.GetInvolvedFilesOfMasterFileInDirectory("", "a.ome.tif", 0, SlideFormat.sfOMETIFF, out object? files));
        Assert.Null(files);
    }

    [Fact]
    public void ADisposedCheckerReturnsTheFailureValues()
    {
        string tiff = WriteTiff("one.tif", false, false, new[] { Tag(256, 10) });
        Assert.True(_checker.FastFormatChecking(false));
        _checker.Dispose();

        Assert.Equal(SlideFormat.FORMAT_ANY, _checker.GetSlideFormat(tiff));
        Assert.Equal(SlideFormat.FORMAT_ANY, _checker.GetTiffFormat(tiff));
        Assert.False(_checker.FastFormatChecking(false));
        Assert.False(_checker.GetMasterFilesOfSlidesInDirectory(_folder, SlideFormat.sfOMETIFF, false, out object? masters));
        Assert.Null(masters);
    }
}
