using FellowOakDicom;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace _fenlaVik
{
    /// <summary>
    /// Reads one slide from a folder that holds its DICOM files. The volume (and thumbnail) images
    /// form the zoom levels, one per image size, level 0 being the largest.
    /// </summary>
    public class DirectorySource
    {
        private const int c_ChunkSize = 0x10000;

        private class ZoomLevel
        {
            internal readonly List<string> Files = new List<string>();
            internal int NextFile;
            internal FileStream PreReadStream;
        }

        private readonly List<ZoomLevel> m_ZoomLevels;
        private readonly byte[] m_Chunk = new byte[c_ChunkSize];
        private readonly ulong m_SlideSize;
        private readonly string m_SlideUID;
        private readonly bool m_IsIncrementalMortonCode = true;
        private int m_GreaterOpenedZoomlevel = -1;

        /// <summary>
        /// While on, PreLoadNextChunk reads ahead.
        /// </summary>
        public bool IsPreReading { get; set; }

        /// <summary>
        /// Reads the files of Directory in name order; files that are not DICOM Part 10 are left out.
        /// </summary>
        public DirectorySource(string Directory)
        {
            Dictionary<(uint, uint), ZoomLevel> levels = new Dictionary<(uint, uint), ZoomLevel>();
            HashSet<string> uids = new HashSet<string>();
            foreach (string path in System.IO.Directory.GetFiles(Directory).OrderBy(p => p, StringComparer.Ordinal))
            {
                DicomDataset data;
                try
                {
                    using (FileStream stream = File.OpenRead(path))
                        data = DicomFile.Open(stream).Dataset;
                }
                catch (InvalidDataException)
                {
                    continue;
                }
                m_SlideSize += (ulong)new FileInfo(path).Length;
                uids.Add(data.GetValueOrDefault(DicomTag.SeriesInstanceUID, 0, ""));
                string flavor = data.GetValueOrDefault(DicomTag.ImageType, 2, "");
                if (flavor != "VOLUME" && flavor != "THUMBNAIL")
                    continue;

                (uint, uint) size = (data.GetValue<uint>(DicomTag.TotalPixelMatrixColumns, 0), data.GetValue<uint>(DicomTag.TotalPixelMatrixRows, 0));
                if (!levels.ContainsKey(size))
                    levels[size] = new ZoomLevel();
                levels[size].Files.Add(path);
                m_IsIncrementalMortonCode &= IsInMortonOrder(data, size.Item1, size.Item2);
            }
            m_ZoomLevels = levels.OrderByDescending(l => (ulong)l.Key.Item1 * l.Key.Item2).Select(l => l.Value).ToList();
            m_SlideUID = uids.Count == 1 ? uids.Single() : null;
        }

        /// <summary>
        /// True when, in every image of the zoom levels, the frames' Morton (Z-order) codes never
        /// decrease.
        /// </summary>
        public bool IsIncrementalMortonCode()
        {
            return m_IsIncrementalMortonCode;
        }

        /// <summary>
        /// Ends pre-reading and closes the files it holds open.
        /// </summary>
        public void Close()
        {
            IsPreReading = false;
            foreach (ZoomLevel level in m_ZoomLevels)
            {
                level.PreReadStream?.Dispose();
                level.PreReadStream = null;
            }
        }

        /// <summary>
        /// The highest zoom level index asked for so far; -1 before any.
        /// </summary>
        public int GetGreaterOpenedZoomlevelIndex()
        {
            return m_GreaterOpenedZoomlevel;
        }

        /// <summary>
        /// Opens the zoom level and, while pre-reading is on, reads the next chunk of its files, so
        /// that later reads find it in the system's file cache. False when nothing was read. A level's
        /// files are read whole, whatever focal planes they hold, so FocusId does not narrow it.
        /// </summary>
        public bool PreLoadNextChunk(int FocusId, int Zoomlevel)
        {
            ZoomLevel level = m_ZoomLevels[Zoomlevel];
            m_GreaterOpenedZoomlevel = Math.Max(m_GreaterOpenedZoomlevel, Zoomlevel);
            while (IsPreReading)
            {
                if (level.PreReadStream == null)
                {
                    if (level.NextFile == level.Files.Count)
                        return false;
                    level.PreReadStream = File.OpenRead(level.Files[level.NextFile++]);
                }
                if (level.PreReadStream.Read(m_Chunk, 0, c_ChunkSize) > 0)
                    return true;
                level.PreReadStream.Dispose();
                level.PreReadStream = null;
            }
            return false;
        }

        /// <summary>
        /// The size is that of one slide only when all the DICOM files share one slide UID.
        /// </summary>
        public bool GetIsValidSlideSize()
        {
            return m_SlideUID != null;
        }

        /// <summary>
        /// The bytes of the folder's DICOM files.
        /// </summary>
        public ulong GetSlideSize()
        {
            return m_SlideSize;
        }

        /// <summary>
        /// The Series Instance UID that all the files share; null when they do not share one.
        /// </summary>
        public string GetSlideUID()
        {
            return m_SlideUID;
        }

        /// <summary>
        /// Frame positions come from the per-frame plane positions (1-based pixels); without them
        /// the frames fill the total pixel matrix row by row, plane after plane (TILED_FULL).
        /// </summary>
        private static bool IsInMortonOrder(DicomDataset Data, uint Width, uint Height)
        {
            uint tileWidth = Data.GetValue<uint>(DicomTag.Columns, 0), tileHeight = Data.GetValue<uint>(DicomTag.Rows, 0);
            uint tilesAcross = (Width + tileWidth - 1) / tileWidth, tilesPerPlane = tilesAcross * ((Height + tileHeight - 1) / tileHeight);
            DicomSequence frames = Data.GetDicomItem<DicomSequence>(DicomTag.PerFrameFunctionalGroupsSequence);
            IEnumerable<(uint, uint)> tiles = frames != null
                ? frames.Items.Select(f => f.GetSequence(DicomTag.PlanePositionSlideSequence).Items[0])
                    .Select(p => ((uint)(p.GetValue<int>(DicomTag.ColumnPositionInTotalImagePixelMatrix, 0) - 1) / tileWidth,
                        (uint)(p.GetValue<int>(DicomTag.RowPositionInTotalImagePixelMatrix, 0) - 1) / tileHeight))
                : Enumerable.Range(0, Data.GetValueOrDefault(DicomTag.NumberOfFrames, 0, 1)).Select(i => ((uint)i % tilesPerPlane % tilesAcross, (uint)i % tilesPerPlane / tilesAcross));
            ulong[] codes = tiles.Select(t => MortonCode(t.Item1, t.Item2)).ToArray();
            return codes.Zip(codes.Skip(1), (previous, next) => previous <= next).All(b => b);
        }

        /// <summary>
        /// Interleaves the bits: X in the even bits, Y in the odd ones.
        /// </summary>
        private static ulong MortonCode(uint X, uint Y)
        {
            ulong code = 0;
            for (int bit = 0; bit < 32; bit++)
                code |= (ulong)(X >> bit & 1) << (2 * bit) | (ulong)(Y >> bit & 1) << (2 * bit + 1);
            return code;
        }
    }
}
