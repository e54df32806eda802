/*
 * Builds a thumbnail bitmap of the origin image from its encoded tiles as they arrive. Frames and
 * their FrameReference metadata are queued separately under m_FrameSync, possibly from different
 * threads, and are matched only by arrival order: the n-th frame ever added belongs to the n-th
 * metadata entry. ProcessNewTileImages drains pending frames in batches. The first successful
 * batch picks the central focal plane and creates a bitmap sized to the origin's total pixel
 * matrix, and every batch copies only central-plane tiles into it at their top-left positions.
 */
using _fenlaVik.MapHandlers;
using _fenlaVik.VRs;
using _fenlaVik.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using _fenlaVik.Colors;
using System.Drawing;
using System.Drawing.Imaging;

namespace _fenlaVik.MapHandlers
{
    class ThumbnailGenerator
    {
        // Set this value higher and test how this affects scanmap creation time
        internal static int c_MinThumbnailTileCountToProcess = 5;

        private WSIImageBase m_Origin;
        internal Bitmap Thumbnail { get; private set; }
        private List<FrameReference> m_ThumbnailOriginMetadata;
        private List<ByteStream> m_ThumbnailOriginFrames;
        /// <summary>
        /// Counts every frame ever added and is never reduced when frames are flushed, so it can be
        /// compared with the metadata count, which also only grows.
        /// </summary>
        private UInt32 m_ThumbnailOriginFrameCount;
        private object m_FrameSync = new object();
        private double m_CenterFocalCoord;
        private SortedSet<double> m_ZCoords = new SortedSet<double>();
        /// <summary>
        /// Indexes the metadata entry of the frame being handled and advances once per consumed
        /// frame, drawn or skipped. DrawTile and UncompressJpeg2000Tile read the entry at this
        /// index, so it must advance only after the tile is drawn.
        /// </summary>
        private int m_ProcessedTileImageCounter;
        /// <summary>
        /// CalcCenterZCoord waits for this many distinct Z coordinates when extended focus is off.
        /// </summary>
        private int m_ZStackCountWithExtendedPlane;

        internal int OriginMetaframeCount
        {
            get
            {
                return m_ThumbnailOriginMetadata.Count;
            }
        }

        /// <summary>
        /// When true, CalcCenterZCoord chooses a center plane from the planes seen so far instead
        /// of waiting for all of them.
        /// </summary>
        internal bool HasExtendedFocus { private get; set; }

        internal ThumbnailGenerator(WSIImageBase Origin, int ZStackCountWithExtendedPlane)
        {
            m_Origin = Origin;
            m_ThumbnailOriginMetadata = new List<FrameReference>();
            m_ThumbnailOriginFrames = new List<ByteStream>();
            m_ZStackCountWithExtendedPlane = ZStackCountWithExtendedPlane;
        }

        internal void Dispose()
        {
            Thumbnail?.Dispose();
        }

        internal void AddOriginMetadata(FrameReference FrameReference)
        {
            lock (m_FrameSync)
            {
                m_ThumbnailOriginMetadata.Add(FrameReference);
            }
        }

        internal bool AddOriginFrame(ByteStream Frame)
        {
            lock (m_FrameSync)
            {
                m_ThumbnailOriginFrames.Add(Frame);
                m_ThumbnailOriginFrameCount++;
                // Returns true once a batch's worth of frames is pending, and the caller decides
                // whether to process.
                return m_ThumbnailOriginFrames.Count >= c_MinThumbnailTileCountToProcess;
            }
        }

        internal void ProcessIfEnough()
        {
            // Because the count is cumulative, every call after the threshold is first reached
            // starts a batch, even for one new frame.
            if (m_ThumbnailOriginFrameCount >= c_MinThumbnailTileCountToProcess) 
            {   
                ProcessNewTileImages();
            }
        }

