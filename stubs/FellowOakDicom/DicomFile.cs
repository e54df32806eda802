// Stand-in for the fo-dicom toolkit (not served here): DICOM Part 10 files, written and read in
// Explicit or Implicit VR Little Endian (any other transfer syntax is recorded in the file meta
// information and the dataset is encoded explicitly). Encapsulated pixel data is read as its
// fragments joined; it is not written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FellowOakDicom
{
    /// <summary>
    /// Unlike fo-dicom, where ExplicitLengthSequences defaults to false and items have their own
    /// ExplicitLengthSequenceItems switch, this stub defaults to explicit lengths and the one flag
    /// governs both sequences and their items.
    /// </summary>
    public class DicomWriteOptions
    {
        /// <summary>
        /// False writes sequences and items with undefined length plus delimiters.
        /// </summary>
        public bool ExplicitLengthSequences { get; set; } = true;
    }

    public class DicomFile
    {
        private const string c_ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        private const string c_ImplementationClassUID = "2.25.146521807442315066342616209651926380593";
        private const uint c_UndefinedLength = 0xFFFFFFFF;
        private const ushort c_ItemGroup = 0xFFFE, c_Item = 0xE000, c_ItemDelimiter = 0xE00D, c_SequenceDelimiter = 0xE0DD;
        private static readonly Dictionary<string, int> s_NumberSizes = new Dictionary<string, int> { { "US", 2 }, { "SS", 2 }, { "UL", 4 }, { "SL", 4 }, { "FL", 4 }, { "FD", 8 } };
        private static readonly string[] s_LongLengthVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        public DicomDataset Dataset { get; }
        public string TransferSyntaxUID { get; }

        public DicomFile(DicomDataset dataset, string transferSyntaxUID)
        {
            Dataset = dataset;
            TransferSyntaxUID = transferSyntaxUID;
        }

        /// <summary>
        /// Preamble, "DICM", the file meta group (always explicit VR) and the dataset. The meta
        /// group takes the SOP Class and Instance UIDs from the dataset.
        /// </summary>
        public void Save(Stream stream, DicomWriteOptions options)
        {
            DicomDataset meta = new DicomDataset()
                .AddOrUpdate(new DicomItem(new DicomTag(0x0002, 0x0001), "OB", new byte[] { 0, 1 }))
                .AddOrUpdate(new DicomItem(new DicomTag(0x0002, 0x0002), "UI", Dataset.GetValueOrDefault(DicomTag.SOPClassUID, 0, "")))
                .AddOrUpdate(new DicomItem(new DicomTag(0x0002, 0x0003), "UI", Dataset.GetValueOrDefault(DicomTag.SOPInstanceUID, 0, "")))
                .AddOrUpdate(new DicomItem(new DicomTag(0x0002, 0x0010), "UI", TransferSyntaxUID))
                .AddOrUpdate(new DicomItem(new DicomTag(0x0002, 0x0012), "UI", c_ImplementationClassUID));
            byte[] metaBytes = Encode(meta, false, true);

            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(new byte[128]);
            writer.Write(Encoding.ASCII.GetBytes("DICM"));
            Encode(new DicomDataset().AddOrUpdate(new DicomItem(new DicomTag(0x0002, 0x0000), "UL", (uint)metaBytes.Length)), writer, false, true);
            writer.Write(metaBytes);
            // Only the Implicit VR Little Endian UID gives implicit encoding; any other UID, big
            // endian or deflated included, is written as Explicit VR Little Endian, unlike
            // fo-dicom, which encodes in the file's transfer syntax. Null options throw here,
            // while fo-dicom falls back to its defaults.
            Encode(Dataset, writer, TransferSyntaxUID == c_ImplicitVRLittleEndian, options.ExplicitLengthSequences);
            writer.Flush();
        }

        public static DicomFile Open(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            reader.ReadBytes(128);
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "DICM")
                throw new InvalidDataException("Not a DICOM Part 10 file");
            DicomDataset groupLength = Read(reader, stream.Position + 12, false);
            DicomDataset meta = Read(reader, stream.Position + groupLength.GetValue<long>(new DicomTag(0x0002, 0x0000), 0), false);
            string transferSyntax = meta.GetValue<string>(new DicomTag(0x0002, 0x0010), 0);
            return new DicomFile(Read(reader, stream.Length, transferSyntax == c_ImplicitVRLittleEndian), transferSyntax);
        }

        private static byte[] Encode(DicomDataset dataset, bool implicitVR, bool explicitLength)
        {
            MemoryStream buffer = new MemoryStream();
            Encode(dataset, new BinaryWriter(buffer), implicitVR, explicitLength);
            return buffer.ToArray();
        }

        private static void Encode(DicomDataset dataset, BinaryWriter writer, bool implicitVR, bool explicitLength)
        {
            foreach (DicomItem item in dataset)
            {
                string vr = item.ValueRepresentation;
                // A single byte[] value is written as one plain value even under an encapsulated
                // transfer syntax, whereas fo-dicom writes compressed pixel data as an offset
                // table item plus fragment items ended by a sequence delimiter.
                byte[] value = item is DicomSequence sequence ? EncodeItems(sequence, implicitVR, explicitLength) : EncodeValues(vr, item.Values);
                uint length = item is DicomSequence && !explicitLength ? c_UndefinedLength : (uint)value.Length;
                writer.Write(item.Tag.Group);
                writer.Write(item.Tag.Element);
                if (implicitVR)
                    writer.Write(length);
                else
                {
                    writer.Write(Encoding.ASCII.GetBytes(vr));
                    if (s_LongLengthVRs.Contains(vr))
                    {
                        writer.Write((ushort)0);
                        writer.Write(length);
                    }
                    else
                        writer.Write((ushort)length);
                }
                writer.Write(value);
            }
        }

        private static byte[] EncodeItems(DicomSequence sequence, bool implicitVR, bool explicitLength)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            foreach (DicomDataset item in sequence.Items)
            {
                byte[] content = Encode(item, implicitVR, explicitLength);
                WriteItemTag(writer, c_Item, explicitLength ? (uint)content.Length : c_UndefinedLength);
                writer.Write(content);
                if (!explicitLength)
                    WriteItemTag(writer, c_ItemDelimiter, 0);
            }
            if (!explicitLength)
                WriteItemTag(writer, c_SequenceDelimiter, 0);
            return buffer.ToArray();
        }

        private static void WriteItemTag(BinaryWriter writer, ushort element, uint length)
        {
            writer.Write(c_ItemGroup);
            writer.Write(element);
            writer.Write(length);
        }

        /// <summary>
        /// Binary numbers for the numeric VRs, one byte[] as it is, anything else as text joined
        /// by '\'. Odd lengths are padded (UI and binary with 0, text with a space).
        /// </summary>
        private static byte[] EncodeValues(string vr, object[] values)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            if (values.Length == 1 && values[0] is byte[] bytes)
                writer.Write(bytes);
            else if (IsNumeric(vr))
                foreach (object value in values)
                    WriteNumber(writer, vr, value);
            else
                writer.Write(Encoding.UTF8.GetBytes(string.Join("\\", values.Select(v => System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))));
            if (buffer.Length % 2 == 1)
                writer.Write((byte)(vr == "UI" || vr.StartsWith("O") || vr == "UN" ? 0 : ' '));
            return buffer.ToArray();
        }

        private static bool IsNumeric(string vr) => s_NumberSizes.ContainsKey(vr);

        private static void WriteNumber(BinaryWriter writer, string vr, object value)
        {
            IFormatProvider invariant = System.Globalization.CultureInfo.InvariantCulture;
            switch (vr)
            {
                case "US": writer.Write(System.Convert.ToUInt16(value, invariant)); break;
                case "SS": writer.Write(System.Convert.ToInt16(value, invariant)); break;
                case "UL": writer.Write(System.Convert.ToUInt32(value, invariant)); break;
                case "SL": writer.Write(System.Convert.ToInt32(value, invariant)); break;
                case "FL": writer.Write(System.Convert.ToSingle(value, invariant)); break;
                default: writer.Write(System.Convert.ToDouble(value, invariant)); break;
            }
        }

        private static object ReadNumber(BinaryReader reader, string vr)
        {
            switch (vr)
            {
                case "US": return reader.ReadUInt16();
                case "SS": return reader.ReadInt16();
                case "UL": return reader.ReadUInt32();
                case "SL": return reader.ReadInt32();
                case "FL": return reader.ReadSingle();
                default: return reader.ReadDouble();
            }
        }

        /// <summary>
        /// Reads elements until end, or until an item delimiter for an item of undefined length.
        /// In implicit VR the VR comes from the dictionary, else SQ for an undefined length or a value
        /// that starts with an item, else UN.
        /// </summary>
        private static DicomDataset Read(BinaryReader reader, long end, bool implicitVR)
        {
            DicomDataset dataset = new DicomDataset();
            while (reader.BaseStream.Position < end)
            {
                DicomTag tag = new DicomTag(reader.ReadUInt16(), reader.ReadUInt16());
                if (tag.Group == c_ItemGroup)
                {
                    reader.ReadUInt32();
                    break;
                }
                string vr = implicitVR ? null : Encoding.ASCII.GetString(reader.ReadBytes(2));
                uint length;
                if (implicitVR)
                    length = reader.ReadUInt32();
                else if (s_LongLengthVRs.Contains(vr))
                {
                    reader.ReadUInt16();
                    length = reader.ReadUInt32();
                }
                else
                    length = reader.ReadUInt16();
                vr = vr ?? tag.DictionaryVR ?? (length == c_UndefinedLength || StartsWithItem(reader) ? "SQ" : "UN");

                if (vr == "SQ")
                {
                    DicomSequence sequence = new DicomSequence(tag);
                    long sequenceEnd = length == c_UndefinedLength ? long.MaxValue : reader.BaseStream.Position + length;
                    while (reader.BaseStream.Position < sequenceEnd)
                    {
                        reader.ReadUInt16();
                        ushort element = reader.ReadUInt16();
                        uint itemLength = reader.ReadUInt32();
                        if (element == c_SequenceDelimiter)
                            break;
                        sequence.Items.Add(Read(reader, itemLength == c_UndefinedLength ? long.MaxValue : reader.BaseStream.Position + itemLength, implicitVR));
                    }
                    dataset.AddOrUpdate(sequence);
                }
                else if (length == c_UndefinedLength)
                {
                    // Encapsulated pixel data: items (the first is the offset table) up to the
                    // sequence delimiter.
                    MemoryStream fragments = new MemoryStream();
                    // Every item is appended, the offset table's bytes included, into one joined
                    // value, unlike fo-dicom, which keeps the offset table and each fragment
                    // apart.
                    while (true)
                    {
                        reader.ReadUInt16();
                        ushort element = reader.ReadUInt16();
                        byte[] fragment = reader.ReadBytes((int)reader.ReadUInt32());
                        if (element == c_SequenceDelimiter)
                            break;
                        fragments.Write(fragment, 0, fragment.Length);
                    }
                    dataset.AddOrUpdate(new DicomItem(tag, vr, fragments.ToArray()));
                }
                else
                    dataset.AddOrUpdate(new DicomItem(tag, vr, DecodeValues(vr, reader.ReadBytes((int)length))));
            }
            return dataset;
        }

        private static bool StartsWithItem(BinaryReader reader)
        {
            long position = reader.BaseStream.Position;
            bool item = position + 4 <= reader.BaseStream.Length && reader.ReadUInt16() == c_ItemGroup && reader.ReadUInt16() == c_Item;
            reader.BaseStream.Position = position;
            return item;
        }

        private static object[] DecodeValues(string vr, byte[] bytes)
        {
            if (IsNumeric(vr))
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
                return Enumerable.Range(0, bytes.Length / s_NumberSizes[vr]).Select(i => ReadNumber(reader, vr)).ToArray();
            }
            if (vr.StartsWith("O") || vr == "UN")
                return new object[] { bytes };
            // Text is always decoded as UTF-8 and split on backslashes, unlike fo-dicom, which
            // decodes by the Specific Character Set (ASCII by default) and keeps LT, ST, UT and UR
            // values whole.
            string text = Encoding.UTF8.GetString(bytes).TrimEnd(' ', '\0');
            return text.Length == 0 ? new object[0] : text.Split('\\');
        }
    }
}
