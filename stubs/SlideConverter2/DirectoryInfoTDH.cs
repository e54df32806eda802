// Stand-in for the native (COM) slide library SlideConverter2: the interface and enums of its
// format checker as the interop assembly exposes them. The class is in DirectoryInfoTDHClass.cs.
#nullable disable
namespace SlideConverter2.wrapper
{
    public interface DirectoryInfoTDH
    {
        void CheckFileFormat(string path, ref TDH_FILE_FORMAT format);
        void CheckTiffFormat(string path, ref TDH_FILE_FORMAT format);
        void GetMasterFilesOfSlidesInDirectory(string directory, TDH_FILE_FORMAT format, bool dedicatedMasterFiles, ref object masterFiles);
        void GetInvolvedFilesOfMasterFileInDirectory(string directory, string masterFile, int timeSeriesIndex, TDH_FILE_FORMAT format, ref object files);
        void SetMetadata(object parameters);
    }

    /// <summary>
    /// Numbered like SlideConverterManagedInterface.SlideFormat (FormatChecker casts by number).
    /// </summary>
    public enum TDH_FILE_FORMAT
    {
        FF_UNKNOWN = 0,
        FF_MRXS = 1,
        FF_NDPI = 2,
        FF_SVS = 5,
        FF_NDPIS = 9,
        FF_SIMPLE_TIFF = 10,
        FF_TIFF = 11,
        FF_JPG = 12,
        FF_PNG = 13,
        FF_BMP = 14,
        FF_JP2 = 15,
        FF_OME_TIFF = 17,
        FF_ROCHE = 18,
        FF_JPEGXR = 19,
        FF_DICOM = 20,
        FF_ISYNTAX = 22,
    }

    public enum TDH_CONVERT_PARAMETERS
    {
        CONVERTPARA_TIFFFASTFORMATCHECKING,
        CONVERTPARA_TIFFFORMATCHECKFOCUS,
    }
}