        internal void ProcessNewTileImages()
        {
            int newFrameCount;
            List<ByteStream> currentFrames = new List<ByteStream>();

            lock (m_FrameSync)
            {
                /*
                 * Wait until enough new metadata is available so that the OpticalPathIdentifier is up to date
                 * Sometimes the frames arrive before metadata and need to be buffered
                */
                if (m_ThumbnailOriginFrameCount > m_ThumbnailOriginMetadata.Count)
                {
                    // Nothing is consumed and the counters are untouched, so a later call retries
                    // the same frames.
                    return;
                }

                // The batch size is fixed here. Frames added after the lock is released stay
                // queued for the next batch, because the final RemoveRange removes only this many
                // from the front.
                newFrameCount = m_ThumbnailOriginFrames.Count;

                if (newFrameCount == 0)
                {
                    return;
                }

                // Move all current frames, in case they are needed after m_ThumbnailOriginFrames is cleared
                currentFrames.AddRange(m_ThumbnailOriginFrames);
            }

            int currentFrameBmpCounter = 0;
            // Thumbnail stays null until a batch finds a central-plane frame, so a first batch
            // that returns early repeats the center calculation on the next call.
            bool isFirstBatch = Thumbnail == null;
            Image firstTile = null;

            // Calculates the central focal plane
            if (isFirstBatch)
            {
                if (!CalcCenterZCoord())
                {
                    // Not all focal planes are known yet, so the whole batch stays queued.
                    return;
                }

                // Skip all the frames that does not match the central focal coord
                for (currentFrameBmpCounter = 0; currentFrameBmpCounter < newFrameCount; currentFrameBmpCounter++)
                {
                    if (m_ThumbnailOriginMetadata[m_ProcessedTileImageCounter].ZOffsetinSlideCoordinateSystem == m_CenterFocalCoord)
                    {
                        break;
                    }

                    // Skipped frames still consume their metadata entry.
                    m_ProcessedTileImageCounter++;
                }

                // No frame in this batch lies on the central focal plane
                if (currentFrameBmpCounter >= newFrameCount)
                {
                    lock (m_FrameSync)
                    {
                        // The metadata of these dropped frames was already passed by the loop
                        // above, so frames and metadata stay aligned.
                        m_ThumbnailOriginFrames.RemoveRange(0, newFrameCount);
                    }

                    return;
                }

                // Some tiles may be under-sized, so the first frame cannot be taken for a reliable size sample
                firstTile = CreateEmptyThumbnail(currentFrames[currentFrameBmpCounter]);
            }

            // The bitmap is locked once per batch and its bytes are copied to a managed array.
            // Every DrawTile call edits that array, and it is copied back once at the end. The
            // white fill was done before this lock.
            Rectangle rect = new Rectangle(0, 0, Thumbnail.Width, Thumbnail.Height);
            BitmapData thbBmpData = Thumbnail.LockBits(rect, ImageLockMode.ReadWrite, Thumbnail.PixelFormat);
            IntPtr thbBmpDataScan0 = thbBmpData.Scan0;
            // Stride can be negative for bottom-up bitmaps, hence the absolute value, and it
            // includes row padding.
            int thbBytes = Math.Abs(thbBmpData.Stride) * Thumbnail.Height;
            byte[] thbRgbValues = new byte[thbBytes];

            // Copy RGB values in byte array
            Marshal.Copy(thbBmpDataScan0, thbRgbValues, 0, thbBytes);

            if (isFirstBatch)
            {
                // CreateEmptyThumbnail already decoded the first central-plane tile, so it is
                // drawn from that Image rather than decoded again.
                DrawTile(firstTile, thbBmpData, thbRgbValues);
                currentFrameBmpCounter++;
                m_ProcessedTileImageCounter++;
            }

            // Now process the remaining frame in the array and skip out-of-focus planes
            for (; currentFrameBmpCounter < newFrameCount; currentFrameBmpCounter++)
            {
                // Off-plane tiles are not drawn but still advance the metadata index.
                if (m_ThumbnailOriginMetadata[m_ProcessedTileImageCounter].ZOffsetinSlideCoordinateSystem == m_CenterFocalCoord)
                {
                    DrawTile(currentFrames[currentFrameBmpCounter], thbBmpData, thbRgbValues);
                }

                m_ProcessedTileImageCounter++;
            }

            // Copy the RGB values back into the Bitmap
            Marshal.Copy(thbRgbValues, 0, thbBmpDataScan0, thbBytes);
            Thumbnail.UnlockBits(thbBmpData);

            lock (m_FrameSync)
            {
                // Flush the processed frames from the array
                m_ThumbnailOriginFrames.RemoveRange(0, newFrameCount);
            }
        }

