/*
 * Tests the DirectorySource exports of NativeBridge on DICOM files written with fo-dicom into a
 * temp folder per test. Wrapped places a DirectorySource in a native CDirectorySource struct, and
 * each export is then called with that struct's address. The exports cover slide mode, size, UID,
 * chunk preloading by zoom level, closing and release. Write returns each file's length so a test
 * can add up the expected slide size.
 */
using System;
using System.IO;
using System.Linq;
using _fenlaVik;
using FellowOakDicom;
using Xunit;

/// <summary>
/// The DirectorySource exports of NativeBridge on slide folders written here (tiles of 512 x 512).
/// </summary>
public unsafe class DirectorySourceTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "slide-" + Guid.NewGuid().ToString("N"));

    public DirectorySourceTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Each file declares 512 x 512 tiles, the given total pixel matrix and frame count, flavor as
    /// the third ImageType value and pixelBytes of zeroed pixel data; tiles, when given, become
    /// per-frame plane positions in frame order.
    /// </summary>
    private long Write(string name, string series, string flavor, uint width, uint height, int frames, int pixelBytes, params (int X, int Y)[] tiles)
    {
        DicomDataset data = new DicomDataset()
            .AddOrUpdate(new DicomItem(DicomTag.ImageType, "CS", "ORIGINAL", "PRIMARY", flavor, "NONE"))
            .AddOrUpdate(new DicomItem(DicomTag.SeriesInstanceUID, "UI", series))
            .AddOrUpdate(new DicomItem(DicomTag.NumberOfFrames, "IS", frames))
            .AddOrUpdate(new DicomItem(DicomTag.Rows, "US", 512))
            .AddOrUpdate(new DicomItem(DicomTag.Columns, "US", 512))
            .AddOrUpdate(new DicomItem(DicomTag.TotalPixelMatrixColumns, "UL", width))
            .AddOrUpdate(new DicomItem(DicomTag.TotalPixelMatrixRows, "UL", height))
            .AddOrUpdate(new DicomItem(new DicomTag(0x7FE0, 0x0010), "OB", new byte[pixelBytes]));
        // Positions are 1-based pixel coordinates: tile (2, 1) starts at column 1025, row 513.
        // Without tiles the file has no per-frame positions.
        if (tiles.Length > 0)
            data.AddOrUpdate(new DicomSequence(DicomTag.PerFrameFunctionalGroupsSequence, tiles.Select(t => new DicomDataset().AddOrUpdate(
                new DicomSequence(DicomTag.PlanePositionSlideSequence, new DicomDataset()
                    .AddOrUpdate(new DicomItem(DicomTag.ColumnPositionInTotalImagePixelMatrix, "SL", t.X * 512 + 1))
                    .AddOrUpdate(new DicomItem(DicomTag.RowPositionInTotalImagePixelMatrix, "SL", t.Y * 512 + 1))))).ToArray()));
        string path = Path.Combine(_folder, name);
        using (FileStream stream = File.Create(path))
            new DicomFile(data, "1.2.840.10008.1.2.1").Save(stream, new DicomWriteOptions());
        return new FileInfo(path).Length;
    }

    private static CDirectorySource Wrapped(string folder)
    {
        // WrapDirectorySource fills the zeroed struct through its address, and the filled struct
        // is returned.
        CDirectorySource wrapper = default;
        NativeBridge.WrapDirectorySource(new DirectorySource(folder), (void**)&wrapper);
        return wrapper;
    }

    /// <summary>
    /// Level 0 lists its frames in Z order, level 1 is two tiles row by row; the label, larger than
    /// level 1, is no zoom level, and the text file is no DICOM file.
    /// </summary>
    [Fact]
    public void Exports_OnOneSlide()
    {
        // Level 0 is 2048 x 1024, so 4 x 2 tiles, and the frame list covers the left 2 x 2 block
        // before the right one; level 1 is 1024 x 512, two tiles. The summed file lengths are the
        // expected slide size.
        long size = Write("a.dcm", "1.2.3", "VOLUME", 2048, 1024, 8, 16, (0, 0), (1, 0), (0, 1), (1, 1), (2, 0), (3, 0), (2, 1), (3, 1))
            + Write("b.dcm", "1.2.3", "LABEL", 1500, 600, 1, 16)
            + Write("c.dcm", "1.2.3", "VOLUME", 1024, 512, 2, 70000);
        // The slide size checked below leaves this file out.
        File.WriteAllText(Path.Combine(_folder, "notes.txt"), "not DICOM");
        CDirectorySource source = Wrapped(_folder);

        bool incremental;
        // Returns 0 and writes the mode through the pointer.
        Assert.Equal(0, NativeBridge.IsIncrementalMode(&source, &incremental));
        Assert.True(incremental);
        Assert.Equal((ulong)size, NativeBridge.GetSlideSize(&source));
        Assert.True(NativeBridge.IsValidSlideSize(&source));
        // The UID comes back as a native string; it is copied into a managed string and then freed
        // with FreeNativeBlock.
        char* uid = NativeBridge.GetSlideUid(&source);
        Assert.Equal("1.2.3", new string(uid));
        NativeBridge.FreeNativeBlock(uid);

        // No zoom level is opened before the first chunk request.
        Assert.Equal(-1, NativeBridge.GetGreaterOpenedZoomlevelIndex(&source));
        // With pre-reading off the request returns false, yet afterwards the greatest opened zoom
        // level index is 1.
        Assert.False(NativeBridge.PreLoadNextChunk(&source, 0, 1));
        Assert.Equal(1, NativeBridge.GetGreaterOpenedZoomlevelIndex(&source));
        NativeBridge.SetPreReading(&source, true);
        // With pre-reading on, the same request succeeds twice and then returns false.
        Assert.Equal(new[] { true, true, false }, new[] { NativeBridge.PreLoadNextChunk(&source, 0, 1), NativeBridge.PreLoadNextChunk(&source, 0, 1), NativeBridge.PreLoadNextChunk(&source, 0, 1) });
        // A request with 0, 0 succeeds and leaves the greatest opened index at 1.
        Assert.True(NativeBridge.PreLoadNextChunk(&source, 0, 0));
        Assert.Equal(1, NativeBridge.GetGreaterOpenedZoomlevelIndex(&source));

        // After closing, chunk requests fail; release then clears the interop handle.
        Assert.Equal(0, NativeBridge.CloseDirectorySource(&source));
        Assert.False(NativeBridge.PreLoadNextChunk(&source, 0, 0));
        NativeBridge.ReleaseDirectorySource(&source);
        Assert.True(NativeBridge.GetInteropHandle((CDicomInteropBase*)&source) == null);
    }

    /// <summary>
    /// Four tiles across filled row by row are out of Z order; two series are no one slide.
    /// </summary>
    [Fact]
    public void RowByRowFrames_AndTwoSeries_AreReported()
    {
        // No tiles are given, so level 0 has no per-frame positions.
        Write("a.dcm", "1.2.3", "VOLUME", 2048, 1024, 8, 16);
        // A second series UID, so no single slide UID can be given.
        Write("b.dcm", "9.9", "VOLUME", 1024, 512, 2, 16);
        CDirectorySource source = Wrapped(_folder);

        bool incremental;
        NativeBridge.IsIncrementalMode(&source, &incremental);
        Assert.False(incremental);
        Assert.False(NativeBridge.IsValidSlideSize(&source));
        // With two series the UID is null, so there is nothing to free.
        Assert.True(NativeBridge.GetSlideUid(&source) == null);
        NativeBridge.ReleaseDirectorySource(&source);
    }
}
