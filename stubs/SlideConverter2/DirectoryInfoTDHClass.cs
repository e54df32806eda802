// Stand-in for the native (COM) slide library SlideConverter2: its format checker. It decides a
// file's or folder's format from the extension, signature bytes and TIFF tags (classic TIFF and
// BigTIFF, both byte orders) and decodes no pixels. Unknown input gives FF_UNKNOWN.
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SlideConverter2.wrapper
{
    public class DirectoryInfoTDHClass : DirectoryInfoTDH
    {
        private const int ImageWidth = 256, ImageDescription = 270, TileWidth = 322, SubIFDs = 330, Xmp = 700;

        private static readonly (byte[] Signature, TDH_FILE_FORMAT Format)[] Images =
        {
            (new byte[] { 0xFF, 0xD8, 0xFF }, TDH_FILE_FORMAT.FF_JPG),
            (new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, TDH_FILE_FORMAT.FF_PNG),
            (new byte[] { 0x42, 0x4D }, TDH_FILE_FORMAT.FF_BMP),
            (new byte[] { 0x00, 0x00, 0x00, 0x0C, 0x6A, 0x50, 0x20, 0x20, 0x0D, 0x0A, 0x87, 0x0A }, TDH_FILE_FORMAT.FF_JP2),
            (new byte[] { 0xFF, 0x4F, 0xFF, 0x51 }, TDH_FILE_FORMAT.FF_JP2),
            (new byte[] { 0x49, 0x49, 0xBC }, TDH_FILE_FORMAT.FF_JPEGXR),
        };

        private readonly Dictionary<TDH_CONVERT_PARAMETERS, object> m_Metadata = new Dictionary<TDH_CONVERT_PARAMETERS, object>();

        public void CheckFileFormat(string path, ref TDH_FILE_FORMAT format)
        {
            format = TDH_FILE_FORMAT.FF_UNKNOWN;
            if (Directory.Exists(path))
            {
                if (OmeTiffFiles(path).Any())
                {
                    format = TDH_FILE_FORMAT.FF_OME_TIFF;
                }
                return;
            }
            byte[] head = Head(path);
            if (head == null)
            {
                return;
            }
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == ".mrxs")
            {
                // the slide's data lies in a folder of the same base name beside the file, with its
                // index Slidedat.ini
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileNameWithoutExtension(path), "Slidedat.ini")))
                {
                    format = TDH_FILE_FORMAT.FF_MRXS;
                }
            }
            else if (extension == ".ndpis")
            {
                format = TDH_FILE_FORMAT.FF_NDPIS;
            }
            else if (extension == ".isyntax")
            {
                if (Encoding.ASCII.GetString(head).StartsWith("<DataObject", StringComparison.Ordinal))
                {
                    format = TDH_FILE_FORMAT.FF_ISYNTAX;
                }
            }
            else if (head.Length >= 132 && Encoding.ASCII.GetString(head, 128, 4) == "DICM")
            {
                format = TDH_FILE_FORMAT.FF_DICOM;
            }
            else
            {
                format = TiffOrImage(path, head, extension == ".ndpi", true);
            }
        }

        public void CheckTiffFormat(string path, ref TDH_FILE_FORMAT format)
        {
            byte[] head = Head(path);
            format = head == null ? TDH_FILE_FORMAT.FF_UNKNOWN : TiffOrImage(path, head, false, false);
        }

        /// <summary>
        /// OME-TIFF only. One column per time point (0 … SizeT-1) of each master file: the index as
        /// an int in row 0, the bare file name in row 1; null when there is none. With dedicated
        /// master files, files whose OME-XML is only a BinaryOnly reference are no masters.
        /// </summary>
        public void GetMasterFilesOfSlidesInDirectory(string directory, TDH_FILE_FORMAT format, bool dedicatedMasterFiles, ref object masterFiles)
        {
            masterFiles = null;
            if (format != TDH_FILE_FORMAT.FF_OME_TIFF || !Directory.Exists(directory))
            {
                return;
            }
            var slides = (from file in OmeTiffFiles(directory)
                          where !dedicatedMasterFiles || !Named(file.Ome, "BinaryOnly").Any()
                          from t in Enumerable.Range(0, (int?)Named(file.Ome, "Pixels").FirstOrDefault()?.Attribute("SizeT") ?? 1)
                          select (t, file.Name)).ToList();
            if (slides.Count == 0)
            {
                return;
            }
            var columns = new object[2, slides.Count];
            for (int i = 0; i < slides.Count; i++)
            {
                columns[0, i] = slides[i].t;
                columns[1, i] = slides[i].Name;
            }
            masterFiles = columns;
        }

        /// <summary>
        /// OME-TIFF only: the full paths of the master and of the files that hold the planes of the
        /// time point (the TiffData whose FirstT is the index).
        /// </summary>
        public void GetInvolvedFilesOfMasterFileInDirectory(string directory, string masterFile, int timeSeriesIndex, TDH_FILE_FORMAT format, ref object files)
        {
            files = null;
            if (format != TDH_FILE_FORMAT.FF_OME_TIFF)
            {
                return;
            }
            XElement ome = OmeXml(Description(Path.Combine(directory, masterFile)));
            IEnumerable<string> referenced = ome == null ? Enumerable.Empty<string>() : Named(ome, "TiffData").Where(data => ((int?)data.Attribute("FirstT") ?? 0) == timeSeriesIndex).SelectMany(data => Named(data, "UUID")).Select(uuid => (string)uuid.Attribute("FileName"));
            files = new[] { masterFile }.Concat(referenced).Where(name => !string.IsNullOrEmpty(name)).Distinct().Select(name => Path.Combine(directory, name)).ToArray();
        }

        /// <summary>
        /// Keeps each parameter's value: row 0 holds the TDH_CONVERT_PARAMETERS, row 1 the values.
        /// </summary>
        public void SetMetadata(object parameters)
        {
            var table = (object[,])parameters;
            for (int i = 0; i < table.GetLength(1); i++)
            {
                m_Metadata[(TDH_CONVERT_PARAMETERS)table[0, i]] = table[1, i];
            }
        }

        private static TDH_FILE_FORMAT TiffOrImage(string path, byte[] head, bool ndpi, bool exactImageFormat)
        {
            List<Dictionary<int, object>> ifds = ReadTiff(path);
            if (ifds == null)
            {
                TDH_FILE_FORMAT image = Images.FirstOrDefault(i => head.Length >= i.Signature.Length && i.Signature.SequenceEqual(head.Take(i.Signature.Length))).Format;
                return exactImageFormat || image == TDH_FILE_FORMAT.FF_UNKNOWN ? image : TDH_FILE_FORMAT.FF_JPG;
            }
            if (ifds.Count == 0)
            {
                return TDH_FILE_FORMAT.FF_UNKNOWN;
            }
            string description = ifds[0].TryGetValue(ImageDescription, out object text) ? (string)text : "";
            if (ndpi)
            {
                return TDH_FILE_FORMAT.FF_NDPI;
            }
            if (description.StartsWith("Aperio", StringComparison.Ordinal))
            {
                return TDH_FILE_FORMAT.FF_SVS;
            }
            if (OmeXml(description) != null)
            {
                return TDH_FILE_FORMAT.FF_OME_TIFF;
            }
            // a tiled TIFF whose XMP names the scanner software "iScan"
            if (ifds.Any(ifd => ifd.ContainsKey(TileWidth)) && ifds.Any(ifd => ifd.TryGetValue(Xmp, out object xmp) && ((string)xmp).Contains("iScan")))
            {
                return TDH_FILE_FORMAT.FF_ROCHE;
            }
            ulong Width(Dictionary<int, object> ifd) => ifd.TryGetValue(ImageWidth, out object width) ? (ulong)width : 0;
            bool pyramid = ifds.Any(ifd => ifd.ContainsKey(SubIFDs)) || ifds.Skip(1).Any(ifd => Width(ifd) < Width(ifds[0]));
            return pyramid ? TDH_FILE_FORMAT.FF_TIFF : TDH_FILE_FORMAT.FF_SIMPLE_TIFF;
        }

        /// <summary>
        /// The first 132 bytes of a file (fewer if it is shorter), null when there is no such file.
        /// </summary>
        private static byte[] Head(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using (FileStream stream = File.OpenRead(path))
            {
                return Read(stream, 0, (ulong)Math.Min(132, stream.Length));
            }
        }

        private static string Description(string path)
        {
            List<Dictionary<int, object>> ifds = ReadTiff(path);
            return ifds != null && ifds.Count > 0 && ifds[0].TryGetValue(ImageDescription, out object text) ? (string)text : null;
        }

        /// <summary>
        /// The OME-TIFF files directly in a folder, by name, with their OME-XML.
        /// </summary>
        private static IEnumerable<(string Name, XElement Ome)> OmeTiffFiles(string directory)
        {
            return Directory.GetFiles(directory)
                .Where(file => file.EndsWith(".ome.tif", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".ome.tiff", StringComparison.OrdinalIgnoreCase))
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => (Path.GetFileName(file), OmeXml(Description(file))))
                .Where(file => file.Item2 != null);
        }

        private static XElement OmeXml(string description)
        {
            if (description == null || !description.Contains("<OME"))
            {
                return null;
            }
            try
            {
                XElement root = XDocument.Parse(description).Root;
                return root.Name.LocalName == "OME" ? root : null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static IEnumerable<XElement> Named(XElement element, string localName)
        {
            return element.Descendants().Where(e => e.Name.LocalName == localName);
        }

        /// <summary>
        /// The IFDs of a TIFF with the tags the checks use (numbers as ulong, texts as string), as
        /// far as they can be read; null when the file is no TIFF.
        /// </summary>
        private static List<Dictionary<int, object>> ReadTiff(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                if (stream.Length < 16)
                {
                    return null;
                }
                byte[] header = Read(stream, 0, 16);
                bool bigEndian = header[0] == 'M';
                ulong version = Number(header, 2, 2, bigEndian);
                if (header[0] != header[1] || (header[0] != 'I' && !bigEndian) || (version != 42 && version != 43))
                {
                    return null;
                }
                bool big = version == 43;
                int size = big ? 8 : 4, countSize = big ? 8 : 2, entrySize = big ? 20 : 12;
                var ifds = new List<Dictionary<int, object>>();
                var seen = new HashSet<ulong>();
                try
                {
                    for (ulong at = Number(header, size, size, bigEndian); at != 0 && seen.Add(at); )
                    {
                        ulong count = Number(Read(stream, at, (ulong)countSize), 0, countSize, bigEndian);
                        byte[] entries = Read(stream, at + (ulong)countSize, count * (ulong)entrySize);
                        var tags = new Dictionary<int, object>();
                        for (int e = 0; e < entries.Length; e += entrySize)
                        {
                            int tag = (int)Number(entries, e, 2, bigEndian);
                            ulong type = Number(entries, e + 2, 2, bigEndian), n = Number(entries, e + 4, size, bigEndian);
                            int valueSize = type == 3 ? 2 : type == 4 || type == 13 ? 4 : type >= 16 ? 8 : 1;
                            if (tag != ImageWidth && tag != ImageDescription && tag != TileWidth && tag != SubIFDs && tag != Xmp)
                            {
                                continue;
                            }
                            byte[] value = (ulong)valueSize * n <= (ulong)size
                                ? entries.Skip(e + 4 + size).Take(size).ToArray()
                                : Read(stream, Number(entries, e + 4 + size, size, bigEndian), (ulong)valueSize * n);
                            tags[tag] = tag == ImageDescription || tag == Xmp ? Encoding.UTF8.GetString(value, 0, (int)n).TrimEnd('\0') : (object)Number(value, 0, valueSize, bigEndian);
                        }
                        ifds.Add(tags);
                        at = Number(Read(stream, at + (ulong)countSize + (ulong)entries.Length, (ulong)size), 0, size, bigEndian);
                    }
                }
                catch (EndOfStreamException)
                {
                    // a damaged file: the IFDs read so far
                }
                return ifds;
            }
        }

        private static byte[] Read(Stream stream, ulong offset, ulong count)
        {
            ulong length = (ulong)stream.Length;
            if (count > length || offset > length - count)
            {
                throw new EndOfStreamException();
            }
            var bytes = new byte[count];
            stream.Position = (long)offset;
            int done = 0, n;
            while (done < bytes.Length && (n = stream.Read(bytes, done, bytes.Length - done)) > 0)
            {
                done += n;
            }
            return bytes;
        }

        private static ulong Number(byte[] bytes, int at, int size, bool bigEndian)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                value |= (ulong)bytes[at + i] << (8 * (bigEndian ? size - 1 - i : i));
            }
            return value;
        }
    }
}