        internal double GetCenterFocalCoord()
        {
            return m_CenterFocalCoord;
        }

        /// <summary>
        /// Decodes one encoded tile and passes it to the Image overload.
        /// </summary>
        private void DrawTile(ByteStream CurrentTileStream, BitmapData TargetBmpData, Byte[] TargetRgbValues)
        {
            // JPEG-2000 tiles must be uncompressed first
            if (GetIsJpeg2000Source())
            {
                DrawTile(UncompressJpeg2000Tile(CurrentTileStream), TargetBmpData, TargetRgbValues);
            }
            else
            {
                DrawTile(Image.FromStream(CurrentTileStream), TargetBmpData, TargetRgbValues);
            }
        }

        /// <summary>
        /// Copies one decoded tile into the locked thumbnail bytes at the position of the current
        /// metadata entry. With segmented palettes, the tile is tinted by its optical path's
        /// palette and OR-combined with existing bytes, so several optical paths can share a pixel.
        /// Otherwise the tile bytes overwrite the target.
        /// </summary>
        private void DrawTile(Image CurrentTileBitmap, BitmapData TargetBmpData, Byte[] TargetRgbValues)
        {
            bool isPseudoColor = false;
            bool usingSegmentedPalette = false;
            ushort[] pseudoPalette = null;
            int opticalPathIndex = -1;

            if (m_Origin.CommonImageData.OpticalData.SegmentedPalettes != null)
            {
                ColorPalette palette = CurrentTileBitmap.Palette;
                Color[] entries = palette.Entries;

                string opticalPathIdentifier = m_ThumbnailOriginMetadata[m_ProcessedTileImageCounter].OpticalPathIdentifier.ToString();
                // The optical path index selects the palette, and frames without a palette at that
                // index are drawn unchanged.
                opticalPathIndex = m_Origin.OpticalData.GetIndex(opticalPathIdentifier);

                if (m_Origin.CommonImageData.OpticalData.SegmentedPalettes.ContainsKey(opticalPathIndex))
                {
                    usingSegmentedPalette = true;
                    pseudoPalette = m_Origin.CommonImageData.OpticalData.SegmentedPalettes[opticalPathIndex];
                    int monoEntries = CurrentTileBitmap.Palette.Entries.Count();

                    if (monoEntries > 0)
                    {
                        // Each gray level i is scaled by the palette color: with palette (255, 0,
                        // 0), entry 128 becomes (128, 0, 0).
                        for (int i = 0; i < monoEntries; i++)
                        {
                            // Converts the monochrome palette to the pseudocolor displayed in the single, unmixed tile
                            entries[i] = Color.FromArgb(
                                i * pseudoPalette[0] / 255,
                                i * pseudoPalette[1] / 255,
                                i * pseudoPalette[2] / 255);
                        }

                        // Assigning the palette back makes the edited entries apply to the tile.
                        CurrentTileBitmap.Palette = palette;
                    }
                    else if(!GetIsJpeg2000Source())
                    {
                        // A non-indexed tile is instead tinted byte by byte in the pseudocolor
                        // branch below.
                        isPseudoColor = true;
                    }
                }
            }

            // Indexed tiles are redrawn into a 24 bpp copy, so their bytes can be read as RGB with
            // the tinted palette applied.
            PixelFormat sourceFormat = CurrentTileBitmap.PixelFormat == PixelFormat.Format8bppIndexed ? PixelFormat.Format24bppRgb : CurrentTileBitmap.PixelFormat;

            using (Bitmap tile = (CurrentTileBitmap.PixelFormat == PixelFormat.Format8bppIndexed) ? new Bitmap(CurrentTileBitmap.Width, CurrentTileBitmap.Height, sourceFormat) : CurrentTileBitmap as Bitmap)
            {
                if (CurrentTileBitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    using (Graphics tg = Graphics.FromImage(tile))
                    {
                        tg.DrawImageUnscaled(CurrentTileBitmap, 0, 0);
                    }
                }

                Rectangle rect = new Rectangle(0, 0, tile.Width, tile.Height);
                BitmapData tileBmpData = tile.LockBits(rect, ImageLockMode.ReadOnly, tile.PixelFormat);
                IntPtr tileBmpDataScan0 = tileBmpData.Scan0;
                int tileBytes = Math.Abs(tileBmpData.Stride) * tile.Height;
                byte[] tileRgbValues = new byte[tileBytes];

                // Copy RGB values in byte array
                Marshal.Copy(tileBmpDataScan0, tileRgbValues, 0, tileBytes);

                // Frame positions are 1-based, so 1 is subtracted, and the column then becomes a
                // byte offset. Example: column 257 in a 24 bpp thumbnail gives j = 256 × 3 = 768.
                int j = m_ThumbnailOriginMetadata[m_ProcessedTileImageCounter].TopLeftColOfVolFrame - 1;
                int i = m_ThumbnailOriginMetadata[m_ProcessedTileImageCounter].TopLeftRowOfVolFrame - 1;
                // A 48 bpp thumbnail takes six bytes per pixel, and any other format takes three.
                int bpp = (Thumbnail.PixelFormat == PixelFormat.Format48bppRgb) ? 6 : 3;
                j = j * bpp;

                if (isPseudoColor && CurrentTileBitmap.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    // Counts how many of the three pixel bytes have a palette of their own.
                    int ChannelCount = GetChannelCount(3, opticalPathIndex);
                    ushort[][] pseudoMaxIntensity = GetPseudoColorMaxIntensities(ChannelCount, opticalPathIndex);

                    // Loops stop at the thumbnail's right and bottom edges, so tiles overhanging
                    // the pixel matrix are clipped.
                    for (int y = 0; y < tile.Height && i + y < Thumbnail.Height; y++)
                    {
                        for (int x = 0; x < tile.Width && (j + x * bpp) < (Thumbnail.Width * bpp); x++)
                        {
                            for (int channelCounter = 0; channelCounter < ChannelCount; channelCounter++)
                            {
                                byte val = tileRgbValues[y * tileBmpData.Stride + x * 3 + channelCounter];

                                for (int paletteCounter = 0; paletteCounter < 3; paletteCounter++)
                                {
                                    // Scales the channel byte by the palette maximum. Example:
                                    // value 200 with maximum 128 gives 200 × 128 / 255 = 100 after
                                    // integer division.
                                    byte tinted = (byte)(val * pseudoMaxIntensity[channelCounter][paletteCounter] / 255);

                                    if (usingSegmentedPalette)
                                    {
                                        // OR keeps the contributions that other optical paths
                                        // already wrote.
                                        TargetRgbValues[(i + y) * TargetBmpData.Stride + j + x * 3 + paletteCounter] |= tinted;
                                    }
                                    else
                                    {
                                        TargetRgbValues[(i + y) * TargetBmpData.Stride + j + x * 3 + paletteCounter] = tinted;
                                    }
                                }


                            }
                        }
                    }

                }
                else
                {
                    // Bytes are copied unchanged, which relies on the tile sharing the thumbnail's
                    // byte layout, taken from the first tile.
                    for (int y = 0; y < tile.Height && i + y < Thumbnail.Height; y++)
                    {
                        // Walks the row's pixel bytes, so the tile's row padding is not copied.
                        for (int x = 0; x < tile.Width * bpp && j + x < (Thumbnail.Width * bpp); x++)
                        {
                            if (usingSegmentedPalette)
                            {
                                TargetRgbValues[(i + y) * TargetBmpData.Stride + j + x] |= tileRgbValues[y * tileBmpData.Stride + x];
                            }
                            else
                            {
                                TargetRgbValues[(i + y) * TargetBmpData.Stride + j + x] = tileRgbValues[y * tileBmpData.Stride + x];
                            }
                        }
                    }
                }

                tile.UnlockBits(tileBmpData);
            }
            // The using above released a non-indexed tile; an indexed one was drawn into a copy,
            // so it is released here.
            CurrentTileBitmap.Dispose();
        }

