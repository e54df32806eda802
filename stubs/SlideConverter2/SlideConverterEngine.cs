// Stand-in for the conversion engine of the native slide library SlideConverter2. Slide encoding
// is not rebuilt here: the stand-in checks the input as the engine does before it converts and
// answers with a ConversionResultID code. It writes no slide, so a recognised input is answered
// with E_CNV_ERROR_IMAGE_CODEC_FAILED ("not converted: the engine is a stand-in").
#nullable disable
using System.IO;

namespace SlideConverter2.wrapper
{
    public class SlideConverterEngine
    {
        // the values of Converter.ConversionResultID
        public const int E_CNV_ERROR_CANNOT_RECOGNIZE_FILE_FORMAT = unchecked((int)0xB0000000);
        public const int E_CNV_ERROR_IMAGE_CODEC_FAILED = unchecked((int)0xB0000001);
        public const int E_CNV_ERROR_CANNOT_OPEN_SLIDE = unchecked((int)0xB0000008);

        /// <summary>
        /// Converts the slide at inputPath (a SlideFormat number) to outputPath in outputFormat;
        /// answers 0 on success, a positive code for a warning, a negative one for an error.
        /// </summary>
        public int Convert(string inputPath, int inputFormat, string outputPath, int outputFormat)
        {
            if (!File.Exists(inputPath) && !Directory.Exists(inputPath))
            {
                return E_CNV_ERROR_CANNOT_OPEN_SLIDE;
            }
            TDH_FILE_FORMAT format = TDH_FILE_FORMAT.FF_UNKNOWN;
            new DirectoryInfoTDHClass().CheckFileFormat(inputPath, ref format);
            return format == TDH_FILE_FORMAT.FF_UNKNOWN ? E_CNV_ERROR_CANNOT_RECOGNIZE_FILE_FORMAT : E_CNV_ERROR_IMAGE_CODEC_FAILED;
        }
    }
}
