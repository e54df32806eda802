using _fenlaVik.Interfaces;
using FellowOakDicom;
using FellowOakDicomAPIWrapper;
using System.IO;

namespace _fenlaVik
{
    /// <summary>
    /// Writes data sets as DICOM Part 10 files into one directory.
    /// </summary>
    public class FileTarget
    {
        private string m_Directory;

        public bool OmitBOT { get; set; }

        public bool UseExtendedOffsetTable { get; set; }

        /// <summary>
        /// False writes sequences and items with undefined length plus delimiters.
        /// </summary>
        public bool ExplicitLengthSequences { get; set; } = true;

        public string BaseFileName { get; set; }

        /// <summary>
        /// Including the dot.
        /// </summary>
        public string FileExtension { get; set; } = ".dcm";

        public bool UseInstanceNumber { get; set; }

        public bool UseInConcatenationNumber { get; set; }

        public FileTarget(bool OmitBOT, bool UseExtendedOffsetTable, string Directory)
        {
            this.OmitBOT = OmitBOT;
            this.UseExtendedOffsetTable = UseExtendedOffsetTable;
            m_Directory = Directory;
        }

        /// <summary>
        /// Writes the file BaseFileName[_InstanceNumber][_InConcatenationNumber]FileExtension and
        /// returns its full path. A given InstanceUID is first set into Data, so the SOP Instance
        /// UID written is always Data.InstanceUID. An existing file is replaced only with CanOverwrite.
        /// </summary>
        public string Write(IDcmDataSet Data, int imageIndex, string TransferSyntax, string ImageFlavorName = "", int InstanceNumber = 0, string InstanceUID = "", int InConcatenationNumber = -1,
            string ConcatenationUID = "", bool CanOverwrite = false)
        {
            if (!string.IsNullOrEmpty(InstanceUID))
                Data.Set(0x0008, 0x0018, InstanceUID);

            string fileName = BaseFileName + (UseInstanceNumber ? "_" + InstanceNumber : "") + (UseInConcatenationNumber ? "_" + InConcatenationNumber : "") + FileExtension;
            string path = Path.Combine(m_Directory, fileName);
            using (FileStream stream = new FileStream(path, CanOverwrite ? FileMode.Create : FileMode.CreateNew))
            {
                new DicomFile((DcmDataSet)Data, TransferSyntax).Save(stream, new DicomWriteOptions { ExplicitLengthSequences = ExplicitLengthSequences });
            }
            return path;
        }
    }
}