        private bool CalcCenterZCoord()
        {
            lock (m_FrameSync)
            {
                // The set removes duplicates, so its count is the number of distinct focal planes
                // seen.
                foreach (var item in m_ThumbnailOriginMetadata)
                {
                    m_ZCoords.Add(item.ZOffsetinSlideCoordinateSystem);
                }
            }

            // Without extended focus, wait until all focal planes are known
            if (!HasExtendedFocus && (m_ZCoords.Count < m_ZStackCountWithExtendedPlane))
            {
                return false;
            }

            // Takes the middle of the sorted coordinates: {0, 1.5, 3} gives 1.5, and an even count
            // such as {0, 1.5, 3, 4.5} gives the upper middle, 3.
            m_CenterFocalCoord = m_ZCoords.ToArray()[m_ZCoords.Count / 2];

            return true;
        }

        /// <param name="FirstTile">Used only for the pixel format; the size comes from the total pixel matrix</param>
        private Image CreateEmptyThumbnail(ByteStream FirstTile)
        {
            int maxSeenX = 0;
            int maxSeenY = 0;

            lock (m_FrameSync)
            {
                foreach (FrameReference fr in m_ThumbnailOriginMetadata)
                {
                    if (fr.TopLeftColOfVolFrame > maxSeenX)
                    {
                        maxSeenX = fr.TopLeftColOfVolFrame;
                    }

                    if (fr.TopLeftRowOfVolFrame > maxSeenY)
                    {
                        maxSeenY = fr.TopLeftRowOfVolFrame;
                    }
                }
            }

            Image firstFrame;
            PixelFormat firstFrameFormat;

            // JPEG-2000 tiles must be uncompressed first
            if (GetIsJpeg2000Source()) 
            {
                firstFrame = UncompressJpeg2000Tile(FirstTile);
                firstFrameFormat = firstFrame.PixelFormat;
            }
            else
            {
                firstFrame = Image.FromStream(FirstTile);
                // An indexed first tile gives a 24 bpp thumbnail, matching the copy DrawTile makes
                // of indexed tiles.
                firstFrameFormat = firstFrame.PixelFormat == PixelFormat.Format8bppIndexed ? PixelFormat.Format24bppRgb : firstFrame.PixelFormat;
            }

            // The bitmap covers the origin's whole total pixel matrix.
            Thumbnail = new Bitmap((int)m_Origin.TotalPixelMatrixColumns, (int)m_Origin.TotalPixelMatrixRows, firstFrameFormat);

            // Only images without segmented palettes get a white background
            if (m_Origin.CommonImageData.OpticalData.SegmentedPalettes == null)
            {
                // Make the Bitmap color white
                using (var graphics = Graphics.FromImage(Thumbnail))
                {
                    graphics.FillRectangle(Brushes.White, 0, 0, Thumbnail.Width, Thumbnail.Height);
                }
            }

            return firstFrame;
        }

