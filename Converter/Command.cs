/*
 * Holds what one conversion needs and what it leaves behind, as plain properties with no change
 * notification, so the window refreshes its lists itself after changing any of them. The window
 * gives each command an ID from its running counter and moves Status through Queued, NotConnected,
 * InProgress and a final state. When the engine returns, the window writes the times, the result
 * code and the error text. Of the sw* values, the window itself reads only the three action values
 * and the three move folders, chosen by whether the result was Finished, Warning or Error.
 */
using System;
using System.Collections.Generic;
using SlideConverterManagedInterface;

namespace Converter
{
    /// <summary>
    /// One queued conversion: its input, its output and the switches it runs with. The queue
    /// list shows it and QueueDocument stores it; the sw* members are filled from the
    /// DefaultParameters settings (App.loadParameters) or by the Switches dialog.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Shown in the "#" column of the queue; when the queue is loaded, the next ID handed out
        /// becomes one more than the highest ID found.
        /// </summary>
        public int ID { get; set; }
        public ConvertStatus Status { get; set; }
        public string ProgressText { get; set; }
        /// <summary>
        /// Set when a conversion ends: true for Finished and Warning, false only for Error.
        /// </summary>
        public bool finishedsuccess { get; set; }
        /// <summary>
        /// The engine's 32-bit result held as an unsigned value, so a result of -1 is stored as
        /// 4294967295 and a result of 0 stays 0.
        /// </summary>
        public long ConversionHResult { get; set; }

        public SlideFormat InputFormat { get; set; }
        public SlideFormat OutputFormat { get; set; }
        public FileType InputType { get; set; }
        public FileType OutputType { get; set; }
        public SlideData InputSlide { get; set; }
        public SlideData OutputSlide { get; set; }
        public int InputUtilization { get; set; }
        /// <summary>
        /// For server input, built from the server name, user, password, security and utilization
        /// of InputSlide when it is still null at login time.
        /// </summary>
        public ServerConnection InputConnection { get; set; }
        /// <summary>
        /// When set, it alone decides whether a server output counts as connected; when null, the
        /// server of OutputServerFolder is checked instead.
        /// </summary>
        public ServerConnection OutputConnection { get; set; }
        public ServerFolderType OutputServerFolderType { get; set; }
        public FolderData OutputServerFolder { get; set; }
        public BarcodeSource OutputBarcodeSource { get; set; }
        public string OutputFolder { get; set; } = string.Empty;
        /// <summary>
        /// Passed to the engine as the output path and shown in the output column of the queue.
        /// </summary>
        public string OutputFile { get; set; } = string.Empty;
        public int ThumbnailImage { get; set; }
        /// <summary>
        /// When it holds any path, exactly these entries are deleted or moved after the conversion,
        /// instead of InputSlide.path alone.
        /// </summary>
        public List<string> ListInputSlideFilesToHandle { get; set; }
        public bool isFolderAdd { get; set; }

        public string errormessage { get; set; }
        /// <summary>
        /// Cleared at the start of every conversion, so it only ever holds the entries of the
        /// latest run.
        /// </summary>
        public List<string> convertlog { get; set; } = new List<string>();
        /// <summary>
        /// The gross pair spans the whole handling of one run, licence check and logging included;
        /// the net pair spans only the engine call and stays at its default when the licence stops
        /// the run.
        /// </summary>
        public DateTime conversionStartGross { get; set; }
        public DateTime conversionEndGross { get; set; }
        public DateTime conversionStartNet { get; set; }
        public DateTime conversionEndNet { get; set; }

        public string swBarcodeParseRegex { get; set; }
        /// <summary>
        /// Compared with SourcePostConversionAction values: only Delete and Move act on a local
        /// input slide, and Move does nothing while the matching move folder is null or empty.
        /// </summary>
        public int swActionForInputSlideOfFinishedConversions { get; set; }
        public int swActionForInputSlideOfWarningConversions { get; set; }
        public int swActionForInputSlideOfFailedConversions { get; set; }
        public string swFinishedMoveFolder { get; set; }
        public string swWarningMoveFolder { get; set; }
        public string swFailedMoveFolder { get; set; }
        public double swHamaBrightness { get; set; }
        public double swHamaContrast { get; set; }
        public double swHamaGamma { get; set; }
        public bool swRotate { get; set; }
        public bool swTransferOnly { get; set; }
        public bool swExtendedFocusOnly { get; set; }
        public bool swDicomBasicOffset { get; set; }
        public int swDicomPixelAcc { get; set; }
        public int swDicomXYAcc { get; set; }
        public int swDicomDepthAcc { get; set; }
        public bool swDicomPlanePos { get; set; }
        public bool swDicomOpticalRef { get; set; }
        public int swDicomTilePool { get; set; }
        public bool swTiffCompressionChange { get; set; }
        public int swTiffCompressionType { get; set; }
        public int swTiffCompressionRate { get; set; }
        public int swTiledTiffCompressionType { get; set; }
        public int swTiledTiffCompressionRate { get; set; }
        public int swTiledTiffColor { get; set; }
        public int swTiffType { get; set; }
        public bool swTiffZeroBasedIndex { get; set; }
        public bool swNonTiledTiffOutput { get; set; }
        public bool swNonTiledTiffAutoSelectZoomLevel { get; set; }
        public double swXResolution { get; set; }
        public double swYResolution { get; set; }
        public bool swArchiveAnnotations { get; set; }
        public int swZoomlevelResolution { get; set; }
        public bool swCopyOrganStaining { get; set; }
        public int swTiledTiffFileGeneration { get; set; }
        public bool swChangeMrxsOutputCompression { get; set; }
        public int swSelectedOutputMrxsCompressionType { get; set; }
        public int swJpegInMrxsCompressionRate { get; set; }
        public bool swAnonymizeSlide { get; set; }
        public bool swExportAnnotationMetadata { get; set; }
        public int swOutputTileSize { get; set; }
        public int swMaxNumberOfTransferredAnnotations { get; set; }
        public bool swDicomUseExtendedOffsetTable { get; set; }
        public bool swDicomConvertAnnotations { get; set; }
        public string swDicomHostName { get; set; }
        public string swDicomScpAet { get; set; }
        public string swDicomScpAec { get; set; }
        public int swDicomScpTcpIpPort { get; set; }
        public int swDicomSendingThreadLimit { get; set; }
        public bool swDicomPerformHardStop { get; set; }
        public int swDicomSubtype { get; set; }
        public bool SendDicomSeriesUID { get; set; }
        public string swDicomStowRsURL { get; set; }
        public string swDicomStowRsUserName { get; set; }
        public string swDicomStowRsPassword { get; set; }
        public int swDicomStowRsSendingThreadLimit { get; set; }
        public bool swDicomStowRsPerformHardStop { get; set; }
        public int swDicomStowRsTimeoutInSeconds { get; set; }
    }
}
