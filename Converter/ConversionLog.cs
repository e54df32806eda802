/*
 * Keeps a per-day XML record of slide conversions in memory and writes it to a date-stamped file
 * in the configured log folder. Instance builds the shared document with its root element, and
 * AddConversionLog appends one entry per Command. Save writes the document out, so entries exist
 * only in memory until Save is called. All state is static: the document and the path of the file
 * it belongs to. When the date in FileName moves on, the next AddConversionLog saves the old
 * document under its remembered path and starts an empty one. UpdateLogFolder deletes dated log
 * files past a maximum age, and ReNameLogFiles renames files with the converter prefix to the
 * slidemaster prefix.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SlideConverterManagedInterface;
using Converter.XliffEnums;

namespace Converter
{
    /// <summary>
    /// The methods are instance members but read and write only static fields, so every caller
    /// works on the same document.
    /// </summary>
    public sealed class ConversionLog 
    {
        // constants

        // batch markup
        private const string CONVERSION         = "SlideMaster";
        private const string LOG                = "Log";
        private const string STATUS             = "Status";
        private const string INPUT              = "Input";
        private const string OUTPUT             = "Output";
        private const string INPUT_FORMAT       = "InputFormat";
        private const string OUTPUT_FORMAT      = "OutputFormat";
        private const string PROPERTIES         = "Properties";
        private const string TIFF_COMPRESSION   = "TiffCompression";
        private const string CHANGE_COMPRESSION = "ChangeCompression";
        private const string COMPRESSION_TYPE   = "CompressionType";
        private const string COMPRESSION_RATE   = "CompressionRate";
        private const string TIFF_TYPE          = "TiffType";
        private const string TIFF_ZERO_BASED_INDEX = "TiffZeroBasedIndex";
        private const string NONTILED_TIFF_OUTPUT  = "NonTiledTiffOutput";
        private const string NONTILED_TIFF_AUTO_SELECT_ZOOM_LEVEL  = "NonTiledTiffAutoSelectZoomLevel";
        private const string HAMAMATSU_COLOR    = "HamamatsuColor";
        private const string BRIGHTNESS         = "Brightness";
        private const string CONTRAST           = "Contrast";
        private const string GAMMA              = "Gamma";
        private const string DICOM              = "Dicom";
        private const string DICOM_SUBTYPE      = "subtype";
        private const string DICOM_USE_EXTENDED_OFFSET_TABLE = "use-extended-offset-table";
        private const string IMAGE_RESOLUTION   = "ImageResolution";
        private const string IMAGE_RESOLUTION_X = "X";
        private const string IMAGE_RESOLUTION_Y = "Y";
        private const string OTHER              = "Other";
        private const string TRANSFER_ONLY      = "TransferOnly";
        private const string EXTENDED_FOCUS_ONLY = "ExtendedFocusOnly";
        private const string DELETE_INPUT       = "DeleteInput";
        private const string ANONYMIZE_SLIDE    = "AnonymizeSlide";
        private const string ROTATE             = "Rotate";
        private const string CHANGE_OUTPUT_MRXS_COMPRESSION = "ChangeOutputMrxsCompression";
        private const string SELECTED_OUTPUT_MRXS_COMPRESSION_TYPE = "SelectedOutputMrxsCompressionType";
        private const string CONVERSION_START   = "ProcessStart";
        private const string CONVERSION_END     = "ProcessEnd";
        private const string CONVERSION_DURATION= "ProcessDuration";
        private const string ERROR_MESSAGE      = "ErrorMessage";
        private const string LOG_MESSAGES       = "LogMessages";
        private const string MESSAGE            = "Message";

        // end of constants end

        // singleton implementation
        private static ConversionLog ms_Instance;
        
        // document 
        private static XDocument ms_Document;
        /// <summary>
        /// Holds the full path of the file the in-memory document belongs to. AddConversionLog
        /// compares its file name with the current FileName to detect a change of day, and Save
        /// sets it after each successful save.
        /// </summary>
        private static string ms_strLastFileName;

        private ConversionLog()
        {
            
        }

        public static ConversionLog Instance
        {
            get
            {
                // The first access builds the empty document with its root and binds it to today's
                // file name. Every later access returns the same object.
                if (ms_Instance == null)
                {
                    ms_Instance =  new ConversionLog();
                    ms_Document = new XDocument();
                    ms_Document.Add(new XElement(CONVERSION));
                    // Remembering the name here lets the rollover check in AddConversionLog notice
                    // a later change of date.
                    ms_strLastFileName = FileName;
                }
                return ms_Instance;
            }
        }
        // end of singleton implementation

         public static string FileName
             {
                 get
                 {
                     // The path is recomputed on every read from the settings folder and the local
                     // date, so it changes at local midnight. The name is slidemaster_log_
                     // followed by eight date digits and .xml.
                     return Path.Combine(Properties.Settings.Default.Logfolder, "slidemaster_log_" + DateTime.Now.ToString("yyyyMMdd") + ".xml");
                 }
             }
        
        public void Save()
        {
            
            // The bool result is dropped here, so failures show up only as entries written through
            // ErrorLog.
            Save(FileName);
        }

        /// <summary>
        /// Writes the document to the given path and returns false after logging any exception. An
        /// existing file is replaced through a temporary copy; a new file is written directly after
        /// its folder is created.
        /// </summary>
        private bool Save(string strFileFullPath)

        { 
            if (File.Exists(strFileFullPath))
            {
                // For an existing file, the document is first written to path.new and then swapped
                // in, so the old content stays on disk until the new file has been fully written.
                String strNewFileFullPath = strFileFullPath + ".new";
                String strBackupFileFullPath = strFileFullPath + ".bak";

                try
                {
                    ms_Document.Save(strNewFileFullPath);
                    if (File.Exists(strNewFileFullPath))
                    {
                        // File.Replace moves the .new file over the target and keeps the previous
                        // content as .bak, which is deleted right after.
                        File.Replace(strNewFileFullPath, strFileFullPath, strBackupFileFullPath);

                        // delete old file
                        if (File.Exists(strBackupFileFullPath))
                        {
                            File.Delete(strBackupFileFullPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
                    return false;
                }
            }
            else // does not exist
            {
                // The folder part of the path is created on demand, so the first save into a
                // folder that does not exist yet can still succeed.
                String strFileDirectory = Path.GetDirectoryName(strFileFullPath);

                // create directory first
                if (!Directory.Exists(strFileDirectory))
                {
                    try
                    {
                        Directory.CreateDirectory(strFileDirectory);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
                        return false;
                    }
                }

                // save file
                try
                {
                    ms_Document.Save(strFileFullPath);
                }
                catch (Exception ex)
                {
                    ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
                    return false;
                }
            }
            // A successful save, like the rollover in AddConversionLog, updates the remembered file
            // name that the rollover check compares against.
            ms_strLastFileName = strFileFullPath;
            return true;
        }
     
        /// <summary>
        /// Replaces the in-memory document with today's file if it exists, discarding any entries
        /// added before the call. It returns false and keeps the current document when the file is
        /// missing or cannot be parsed. The remembered file path is left unchanged.
        /// </summary>
        public bool Load()
        {
            if (!File.Exists(FileName))
            {
                return false;
            }

            try
            {
                ms_Document = XDocument.Load(FileName);
            }
            catch (Exception ex)
            {
                ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends one Log element built from the command to the in-memory document. It returns
        /// false for a null command or when the document has no SlideMaster root, for example after
        /// Load read a file with a different root.
        /// </summary>
        public bool AddConversionLog(Command c)
        {

            if (c == null)
            {
                return false;
            }

            // if filename has changed save and create new document
            if(Path.GetFileName(FileName) != Path.GetFileName(ms_strLastFileName))
            {
                Save(ms_strLastFileName);
                ms_Document = new XDocument();
                ms_Document.Add(new XElement(CONVERSION));
                ms_strLastFileName = FileName;
            }

            XElement xlist = ms_Document.Element(CONVERSION);
            if (xlist == null)
            {
                return false;
            }

            // create elements with attributes
            XElement l = new XElement(LOG);

            // Status, input path and output path go in as attributes of Log; the remaining values
            // become child elements.
            l.Add(new XAttribute(STATUS, c.Status.ToString()));
            l.Add(new XAttribute(INPUT, c.InputSlide.path));
            l.Add(new XAttribute(OUTPUT, c.OutputFile));

            // other values
            l.Add(new XElement(INPUT_FORMAT, c.InputFormat.ToString()));
            l.Add(new XElement(OUTPUT_FORMAT, c.OutputFormat.ToString()));

            // properties

            // properties/tiff compression
            XElement properties = new XElement(PROPERTIES);
            // Compression settings are logged only for the three TIFF-style outputs. OMETIF output
            // also gets the four type, index and non-tiled settings below.
            if((c.OutputFormat == SlideFormat.TIFFTILED || c.OutputFormat == SlideFormat.TIFF || c.OutputFormat == SlideFormat.OMETIF))
            {
                XElement tiffcomp = new XElement(TIFF_COMPRESSION);
                tiffcomp.Add(new XElement(CHANGE_COMPRESSION, c.swTiffCompressionChange.ToString()));
                tiffcomp.Add(new XElement(COMPRESSION_TYPE, c.swTiffCompressionType.ToString()));
                tiffcomp.Add(new XElement(COMPRESSION_RATE, c.swTiffCompressionRate.ToString()));

                properties.Add(tiffcomp);
            }

            if(c.OutputFormat == SlideFormat.OMETIF)
            {
                properties.Add(new XElement(TIFF_TYPE, c.swTiffType.ToString()));
                properties.Add(new XElement(TIFF_ZERO_BASED_INDEX, c.swTiffZeroBasedIndex.ToString()));
                properties.Add(new XElement(NONTILED_TIFF_OUTPUT, c.swNonTiledTiffOutput.ToString()));
                properties.Add(new XElement(NONTILED_TIFF_AUTO_SELECT_ZOOM_LEVEL, c.swNonTiledTiffAutoSelectZoomLevel.ToString()));
            }

            if(c.InputFormat == SlideFormat.HAMAMATSU)
            {
                XElement hamacol = new XElement(HAMAMATSU_COLOR);
                hamacol.Add(new XElement(BRIGHTNESS, c.swHamaBrightness.ToString()));
                hamacol.Add(new XElement(CONTRAST, c.swHamaContrast.ToString()));
                hamacol.Add(new XElement(GAMMA, c.swHamaGamma.ToString()));
                properties.Add(hamacol);
            }

            if(c.OutputFormat == SlideFormat.DICOM)
            {
                XElement dicom = new XElement(DICOM);
                dicom.Add(new XElement(DICOM_USE_EXTENDED_OFFSET_TABLE, c.swDicomUseExtendedOffsetTable.ToString()));

                string strSubtype = string.Empty;
                // The numeric subtype is mapped to a label from App.ResourceLocalizer, so the
                // logged text is whatever that lookup returns. Any value outside the three cases
                // leaves an empty subtype element.
                switch (c.swDicomSubtype)
                {
                    case (int)DicomSubtype.TILED_FULL:
                        strSubtype = App.ResourceLocalizer.GetString(RESOURCES.labelPropertyDicomSubtypeTiledFull);
                        break;
                    case (int)DicomSubtype.TILED_SPARSE_NORMAL:
                        strSubtype = App.ResourceLocalizer.GetString(RESOURCES.labelPropertyDicomSubtypeTiledSparseNormal);
                        break;
                    case (int)DicomSubtype.TILED_SPARSE_MORTON:
                        strSubtype = App.ResourceLocalizer.GetString(RESOURCES.labelPropertyDicomSubtypeTiledSparseMorton);
                        break;
                }
                dicom.Add(new XElement(DICOM_SUBTYPE, strSubtype));

                properties.Add(dicom);
            }

            // Only PLUS input gets its X and Y resolution logged.
            if(c.InputFormat == SlideFormat.PLUS)
            {
                XElement res = new XElement(IMAGE_RESOLUTION);
                res.Add(new XElement(IMAGE_RESOLUTION_X, c.swXResolution.ToString()));
                res.Add(new XElement(IMAGE_RESOLUTION_Y, c.swYResolution.ToString()));
                properties.Add(res);
            }

            XElement other = new XElement(OTHER);
            other.Add(new XElement(TRANSFER_ONLY, c.swTransferOnly.ToString()));

            // The extended-focus flag is logged only when both sides qualify: input MRXS, DICOM or
            // VMS, and output MRXS, DICOM, OMETIF or OMETIFPYRAMID. For example, VMS to TIFF logs
            // no such element.
            if(((c.InputFormat == SlideFormat.MRXS) || (c.InputFormat == SlideFormat.DICOM) || (c.InputFormat == SlideFormat.VMS))
                && ((c.OutputFormat == SlideFormat.MRXS)|| (c.OutputFormat == SlideFormat.DICOM) || (c.OutputFormat == SlideFormat.OMETIF) || (c.OutputFormat == SlideFormat.OMETIFPYRAMID)))
            {
                other.Add(new XElement(EXTENDED_FOCUS_ONLY, c.swExtendedFocusOnly.ToString()));
            }

            // The flag is true only when the input action is Delete. Every other action value logs
            // false.
            other.Add(new XElement(DELETE_INPUT, (c.swActionForInputSlideOfFinishedConversions == (int)SourcePostConversionAction.Delete).ToString())); 
            
            other.Add(new XElement(ANONYMIZE_SLIDE, c.swAnonymizeSlide.ToString()));

            // The rotate setting is logged only for TIFF or Hamamatsu input.
            if((c.InputFormat == SlideFormat.TIFF)|| c.InputFormat == SlideFormat.HAMAMATSU)
            {
                other.Add(new XElement(ROTATE, c.swRotate.ToString()));
            }

            // The MRXS compression settings are written when either the input or the output is
            // MRXS.
            if(c.InputFormat == SlideFormat.MRXS || c.OutputFormat == SlideFormat.MRXS)
            {
                other.Add(new XElement(CHANGE_OUTPUT_MRXS_COMPRESSION, c.swChangeMrxsOutputCompression.ToString()));
                other.Add(new XElement(SELECTED_OUTPUT_MRXS_COMPRESSION_TYPE, c.swSelectedOutputMrxsCompressionType.ToString()));
            }

            properties.Add(other);
            l.Add(properties);

            // Equal net start and end timestamps select the gross pair; otherwise the net pair is
            // logged. The duration is rounded to two decimals and suffixed, so 83.456 seconds
            // becomes "83.46 sec", with the decimal separator taken from the current culture.
            if (c.conversionStartNet == c.conversionEndNet)
            {
                l.Add(new XElement(CONVERSION_START, c.conversionStartGross.ToString()));
                l.Add(new XElement(CONVERSION_END, c.conversionEndGross.ToString()));
                l.Add(new XElement(CONVERSION_DURATION, (Math.Round((c.conversionEndGross - c.conversionStartGross).TotalSeconds, 2)).ToString() + " sec"));
            }
            else
            {
                l.Add(new XElement(CONVERSION_START, c.conversionStartNet.ToString()));
                l.Add(new XElement(CONVERSION_END, c.conversionEndNet.ToString()));
                l.Add(new XElement(CONVERSION_DURATION, (Math.Round((c.conversionEndNet - c.conversionStartNet).TotalSeconds, 2)).ToString() + " sec"));
            }

            // The error message is added as an attribute only when it is neither null nor empty,
            // so other entries carry no ErrorMessage attribute.
            if (c.errormessage != null && c.errormessage != string.Empty)
            {
                l.Add(new XAttribute(ERROR_MESSAGE, c.errormessage));
            }

            // write log
            if (c.convertlog.Count > 0)
            {
                XElement messages = new XElement(LOG_MESSAGES);
                foreach (string strMessage in c.convertlog)
                {
                    messages.Add(new XElement(MESSAGE, strMessage));
                }
                l.Add(messages);
            }

            // Entries are appended in call order, so the file lists conversions in the order they
            // were logged.
            xlist.Add(l);

            // not saving here
            return true;
        }

        /// <summary>
        /// Deletes dated log files older than the given number of days. It returns false without
        /// touching anything if the folder is missing or the age is zero or negative. Exceptions
        /// from File.Delete are not caught here and reach the caller.
        /// </summary>
        public bool UpdateLogFolder(string strLogFolder, int nMaxAgeOfLogFilesInDays)
        {
            if (!Directory.Exists(strLogFolder) || nMaxAgeOfLogFilesInDays <= 0)
            {
                return false;
            }

            DirectoryInfo dirInfo = new DirectoryInfo(strLogFolder);
            FileInfo[] fileInfos = dirInfo.GetFiles("*.xml");
            foreach (FileInfo fileInfo in fileInfos)
            {
                // separate filename and timestamp (filenames in log folder must match "slidemaster_log_<yyyymmdd>.xml")
                String[] fileInfoStringArray = Regex.Split(fileInfo.Name, @"^(slidemaster_log_)([0-9]{8})(.xml)$").Where(x => x.Length > 0).ToArray();

                if (fileInfoStringArray.Length > 1)
                {
                    // check if timestamp is a valid date
                    String[] dateStringArray = Regex.Split(fileInfoStringArray[1], @"^([0-9]{4})([0-9]{2})([0-9]{2})$").Where(x => x.Length > 0).ToArray();
                    int year = Int32.Parse(dateStringArray[0]);
                    int month = Int32.Parse(dateStringArray[1]);
                    int day = Int32.Parse(dateStringArray[2]);
                    // This range check rejects values such as month 13 or day 0 before a DateTime
                    // is built; the catch below handles the remaining impossible dates.
                    if ((month >= 1 && month <= 12) && (day >= 1 && day <= 31))
                    {
                        DateTime logFileDate;
                        try
                        {
                            logFileDate = new DateTime(year, month, day); // instantiate date; avoid errors from impossible dates like Feb 31
                        }
                        catch
                        {
                            continue;
                        }

                        // delete file if it is older than max age
                        if ((DateTime.Now - logFileDate).TotalDays > nMaxAgeOfLogFilesInDays)
                        {
                            File.Delete(Path.Combine(strLogFolder, fileInfo.Name));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Renames every converter_log*.xml at the top level of the folder to the slidemaster
        /// prefix. It returns false if the folder is missing or any move fails, for example because
        /// the target name already exists, and files after the failing one stay unrenamed.
        /// </summary>
        public bool ReNameLogFiles(string strLogFolder)
        {
            if (!Directory.Exists(strLogFolder))
            {
                return false;
            }

            try
            {
                String[] logFilePaths = Directory.GetFiles(strLogFolder, @"converter_log*.xml", SearchOption.TopDirectoryOnly);
                foreach (String strLogFilePath in logFilePaths)
                {
                    // Replace runs over the full path, but GetFileName keeps only the name, so a
                    // folder path containing "converter" does not change the target. For example,
                    // converter_log_ plus eight digits .xml becomes slidemaster_log_ plus the same
                    // digits .xml.
                    String strLogName = Path.GetFileName(strLogFilePath.Replace("converter", "slidemaster"));
                    File.Move(strLogFilePath, Path.Combine(strLogFolder, strLogName));
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