        private bool GetIsJpeg2000Source()
        {
            string transferSyntaxUID = m_Origin.CommonImageData.TransferSyntax;
            // Looks up the transfer syntax UID and returns true for the four JPEG 2000 syntaxes.
            return 
                TypeHelper.WSIUsableTransferSyntaxesMapperToEnumsTable[transferSyntaxUID] == WSITransferSyntaxes.JPEG2000LOSSLESS
                || TypeHelper.WSIUsableTransferSyntaxesMapperToEnumsTable[transferSyntaxUID] == WSITransferSyntaxes.JPEG2000
                || TypeHelper.WSIUsableTransferSyntaxesMapperToEnumsTable[transferSyntaxUID] == WSITransferSyntaxes.AperioAPERIOJPEG2000LOSSY
                || TypeHelper.WSIUsableTransferSyntaxesMapperToEnumsTable[transferSyntaxUID] == WSITransferSyntaxes.AperioAPERIOJPEG2000LOSSLESS;
        }

        /// <summary>
        /// Returns 1 for a single physical channel. Otherwise it drops one channel for each of
        /// optical path indexes +1 and +2 that has no segmented palette. Example: 3 channels with a
        /// palette only at +1 gives 2.
        /// </summary>
        private int GetChannelCount(int PhysicalChannelCount, int OpticalPathOrdinalIndex)
        {
            if (PhysicalChannelCount == 1)
            {
                return 1;
            }

            if (!m_Origin.CommonImageData.OpticalData.SegmentedPalettes.ContainsKey(OpticalPathOrdinalIndex + 2))
            {
                PhysicalChannelCount--;
            }
            if (!m_Origin.CommonImageData.OpticalData.SegmentedPalettes.ContainsKey(OpticalPathOrdinalIndex + 1))
            {
                PhysicalChannelCount--;
            }

            return PhysicalChannelCount;
        }

