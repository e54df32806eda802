/*
 * Tests FormatChecker on files written into a fresh temp folder per test. It covers DICOM
 * recognised by its marker, MRXS only with its data folder, OME-TIFF masters and the files each
 * time point involves, blank arguments and a disposed checker. The TIFFs are minimal files whose
 * single IFD carries only the ImageDescription holding the OME-XML. Dispose disposes the checker
 * and deletes the folder.
 */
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

    /// <summary>
    /// Creates missing subfolders, so a name such as s/Slidedat.ini is written into a subfolder.
    /// </summary>
    private string Write(string name, byte[] bytes)
    {
        string path = Path.Combine(_folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// A little-endian TIFF without pixels whose one IFD holds the ImageDescription.
    /// </summary>
    private string WriteTiff(string name, string description)
    {
        // Little-endian header II, the value 42 and the first IFD at offset 8, then an IFD with
        // one entry: tag 0x010E (ImageDescription) of type 2 (ASCII).
        var bytes = new List<byte>(Encoding.ASCII.GetBytes("II*\0\b\0\0\0\u0001\0\u000e\u0001\u0002\0"));
        byte[] text = Encoding.UTF8.GetBytes(description + "\0");
        // Byte count of the text, including the terminating NUL added above.
        bytes.AddRange(BitConverter.GetBytes(text.Length));
        // Offset of the text: 8 header bytes + 2 entry-count bytes + 12 entry bytes + 4 next-IFD
        // bytes = 26.
        bytes.AddRange(BitConverter.GetBytes(26));
        // A next-IFD offset of 0 ends the IFD chain.
        bytes.AddRange(new byte[4]);
        bytes.AddRange(text);
        return Write(name, bytes.ToArray());
    }

    [Fact]
    public void GetSlideFormatTellsAFileAndRefusesWhatIsNoSlide()
    {
        var dicom = new byte[200];
        // DICM at byte 128, after the 128-byte preamble, marks a DICOM Part 10 file; the name has
        // no extension.
        Encoding.ASCII.GetBytes("DICM").CopyTo(dicom, 128);
        Assert.Equal(SlideFormat.SF_DICOM, _checker.GetSlideFormat(Write("image", dicom)));
        Assert.Equal(SlideFormat.SF_NOT_IMPLEMENTED, _checker.GetSlideFormat(Write("notes.txt", Encoding.ASCII.GetBytes("just some text, no slide"))));
        // A missing file also gives SF_NOT_IMPLEMENTED rather than an exception.
        Assert.Equal(SlideFormat.SF_NOT_IMPLEMENTED, _checker.GetSlideFormat(Path.Combine(_folder, "missing.svs")));

        // an .mrxs file is a slide only with its data folder beside it, holding Slidedat.ini
        string mrxs = Write("s.mrxs", new byte[] { 1 });
        Directory.CreateDirectory(Path.Combine(_folder, "s"));
        // An empty data folder is not enough.
        Assert.Equal(SlideFormat.SF_NOT_IMPLEMENTED, _checker.GetSlideFormat(mrxs));
        Write("s/Slidedat.ini", new byte[] { 1 });
        Assert.Equal(SlideFormat.MRXS, _checker.GetSlideFormat(mrxs));
    }

    [Fact]
    public void OmeTiffFolderGivesOneSlidePerMasterAndTimePointWithItsInvolvedFiles()
    {
        // Master file with two time points; the TiffData with FirstT 1 puts time point 1 into
        // b.ome.tif.
        string ome = WriteTiff("a.ome.tif",
            $"<OME {OmeNs}><Image ID=\"Image:0\"><Pixels SizeT=\"2\"><TiffData FirstT=\"1\"><UUID FileName=\"b.ome.tif\">urn:uuid:2</UUID></TiffData></Pixels></Image></OME>");
        // b.ome.tif holds only binary data and names a.ome.tif as its metadata file.
        WriteTiff("b.ome.tif", $"<OME {OmeNs}><BinaryOnly MetadataFile=\"a.ome.tif\" UUID=\"urn:uuid:1\"/></OME>");
        // Both the folder as a whole and the master file alone are recognised.
        Assert.Equal(SlideFormat.SF_OME_TIFF, _checker.GetSlideFormat(_folder));
        Assert.Equal(SlideFormat.SF_OME_TIFF, _checker.GetSlideFormat(ome));

        Assert.True(_checker.GetMasterFilesOfSlidesInDirectory(_folder, SlideFormat.sfOMETIFF, true, out object? masters));
        // Row 0 holds the time point and row 1 the master file name, one column per slide:
        // a.ome.tif at time points 0 and 1.
        Assert.Equal(new object[,] { { 0, 1 }, { "a.ome.tif", "a.ome.tif" } }, (object[,])masters!);
        // without dedicated master files each OME-TIFF file is a slide of its own
        _checker.GetMasterFilesOfSlidesInDirectory(_folder, SlideFormat.sfOMETIFF, false, out masters);
        Assert.Equal(new object[,] { { 0, 1, 0 }, { "a.ome.tif", "a.ome.tif", "b.ome.tif" } }, (object[,])masters!);

        Assert.True(_checker.GetInvolvedFilesOfMasterFileInDirectory(_folder, "a.ome.tif", 1, SlideFormat.SF_OME_TIFF, out object? files));
        // Full paths, the master first, then the file holding time point 1.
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
        // A folder without slides still returns true, but with null instead of an empty array.
        Assert.True(_checker.GetMasterFilesOfSlidesInDirectory(_folder, SlideFormat.sfOMETIFF, false, out object? masters));
        Assert.Null(masters);

        // A blank or empty directory argument returns false, and the out value is null.
        Assert.False(_checker.GetMasterFilesOfSlidesInDirectory(" ", SlideFormat.sfOMETIFF, false, out masters));
        Assert.False(_checker.GetInvolvedFilesOfMasterFileInDirectory("", "a.ome.tif", 0, SlideFormat.sfOMETIFF, out object? files));
        Assert.Null(files);
    }

    [Fact]
    public void ADisposedCheckerReturnsTheFailureValues()
    {
        string tiff = WriteTiff("one.tif", "a plain image");
        // Returns true while the checker is alive, as the baseline for the false after Dispose.
        Assert.True(_checker.FastFormatChecking(false));
        _checker.Dispose();

        // After Dispose the format queries give FORMAT_ANY, not SF_NOT_IMPLEMENTED.
        Assert.Equal(SlideFormat.FORMAT_ANY, _checker.GetSlideFormat(tiff));
        Assert.Equal(SlideFormat.FORMAT_ANY, _checker.GetTiffFormat(tiff));
        Assert.False(_checker.FastFormatChecking(false));
        Assert.False(_checker.GetMasterFilesOfSlidesInDirectory(_folder, SlideFormat.sfOMETIFF, false, out object? masters));
        Assert.Null(masters);
    }
}