        private ushort[][] GetPseudoColorMaxIntensities(int ChannelCount, int OpticalPathIndex)
        {
            // Builds one three-component maximum per channel from the palettes of consecutive
            // optical path indexes, starting at OpticalPathIndex.
            ushort[][] pseudoColorMaxIntensities = new ushort[ChannelCount][];

            for (int i = 0; i < ChannelCount; i++)
            {
                pseudoColorMaxIntensities[i] = new ushort[3];
                // Components are stored reversed, so palette component 2 lands on each pixel's
                // first byte, which in 24 bpp GDI+ memory is blue.
                pseudoColorMaxIntensities[i][0] = m_Origin.CommonImageData.OpticalData.SegmentedPalettes[OpticalPathIndex + i][2];
                pseudoColorMaxIntensities[i][1] = m_Origin.CommonImageData.OpticalData.SegmentedPalettes[OpticalPathIndex + i][1];
                pseudoColorMaxIntensities[i][2] = m_Origin.CommonImageData.OpticalData.SegmentedPalettes[OpticalPathIndex + i][0];
            }

            return pseudoColorMaxIntensities;
        }

        /// <summary>
        /// Receives a single, entire JPEG-2000 image to be decompressed into an uncompressed image.
        /// </summary>
        /// <param name="CompressedTile">Jpeg-2000 image data</param>
        private Image UncompressJpeg2000Tile(ByteStream CompressedTile)
        {
            // This reads the current metadata entry, so it must run before
            // m_ProcessedTileImageCounter advances.
            string opticalPathIdentifier = m_ThumbnailOriginMetadata[m_ProcessedTileImageCounter].OpticalPathIdentifier.ToString();
            int opticalPathIndex = m_Origin.CommonImageData.OpticalData.GetIndex(opticalPathIdentifier);
            bool isPseudoColor = m_Origin.CommonImageData.OpticalData.SegmentedPalettes != null
                                && m_Origin.CommonImageData.OpticalData.SegmentedPalettes.ContainsKey(opticalPathIndex);


            m_Origin.RemoveJPEGHeaders(CompressedTile, out string _);

            IDcmDataSet receivingDcmDataSet = Wrapper.WrapperFactory.Instance.NewDcmDataSet();
            // Rewinds the stream after header removal so the next read starts at its first byte.
            CompressedTile.Position = 0;

            throw new Exception("This code was optimized out, and should never reach this point");
        }
    }
}
