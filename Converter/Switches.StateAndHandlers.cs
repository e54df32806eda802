/*
 * Fills a settings dialog from one queued command, from the slides about to be added, or from the
 * stored default parameters of an input format, and writes the edited switches back to the same
 * place. InitDefaultParameters takes the command or a LoadDefaults command and copies every value
 * into the controls. The handlers then keep the visible and enabled groups consistent with the
 * chosen output format, target and options. On Add or Save, WriteSwitches copies the controls into
 * a Command, which is then either queued per slide after App.ResolveOutput, written into the
 * edited command, or stored by StoreDefaults through the suffix table ms_Parameters. The output
 * server connection and the C-STORE and STOW-RS targets are held in fields, not controls, and
 * change only through the EditValues dialogs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ClCHand.wrapper;
using Converter.DefaultParameters;
using Converter.XliffEnums;
using ConverterService;
using SlideConverterManagedInterface;

namespace Converter
{
    /// <summary>
    /// The state of the dialog, how its switches are filled from and written to a command or a
    /// set of default parameters, and the handlers of its controls.
    /// </summary>
    public partial class Switches : Window
    {
        /// <summary>
        /// Zoom levels offered for non-tiled output: the usual pyramid levels, each half the size of
        /// the one before.
        /// </summary>
        private const int ZOOM_LEVELS = 10;

        /// <summary>
        /// Decides which of the Add and Save buttons is shown, whether AnnotationsLocked can hold,
        /// and whether Save writes into m_cmdSelected or into a default-parameter settings class.
        /// </summary>
        private SettingsSource m_eSettingsSource;
        /// <summary>
        /// Chooses the default-parameter class in GetDefaultParameters, which groups
        /// UpdateFormatGroups shows, and which output formats the licence enables.
        /// </summary>
        private SlideFormat m_eInputFormat;
        private SlideFormat m_eOutputFormat;
        private bool m_bIsEditing;
        /// <summary>
        /// Read only by AnnotationsLocked: while the queue converts, the annotation switches of
        /// every command shown stay locked.
        /// </summary>
        private bool m_bIsConverting;
        /// <summary>
        /// Null unless a queued command is being edited; InitDefaultParameters then falls back to
        /// LoadDefaults. AnnotationsLocked reads its Status only after checking the source is
        /// Command, so a null command is not dereferenced there.
        /// </summary>
        private Command m_cmdSelected;
        /// <summary>
        /// Slides being added by hand; btnAddCommands_Click turns each into one command, and a null
        /// list counts as empty.
        /// </summary>
        private List<SlideData> m_listSlides;
        /// <summary>
        /// Marks which output format items are enabled, and ConvertToLocalMrxs decides whether MRXS
        /// output may go to a local folder.
        /// </summary>
        private Licence m_Licence;
        /// <summary>
        /// The slide server used for output. Replaced by a fresh login in
        /// btnSelectOutputServer_Click and, for every source but ManualSettings, by the command's
        /// own connection in InitDefaultParameters. WriteSwitches keeps the command's connection
        /// when this is null.
        /// </summary>
        private ServerConnection m_connectionSelectedOutput;
        /// <summary>
        /// Tile size taken from the command by InitDefaultParameters; it is not bound to a control
        /// in this code.
        /// </summary>
        private int m_iTileSize;
        /// <summary>
        /// Maximum number of transferred annotations taken from the command by
        /// InitDefaultParameters.
        /// </summary>
        private int m_iMaxNrOfTransferredAnnotations;
        /// <summary>
        /// The C-STORE target (host, port, local and remote AE title) and the STOW-RS target (URL,
        /// user, password), in the order the edit buttons ask for them.
        /// </summary>
        private string[] m_astrCStore;
        /// <summary>
        /// URL, user name and password of the STOW-RS target. The password is held here as plain
        /// text and is protected only when StoreDefaults writes it to the settings.
        /// </summary>
        private string[] m_astrStowRs;

        /// <summary>
        /// Window_Loaded locks the annotation switches of a command that has run, and of every
        /// command while the queue converts.
        /// </summary>
        private bool AnnotationsLocked => m_eSettingsSource == SettingsSource.Command
            && (m_bIsConverting || m_cmdSelected.Status == ConvertStatus.Finished || m_cmdSelected.Status == ConvertStatus.InProgress
                || m_cmdSelected.Status == ConvertStatus.Stopping || m_cmdSelected.Status == ConvertStatus.Warning);

        /// <summary>
        /// Opens the switches of the slides to add (ManualSettings), of one queued command
        /// (Command) or of the default parameters of one input format (the other sources).
        /// </summary>
        public Switches(MainWindow owner, SettingsSource eSettingsSource, SlideFormat eInputFormat, SlideFormat eOutputFormat, Command cmd,
            List<SlideData> slides, bool bIsEditing, bool bIsConverting, Licence licence, ServerConnection connectionSelectedOutput)
        {
            // Owner must be set before the window is shown: CenterOwner placement and the casts to
            // MainWindow in the Add and Save handlers rely on it.
            Owner = owner;
            m_eSettingsSource = eSettingsSource;
            m_eInputFormat = eInputFormat;
            m_eOutputFormat = eOutputFormat;
            // Null for the ManualSettings source and for the default-parameter sources.
            m_cmdSelected = cmd;
            m_listSlides = slides;
            m_bIsEditing = bIsEditing;
            m_bIsConverting = bIsConverting;
            m_Licence = licence;
            m_connectionSelectedOutput = connectionSelectedOutput;

            // Creates the named controls, so every control access below has to follow this call.
            InitializeComponent();

            Title = T(RESOURCES.labelSwitchesTitle);
            Width = 560;
            Height = 760;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // With ManualSettings only the Add button shows, which queues new commands; every
            // other source shows only Save, which writes back to the command or to the defaults.
            bool bManual = eSettingsSource == SettingsSource.ManualSettings;
            btnAddCommands.Visibility = bManual ? Visibility.Visible : Visibility.Collapsed;
            btnSaveEditSwitches.Visibility = bManual ? Visibility.Collapsed : Visibility.Visible;
            errorSwitchText.Foreground = Brushes.Red;
            // The input and target boxes are read-only, so targets change only through the edit
            // buttons. Those buttons update the fields behind the boxes and the displayed text
            // together, which keeps the two in step.
            txtSourceOfSlide.IsReadOnly = txtInputFile.IsReadOnly = true;
            txtOutputServer.IsReadOnly = txtDicomOutputServer.IsReadOnly = txtDicomOutputServerStowRS.IsReadOnly = true;
            // A 12 by 12 green dot (radius 6 around the point 6,6); setOutputLoginInfo shows it
            // only while a live server client is held.
            OutputServerSessionImage.Source = new DrawingImage(new GeometryDrawing(Brushes.Green, null, new EllipseGeometry(new Point(6, 6), 6, 6)));
            // The custom switches have no command counterpart.
            groupboxCustomSwitches.Visibility = Visibility.Collapsed;
            // Brightness and contrast both range from -1 to 1.
            foreach (Slider slider in new[] { switchBrightness, switchContrast })
            {
                slider.Minimum = -1;
                slider.Maximum = 1;
            }
            // Gamma ranges from 0.1 to 4, so zero or a negative gamma cannot be chosen.
            switchGamma.Minimum = 0.1;
            switchGamma.Maximum = 4;
            // The zoom list shows the label of each ZoomlevelData item that AddZoomLevels adds.
            switchZoomlevel.DisplayMemberPath = nameof(ZoomlevelData.label);

            // Loaded fires once the controls exist and are laid out. The lambda captures the
            // constructor arguments so Window_Loaded receives the source and the formats as they
            // were passed in, not as later changed in the fields.
            Loaded += (s, a) => Window_Loaded(s, a, eSettingsSource, eOutputFormat, eInputFormat);
        }

        private static string T(RESOURCES key)
        {
            // Every fixed label of the dialog goes through the localizer with a RESOURCES key.
            return App.ResourceLocalizer.GetString(key);
        }

        #region parameters

        /// <summary>
        /// The default parameters of the input format for this source, as App.LoadParameters*
        /// choose them; null where the source has none for the format.
        /// </summary>
        private ApplicationSettingsBase GetDefaultParameters()
        {
            // The server-link sources have defaults only for MRXS input (SF_HL7), split by RX or
            // DX. For example, ServerLinkSettingsDX with SF_DICOM input returns null, and Save
            // then shows labelSwitchesErrorNoDefaults.
            if (m_eSettingsSource == SettingsSource.ServerLinkSettingsRX || m_eSettingsSource == SettingsSource.ServerLinkSettingsDX)
            {
                if (m_eInputFormat != SlideFormat.SF_HL7)
                {
                    return null;
                }
                if (m_eSettingsSource == SettingsSource.ServerLinkSettingsRX)
                {
                    return ServerLinkMrxsInputRX.Default;
                }
                return ServerLinkMrxsInputDX.Default;
            }
            // Every other source maps the input format to its settings class. Several formats
            // share one class: NanoZoomer and NDPIS share HamamatsuInput, and the plain image
            // formats share ImageInput.
            switch (m_eInputFormat)
            {
                case SlideFormat.SF_HL7:
                    return MrxsInput.Default;
                case SlideFormat.SF_DICOM:
                    return DicomInput.Default;
                case SlideFormat.SF_ISyntax:
                    return ISyntaxInput.Default;
                case SlideFormat.SF_Aperio:
                    return AperioInput.Default;
                case SlideFormat.SF_NanoZoomer:
                case SlideFormat.SF_NDPIS:
                    return HamamatsuInput.Default;
                case SlideFormat.SF_OME_TIFF:
                    return OmeTiffInput.Default;
                case SlideFormat.SF_ROCHE_TIFF:
                    return RocheTiffInput.Default;
                case SlideFormat.SF_TIFF_SIMPLE:
                case SlideFormat.SF_TIFF:
                case SlideFormat.SF_JPG:
                case SlideFormat.SF_PNG:
                case SlideFormat.SF_BMP:
                case SlideFormat.SF_JP2:
                case SlideFormat.SF_JPEG_XR:
                    return ImageInput.Default;
                // An input format not listed here has no default parameters.
                default:
                    return null;
            }
        }

        /// <summary>
        /// A command with the default parameters of the input format: every switch from the
        /// external-call set (manual settings start from it too), then the source's own set.
        /// </summary>
        private Command LoadDefaults(SlideFormat eInputFormat)
        {
            // The external-call set fills every switch first, so a server-link set only overrides
            // the switches it declares.
            Command cmd = new Command { InputFormat = eInputFormat };
            App.LoadParametersExternalCall(cmd);
            // Only the two server-link sources load a second set. ManualSettings, Command and the
            // per-format sources keep the external-call values.
            switch (m_eSettingsSource)
            {
                case SettingsSource.ServerLinkSettingsRX:
                    App.LoadParametersServerLinkRX(cmd);
                    break;
                case SettingsSource.ServerLinkSettingsDX:
                    App.LoadParametersServerLinkDX(cmd);
                    break;
            }
            return cmd;
        }

        /// <summary>
        /// The settings App.loadParameters reads, by suffix, with the value of each from a
        /// command (the types are those of the settings).
        /// </summary>
        private static readonly (string Suffix, Func<Command, object> Value)[] ms_Parameters =
        {
            ("outputformat", c => (int)c.OutputFormat),
            ("outputfolder", c => c.OutputFolder ?? string.Empty),
            ("outputtype", c => (int)c.OutputType),
            ("outputserver", c => c.OutputConnection?.server ?? string.Empty),
            ("outputusername", c => c.OutputConnection?.username ?? string.Empty),
            ("outputpassword", c => Protect(c.OutputConnection?.password)),
            ("outputsecureconnection", c => c.OutputConnection?.secure ?? true),
            ("outpututilization", c => c.OutputConnection?.utilization ?? 0),
            ("outputserverfolder", c => c.OutputServerFolder?.id ?? string.Empty),
            ("outputservertype", c => c.OutputServerFolderType),
            ("outputbarcoderegex", c => c.swBarcodeParseRegex ?? string.Empty),
            ("ServerSideBarcodeParsingUseBarcode", c => c.OutputBarcodeSource == BarcodeSource.BCS_BARCODE),
            ("hamamatsubrightness", c => c.swHamaBrightness),
            ("hamamatsucontrast", c => c.swHamaContrast),
            ("hamamatsugamma", c => c.swHamaGamma),
            ("rotate", c => c.swRotate),
            ("resolution", c => c.swXResolution),
            ("transferonly", c => c.swTransferOnly),
            ("ExtendedFocusOnly", c => c.swExtendedFocusOnly),
            ("AnonymizeSlide", c => c.swAnonymizeSlide),
            ("archiveannotations", c => c.swArchiveAnnotations),
            ("ExportAnnotationMetadata", c => c.swExportAnnotationMetadata),
            ("MaxNumberOfTransferredAnnotations", c => c.swMaxNumberOfTransferredAnnotations),
            ("copyorganstaining", c => c.swCopyOrganStaining),
            ("ActionForInputSlideOfFinishedConversions", c => c.swActionForInputSlideOfFinishedConversions),
            ("ActionForInputSlideOfWarningConversions", c => c.swActionForInputSlideOfWarningConversions),
            ("ActionForInputSlideOfFailedConversions", c => c.swActionForInputSlideOfFailedConversions),
            ("FinishedMoveFolder", c => c.swFinishedMoveFolder ?? string.Empty),
            ("WarningMoveFolder", c => c.swWarningMoveFolder ?? string.Empty),
            ("FailedMoveFolder", c => c.swFailedMoveFolder ?? string.Empty),
            ("basicoffset", c => c.swDicomBasicOffset),
            ("pixelaccuracy", c => c.swDicomPixelAcc),
            ("xyaccuracy", c => c.swDicomXYAcc),
            ("depthaccuracy", c => c.swDicomDepthAcc),
            ("sharedplanepos", c => c.swDicomPlanePos),
            ("sharedopticalref", c => c.swDicomOpticalRef),
            ("tilepool", c => c.swDicomTilePool),
            ("DicomSubtype", c => c.swDicomSubtype),
            ("DicomUseExtendedOffsetTable", c => c.swDicomUseExtendedOffsetTable),
            ("DicomConvertAnnotations", c => c.swDicomConvertAnnotations),
            ("SendDicomSeriesUID", c => c.SendDicomSeriesUID),
            ("DicomHostName", c => c.swDicomHostName ?? string.Empty),
            ("DicomScpAet", c => c.swDicomScpAet ?? string.Empty),
            ("DicomScpAec", c => c.swDicomScpAec ?? string.Empty),
            ("DicomScpTcpIpPort", c => c.swDicomScpTcpIpPort),
            ("DicomSendingThreadLimit", c => c.swDicomSendingThreadLimit),
            ("DicomPerformHardStop", c => c.swDicomPerformHardStop),
            ("DicomStowRsURL", c => c.swDicomStowRsURL ?? string.Empty),
            ("DicomStowRsUserName", c => c.swDicomStowRsUserName ?? string.Empty),
            ("DicomStowRsPassword", c => Protect(c.swDicomStowRsPassword)),
            ("DicomStowRsSendingThreadLimit", c => c.swDicomStowRsSendingThreadLimit),
            ("DicomStowRsPerformHardStop", c => c.swDicomStowRsPerformHardStop),
            ("DicomStowRsTimeout", c => c.swDicomStowRsTimeoutInSeconds),
            ("tiffcompressionchange", c => c.swTiffCompressionChange),
            ("tiffcompressiontype", c => c.swTiffCompressionType),
            ("tiffcompressionrate", c => c.swTiffCompressionRate),
            ("tiledtiffcompressiontype", c => c.swTiledTiffCompressionType),
            ("tiledtiffcompressionrate", c => c.swTiledTiffCompressionRate),
            ("tiledtiffcolor", c => c.swTiledTiffColor),
            ("tiffsize", c => c.swTiffType),
            ("tiffzerobasedindex", c => c.swTiffZeroBasedIndex),
            ("NonTiledTiffOutput", c => c.swNonTiledTiffOutput),
            ("NonTiledTiffAutoSelectZoomLevel", c => c.swNonTiledTiffAutoSelectZoomLevel),
            ("zoomlevelresolution", c => c.swZoomlevelResolution),
            ("TiledTiffFileGeneration", c => c.swTiledTiffFileGeneration),
            ("TileSize", c => c.swOutputTileSize),
            ("ChangeOutputMrxsCompression", c => c.swChangeMrxsOutputCompression),
            ("SelectedOutputMrxsCompressionType", c => c.swSelectedOutputMrxsCompressionType),
            ("JpegInMrxsCompressionRate", c => c.swJpegInMrxsCompressionRate),
        };

        private static string Protect(string password)
        {
            // A null password is protected as an empty string. If protection fails, an empty
            // string is stored, so the unprotected password is never written to the settings.
            return Common.StringProtection.Protect(password ?? string.Empty, out string protectedPassword) ? protectedPassword : string.Empty;
        }

        /// <summary>
        /// Stores the switches of cmd as the default parameters (only those the class declares).
        /// </summary>
        private static void StoreDefaults(ApplicationSettingsBase settings, Command cmd)
        {
            // Each suffix is appended to the runtime class name of the settings. For example,
            // DicomInput settings and the suffix "tilepool" give "DicomInput_tilepool".
            foreach (var (suffix, value) in ms_Parameters)
            {
                string strName = settings.GetType().Name + "_" + suffix;
                // Only settings the class declares are written. The ApplicationSettingsBase
                // indexer throws for an unknown name, so a class without, say, the TIFF switches
                // skips those entries.
                if (settings.Properties[strName] != null)
                {
                    // Each lambda returns a value already of the setting's type, boxed, for
                    // example an enum cast to int for outputformat.
                    settings[strName] = value(cmd);
                }
            }
            // Persists all the values written above in a single save, after the loop.
            settings.Save();
        }

        /// <summary>
        /// Fills every control from the edited command, or else from the default parameters of
        /// the input format, and lets only the licensed output formats be chosen.
        /// </summary>
        private void InitDefaultParameters(SlideFormat inputFormat, SlideFormat outputFormat)
        {
            // An edited command shows its own values. Without one, the dialog starts from the
            // defaults of the input format.
            Command cmd = m_cmdSelected ?? LoadDefaults(inputFormat);
            // For every source but ManualSettings, the output connection and output format come
            // from cmd and override the constructor's arguments; in manual mode the caller's
            // choices stay.
            if (m_eSettingsSource != SettingsSource.ManualSettings)
            {
                m_connectionSelectedOutput = cmd.OutputConnection;
                outputFormat = cmd.OutputFormat;
            }

            // The licence marks which output format items are enabled for this input format.
            // SwitchesAreOK later refuses a selected item that is disabled.
            m_Licence.setOutMrxs(outMrxs, inputFormat);
            m_Licence.setOutDicom(outDicom, inputFormat);
            m_Licence.setOutAperioTiff(outAperio, inputFormat);
            m_Licence.setOutRocheTiff(outRoche, inputFormat);
            m_Licence.setOutTiledTiff(outTiledTiff, inputFormat);
            m_Licence.setOutAnnotationXML(outAnnotationXML, inputFormat);
            // The output format is applied only after the licence calls have marked the items.
            setOutputFormatProperty(outputFormat);

            // A command shows its one slide, manual mode shows the slides being added, and the
            // default-parameter sources show none.
            List<SlideData> slides = m_cmdSelected != null ? new List<SlideData> { m_cmdSelected.InputSlide } : m_listSlides ?? new List<SlideData>();
            // Uses the display name where there is one. For example, slides named "a" and "b" show
            // as "a; b".
            txtInputFile.Text = string.Join("; ", slides.Select(s => s.displayname ?? s.name));
            // Shows the server name for server slides and the folder for local ones. Distinct
            // collapses duplicates, so ten slides from one folder show that folder once.
            txtSourceOfSlide.Text = string.Join("; ", slides.Select(s => s.inputtype == FileType.FT_CC_SERVER ? s.servername : Path.GetDirectoryName(s.path)).Distinct());
            // With no slides, as for the default-parameter sources, both input groups are
            // collapsed.
            groupboxSourceOfSlide.Visibility = groupboxInputFile.Visibility = slides.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // output
            chbxLocalOutput.IsChecked = cmd.OutputType == FileType.FT_LOCAL;
            // Each target checkbox is checked only when OutputType matches it, so at most one of
            // the four starts checked.
            chbxServerOutput.IsChecked = cmd.OutputType == FileType.FT_CC_SERVER;
            chbxDicomServerOutput.IsChecked = cmd.OutputType == FileType.FT_DICOM_SERVER;
            chbxDicomServerOutputStowRS.IsChecked = cmd.OutputType == FileType.FT_DICOM_SERVER_STOWRS;
            txtOutputFolder.Text = cmd.OutputFolder;
            // For the non-manual sources this is the connection just taken from cmd.
            txtOutputServer.Text = m_connectionSelectedOutput?.server ?? string.Empty;
            // The green dot shows only when the connection holds a live client, not when it holds
            // credentials alone.
            setOutputLoginInfo(m_connectionSelectedOutput?.client != null);
            // A folder type that is neither parsed nor direct leaves both unchecked; WriteSwitches
            // then stores it as a direct folder.
            chbxServerParsedFolder.IsChecked = cmd.OutputServerFolderType == ServerFolderType.SFT_CCBARCODEPARSE;
            chbxServerDirectFolder.IsChecked = cmd.OutputServerFolderType == ServerFolderType.SFT_CCFOLDER;
            txtOutputServerFolder.Text = cmd.OutputServerFolder?.id ?? string.Empty;
            // Checked when the barcode comes from the slide name; WriteSwitches reads the opposite
            // through getBarcodeParsingUseBarcodeProperty.
            checkboxUseSlideNameAsBarcode.IsChecked = cmd.OutputBarcodeSource == BarcodeSource.BCS_SLIDENAME;
            // Order is host, port, local AE title, remote AE title, with the port held as text.
            // WriteSwitches and ShowDicomTargets parse index 1 with int.Parse, and the edit button
            // stores only a port that parsed, so this text stays numeric; for example, port 11112
            // becomes "11112".
            m_astrCStore = new[] { cmd.swDicomHostName ?? string.Empty, cmd.swDicomScpTcpIpPort.ToString(), cmd.swDicomScpAet ?? string.Empty, cmd.swDicomScpAec ?? string.Empty };
            m_astrStowRs = new[] { cmd.swDicomStowRsURL ?? string.Empty, cmd.swDicomStowRsUserName ?? string.Empty, cmd.swDicomStowRsPassword ?? string.Empty };
            // Needs both target arrays filled first, since it reads both of them.
            ShowDicomTargets();

            // DICOM
            Select(switchDicomSubtype, cmd.swDicomSubtype);
            switchUseExtendedOffsetTable.IsChecked = cmd.swDicomUseExtendedOffsetTable;
            // The maximum frame number always starts at "0"; it is not taken from the command.
            switchDicomMaxFrameNumber.Text = "0";
            switchSendDicomSeriesUID.IsChecked = cmd.SendDicomSeriesUID;
            // The label follows the direction of conversion: DICOM input uses the DICOM-to-MRXS
            // text, and any other input the MRXS-to-DICOM text.
            switchSendDicomSeriesUID.Content = T(inputFormat == SlideFormat.SF_DICOM ? RESOURCES.labelPropertySendDicomSeriesUID_DCM_to_MRXS : RESOURCES.labelPropertySendDicomSeriesUID_MRXS_to_DCM);

            // colour, resolution
            switchBrightness.Value = cmd.swHamaBrightness;
            switchContrast.Value = cmd.swHamaContrast;
            switchGamma.Value = cmd.swHamaGamma;
            // A slider raises ValueChanged only when its value changes, so a value equal to the
            // slider's current one would leave the label empty. The handlers are therefore run
            // directly; they ignore their sender and arguments, so nulls are passed.
            switchBrightness_ValueChanged(null, null);
            switchContrast_ValueChanged(null, null);
            switchGamma_ValueChanged(null, null);
            // Written in the current culture, and WriteSwitches parses it in the same culture, so
            // for example "1,5" round-trips where the comma is the decimal separator.
            switchResolution.Text = cmd.swXResolution.ToString(CultureInfo.CurrentCulture);

            // TIFF
            switchTiffImage.SelectedItem = cmd.swNonTiledTiffOutput ? tiffImageNonTiled : tiffImageTiled;
            switchNonTiledAutoSelectZoomLevel.IsChecked = cmd.swNonTiledTiffAutoSelectZoomLevel;
            // Adds items 0 to swZoomlevelResolution so that the index set next exists. For
            // example, a resolution of 3 adds levels 0 to 3 and selects the fourth item; a
            // resolution of -1 adds none and leaves nothing selected.
            AddZoomLevels(cmd.swZoomlevelResolution + 1);
            switchZoomlevel.SelectedIndex = cmd.swZoomlevelResolution;
            // Select falls back to the first item for an index out of range, so a stored value the
            // combo does not offer never throws.
            Select(switchTiledTiffCompressionType, cmd.swTiledTiffCompressionType);
            switchTiledTiffCompressionRate.Text = cmd.swTiledTiffCompressionRate.ToString();
            switchTiffCompression.IsChecked = cmd.swTiffCompressionChange;
            // 3 selects JPEG and 1 selects bitmap. Any other value selects nothing, which
            // getTiffCompressionTypeProperty reads back as 0.
            switchTiffCompressionType.SelectedItem = cmd.swTiffCompressionType == 3 ? tiffCompressionJpeg : cmd.swTiffCompressionType == 1 ? tiffCompressionBmp : null;
            switchTiffCompressionRate.Text = cmd.swTiffCompressionRate.ToString();
            Select(switchTiledTiffFileGeneration, cmd.swTiledTiffFileGeneration);
            // A value of 1 means greyscale, and every other value RGB, so exactly one of the two
            // buttons is checked.
            switchTiledTiffColorGrayscale.IsChecked = cmd.swTiledTiffColor == 1;
            switchTiledTiffColorRGB.IsChecked = cmd.swTiledTiffColor != 1;
            // The combo is offset by one from swTiffType: type 0 selects index 1, and type -1
            // selects index 0.
            Select(switchTiffType, cmd.swTiffType + 1);
            switchTiffZeroBasedIndex.IsChecked = cmd.swTiffZeroBasedIndex;
            // Held unchanged in the field; no control in this code edits it.
            m_iTileSize = cmd.swOutputTileSize;

            // MRXS
            switchMrxsCompression.IsChecked = cmd.swChangeMrxsOutputCompression;
            // 2 selects PNG lossless, and any other value JPEG.
            switchMrxsCompressionType.SelectedItem = cmd.swSelectedOutputMrxsCompressionType == 2 ? mrxsCompressionPngLossless : mrxsCompressionJpeg;
            switchMrxsCompressionRate.Text = cmd.swJpegInMrxsCompressionRate.ToString();

            // annotations, other
            switchConvertAnnotations.IsChecked = cmd.swDicomConvertAnnotations;
            switchArchiveAnnotations.IsChecked = cmd.swArchiveAnnotations;
            switchExportAnnotationMetadata.IsChecked = cmd.swExportAnnotationMetadata;
            // Held in the field; no control in this code edits it.
            m_iMaxNrOfTransferredAnnotations = cmd.swMaxNumberOfTransferredAnnotations;
            switchRotate.IsChecked = cmd.swRotate;
            switchTransferOnly.IsChecked = cmd.swTransferOnly;
            switchExtendedFocusOnly.IsChecked = cmd.swExtendedFocusOnly;
            switchAnonymizeSlide.IsChecked = cmd.swAnonymizeSlide;
            switchCopyOrganStaining.IsChecked = cmd.swCopyOrganStaining;

            // input slide
            SetAction(cmd.swActionForInputSlideOfFinishedConversions, radioFinishedNoAction, radioFinishedDeleteInputSlide, radioFinishedMoveInputSlide);
            // Warning results have the same three choices as finished ones.
            SetAction(cmd.swActionForInputSlideOfWarningConversions, radioWarningNoAction, radioWarningDeleteInputSlide, radioWarningMoveInputSlide);
            // Failed results have no delete choice, so null is passed and SetAction skips it.
            SetAction(cmd.swActionForInputSlideOfFailedConversions, radioFailedNoAction, null, radioFailedMoveInputSlide);
            txtFinishedMoveFolder.Text = cmd.swFinishedMoveFolder ?? string.Empty;
            txtWarningMoveFolder.Text = cmd.swWarningMoveFolder ?? string.Empty;
            txtFailedMoveFolder.Text = cmd.swFailedMoveFolder ?? string.Empty;

            // Enables the TIFF compression containers to match the values just set.
            UpdateTiffCompression();
            UpdateOutputTarget();
            // Runs last because it may re-check the output target checkboxes and re-applies
            // HandleTransferOnlyChecked after changing which groups are visible.
            UpdateFormatGroups();
        }

        private static void Select(ComboBox combo, int iIndex)
        {
            // Any index outside the items, including -1, selects the first item. For example, 5
            // with three items selects 0.
            combo.SelectedIndex = iIndex >= 0 && iIndex < combo.Items.Count ? iIndex : 0;
        }

        private static void SetAction(int iAction, RadioButton none, RadioButton delete, RadioButton move)
        {
            // If iAction matches none of the actions, all the buttons end up unchecked.
            none.IsChecked = iAction == (int)SourcePostConversionAction.NoAction;
            if (delete != null)
            {
                delete.IsChecked = iAction == (int)SourcePostConversionAction.Delete;
            }
            move.IsChecked = iAction == (int)SourcePostConversionAction.Move;
        }

        /// <summary>
        /// The action chosen in a visible and enabled group, else the action kept.
        /// </summary>
        private static int GetAction(int iAction, FrameworkElement container, RadioButton none, RadioButton delete, RadioButton move)
        {
            // A hidden or disabled group leaves the stored action as it is. For example, a
            // server-link command keeps its failed action, because that group is hidden for it.
            if (container.Visibility != Visibility.Visible || !container.IsEnabled)
            {
                return iAction;
            }
            // Move counts only while its button is visible. Server-link commands collapse the move
            // blocks, so a Move left checked there falls through to Delete, NoAction, or the
            // stored action.
            if (move.IsChecked == true && move.IsVisible)
            {
                return (int)SourcePostConversionAction.Move;
            }
            // The failed group passes null for delete, and the null-conditional check skips it.
            if (delete?.IsChecked == true)
            {
                return (int)SourcePostConversionAction.Delete;
            }
            // With no button checked, the stored action is kept.
            return none.IsChecked == true ? (int)SourcePostConversionAction.NoAction : iAction;
        }

        /// <summary>
        /// Writes the switches of the dialog into cmd.
        /// </summary>
        private void WriteSwitches(Command cmd)
        {
            cmd.OutputFormat = getOutputFormat();
            cmd.OutputType = getOutputType();
            cmd.OutputFolder = getOutputFolder();
            // Without a login in this dialog, the command keeps the connection it already had.
            cmd.OutputConnection = m_connectionSelectedOutput ?? cmd.OutputConnection;
            // Any choice other than the parsed folder is stored as a direct folder.
            cmd.OutputServerFolderType = chbxServerParsedFolder.IsChecked == true ? ServerFolderType.SFT_CCBARCODEPARSE : ServerFolderType.SFT_CCFOLDER;
            // Creates folder data for a command that has none, so its id can be set.
            cmd.OutputServerFolder ??= new FolderData();
            cmd.OutputServerFolder.id = txtOutputServerFolder.Text;
            cmd.OutputBarcodeSource = getBarcodeParsingUseBarcodeProperty() ? BarcodeSource.BCS_BARCODE : BarcodeSource.BCS_SLIDENAME;
            cmd.swDicomHostName = m_astrCStore[0];
            // Index 1 is always a numeric string here, set either by InitDefaultParameters or by a
            // port that parsed in the edit button.
            cmd.swDicomScpTcpIpPort = int.Parse(m_astrCStore[1]);
            cmd.swDicomScpAet = m_astrCStore[2];
            cmd.swDicomScpAec = m_astrCStore[3];
            cmd.swDicomStowRsURL = m_astrStowRs[0];
            cmd.swDicomStowRsUserName = m_astrStowRs[1];
            cmd.swDicomStowRsPassword = m_astrStowRs[2];

            cmd.swDicomSubtype = getDicomSubtypeProperty();
            cmd.swDicomUseExtendedOffsetTable = switchUseExtendedOffsetTable.IsChecked == true;
            cmd.SendDicomSeriesUID = getSendDicomSeriesUID();
            cmd.swHamaBrightness = switchBrightness.Value;
            cmd.swHamaContrast = switchContrast.Value;
            cmd.swHamaGamma = switchGamma.Value;
            // One value sets both the X and Y resolution. Text that does not parse, for example an
            // empty box, leaves both resolutions as they were.
            if (double.TryParse(getResolutionProperty(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double dResolution))
            {
                cmd.swXResolution = cmd.swYResolution = dResolution;
            }

            cmd.swNonTiledTiffOutput = getNonTiledTiffOutputProperty();
            cmd.swNonTiledTiffAutoSelectZoomLevel = getNonTiledTiffAutoSelectZoomLevelProperty();
            cmd.swZoomlevelResolution = getZoomlevelResolutionProperty();
            cmd.swTiledTiffCompressionType = getTiledTiffCompressionTypeProperty();
            // A rate that is not an integer keeps the command's previous rate. iRate is reused by
            // the three rate fields below.
            cmd.swTiledTiffCompressionRate = int.TryParse(getTiledTiffCompressionRateProperty(), out int iRate) ? iRate : cmd.swTiledTiffCompressionRate;
            cmd.swTiffCompressionChange = getTiffCompressionProperty();
            cmd.swTiffCompressionType = getTiffCompressionTypeProperty();
            cmd.swTiffCompressionRate = int.TryParse(getTiffCompressionRateProperty(), out iRate) ? iRate : cmd.swTiffCompressionRate;
            cmd.swTiledTiffFileGeneration = getTiledTiffFileGenerationProperty();
            cmd.swTiledTiffColor = getTiledTiffColorProperty();
            cmd.swTiffType = getTiffTypeProperty();
            cmd.swTiffZeroBasedIndex = getTiffZeroBasedIndexProperty();
            cmd.swOutputTileSize = getOutputTileSizeProperty();
            cmd.swChangeMrxsOutputCompression = getChangeOutputMrxsCompressionProperty();
            cmd.swSelectedOutputMrxsCompressionType = getSelectedOutputMrxsCompressionType();
            cmd.swJpegInMrxsCompressionRate = int.TryParse(getJpegInMrxsCompressionRateProperty(), out iRate) ? iRate : cmd.swJpegInMrxsCompressionRate;

            cmd.swDicomConvertAnnotations = switchConvertAnnotations.IsChecked == true;
            cmd.swArchiveAnnotations = getArchiveAnnotationsProperty();
            cmd.swExportAnnotationMetadata = getExportAnnotationMetadata();
            cmd.swMaxNumberOfTransferredAnnotations = getMaxNrOfTransferredAnnotations();
            cmd.swRotate = switchRotate.IsChecked == true;
            cmd.swTransferOnly = switchTransferOnly.IsChecked == true;
            cmd.swExtendedFocusOnly = switchExtendedFocusOnly.IsChecked == true;
            cmd.swAnonymizeSlide = getAnonymizeSlideProperty();
            cmd.swCopyOrganStaining = getCopyOrganStainingProperty();

            // Each result group goes through GetAction, which keeps the stored action while the
            // group is hidden or disabled.
            cmd.swActionForInputSlideOfFinishedConversions = GetAction(cmd.swActionForInputSlideOfFinishedConversions, containerActionForFinished, radioFinishedNoAction, radioFinishedDeleteInputSlide, radioFinishedMoveInputSlide);
            cmd.swActionForInputSlideOfWarningConversions = GetAction(cmd.swActionForInputSlideOfWarningConversions, containerActionForWarning, radioWarningNoAction, radioWarningDeleteInputSlide, radioWarningMoveInputSlide);
            cmd.swActionForInputSlideOfFailedConversions = GetAction(cmd.swActionForInputSlideOfFailedConversions, containerActionForFailed, radioFailedNoAction, null, radioFailedMoveInputSlide);
            // When the simple group for manual input is visible, it overrides the finished and
            // warning actions just chosen; the failed action is left alone.
            if (groupboxActionForManualInput.Visibility == Visibility.Visible)
            {
                // keep, delete after success, delete after success or warning
                if (radioNoActionForInput.IsChecked == true || radioDeleteInputIfSuccess.IsChecked == true || radioDeleteInputIfSuccessOrWarning.IsChecked == true)
                {
                    // NoActionForInput gives NoAction for both. DeleteInputIfSuccess gives Delete
                    // for finished and NoAction for warning. DeleteInputIfSuccessOrWarning gives
                    // Delete for both.
                    cmd.swActionForInputSlideOfFinishedConversions = radioNoActionForInput.IsChecked == true ? (int)SourcePostConversionAction.NoAction : (int)SourcePostConversionAction.Delete;
                    cmd.swActionForInputSlideOfWarningConversions = radioDeleteInputIfSuccessOrWarning.IsChecked == true ? (int)SourcePostConversionAction.Delete : (int)SourcePostConversionAction.NoAction;
                }
            }
            // The move folders are stored as typed, even when the chosen action is not Move.
            cmd.swFinishedMoveFolder = txtFinishedMoveFolder.Text;
            cmd.swWarningMoveFolder = txtWarningMoveFolder.Text;
            cmd.swFailedMoveFolder = txtFailedMoveFolder.Text;
        }

        /// <summary>
        /// Validates the switches; false shows why in errorSwitchText.
        /// </summary>
        private bool SwitchesAreOK()
        {
            // The first failing check decides the message; null means the switches are valid.
            RESOURCES? error = null;
            if (!CheckSwitchesIsOK())
            {
                error = RESOURCES.labelSwitchesErrorSwitches;
            }
            else if (!((ComboBoxItem)switchOutputFormat.SelectedItem).IsEnabled)
            {
                // The selected format item was disabled by the licence calls in
                // InitDefaultParameters.
                error = RESOURCES.labelSwitchesErrorNotLicensed;
            }
            // A null error clears any earlier message, so a successful check removes old text.
            ShowError(error);
            return error == null;
        }

        private void ShowError(RESOURCES? error)
        {
            // A null error shows an empty text.
            errorSwitchText.Text = error == null ? string.Empty : T(error.Value);
        }

        #endregion

        #region helpers of Window_Loaded

        /// <summary>
        /// For example, "  D:\data\ " becomes "D:\data", while "C:" and "C:\" both become "C:\".
        /// </summary>
        private string CorrectPath(string path)
        {
            // "C:" and "C:\" both name the drive root; other folders lose trailing separators.
            string strPath = path.Trim().TrimEnd('\\', '/');
            return strPath.EndsWith(":") ? strPath + "\\" : strPath;
        }

        public bool getTiffCompressionProperty()
        {
            return switchTiffCompression.IsChecked == true;
        }

        /// <summary>
        /// 0: nothing chosen, 1: uncompressed bitmap, 3: JPEG
        /// </summary>
        public int getTiffCompressionTypeProperty()
        {
            switch (switchTiffCompressionType.SelectedValue?.ToString())
            {
                case "tiffCompressionBmp":
                    return 1;
                case "tiffCompressionJpeg":
                    return 3;
                default:
                    return 0;
            }
        }

        public string getTiffCompressionRateProperty()
        {
            return switchTiffCompressionRate.Text;
        }

        /// <summary>
        /// 0: jpeg, 1: compressed 8 bit, 2: compressed native, 3: uncompressed 8 bit,
        /// 4: uncompressed native, -1: nothing chosen
        /// </summary>
        public int getTiledTiffCompressionTypeProperty()
        {
            // Returns the combo index directly, so the item order must match the documented codes.
            return switchTiledTiffCompressionType.SelectedIndex;
        }

        public string getMaxFrameProperty()
        {
            return switchDicomMaxFrameNumber.Text;
        }

        private void AddZoomLevels(int iCount)
        {
            // Starts at the current item count, so repeated calls only append the missing levels.
            // Each label is formatted from the level and 1 << level; for example, level 3 is shown
            // with factor 8.
            for (int iLevel = switchZoomlevel.Items.Count; iLevel < iCount; iLevel++)
            {
                switchZoomlevel.Items.Add(new ZoomlevelData { level = iLevel, label = App.ResourceLocalizer.GetString(RESOURCES.labelSwitchesZoomLevel, iLevel, 1 << iLevel) });
            }
        }

        private void RetrieveAndFillZoomLevelSizes()
        {
            // Fills levels 0 to 9, the last with factor 512, keeping any already added.
            AddZoomLevels(ZOOM_LEVELS);
        }

        private void setOutputLoginInfo(bool loggedIn)
        {
            OutputServerSessionImage.Visibility = loggedIn ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A command added by hand keeps the simple input slide action; one from an external
        /// call, a scanner or folder monitoring keeps the actions per result, and one from a
        /// server link the actions of the server-link defaults.
        /// </summary>
        private void HandleCallerBasedControlsVisibility()
        {
            // A command without an input slide is handled as a manual one. This method requires
            // m_cmdSelected to be set, since it reads InputSlide from it.
            switch (m_cmdSelected.InputSlide?.caller ?? CallerApp.Manual)
            {
                // Commands added by hand and those from CaseViewer or TMA keep only the simple
                // group for manual input.
                case CallerApp.Manual:
                case CallerApp.CaseViewer:
                case CallerApp.TMA:
                    setHidden(groupboxActionForFinished);
                    setHidden(groupboxActionForWarning);
                    setHidden(groupboxActionForFailed);
                    break;
                // Server-link commands have no simple group and no failed group. Their finished
                // and warning move blocks are collapsed, so GetAction ignores a Move there.
                case CallerApp.ServerLink:
                    setHidden(groupboxActionForManualInput);
                    setHidden(groupboxActionForFailed);
                    containerActionForFinishedMoveBlock.Visibility = Visibility.Collapsed;
                    containerActionForWarningMoveBlock.Visibility = Visibility.Collapsed;
                    break;
                // Any other caller keeps the three groups per result and loses the simple group.
                default:
                    setHidden(groupboxActionForManualInput);
                    break;
            }
        }

        private void HandleServerParsedFolderChecked()
        {
            // With a parsed folder the folder id cannot be typed or picked, and only then is the
            // slide-name-as-barcode option shown.
            bool bParsed = chbxServerParsedFolder.IsChecked == true;
            txtOutputServerFolder.IsEnabled = !bParsed;
            btnSelectOutputServerFolder.IsEnabled = !bParsed;
            checkboxUseSlideNameAsBarcode.Visibility = bParsed ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A transferred slide is copied as it is: the conversion switches do not apply, and it
        /// cannot be reduced to its extended focus layer.
        /// </summary>
        private void HandleTransferOnlyChecked(bool isChecked)
        {
            // Elements are enabled only when visible and not transferring, so a hidden group stays
            // disabled. This is why UpdateFormatGroups calls this after it changes visibility.
            foreach (UIElement element in new UIElement[] { groupboxHamamatsuColor, groupboxTiffImage, groupboxZoomlevel, groupboxTiledTiffCompression,
                groupboxTiffCompression, groupboxResolution, groupboxMrxsCompression, groupboxFLFileGeneration, groupboxFLColor, groupboxTiffSettings,
                groupboxDicomSubtype, switchRotate })
            {
                element.IsEnabled = !isChecked && element.Visibility == Visibility.Visible;
            }
            // Transfer-only and extended-focus-only exclude each other and are not subject to the
            // annotation lock.
            Exclude(isChecked, switchExtendedFocusOnly, false);
        }

        private void HandleExtendedFocusOnlyChecked(bool isChecked)
        {
            Exclude(isChecked, switchTransferOnly, false);
        }

        /// <summary>
        /// Archived annotations are kept as they are, so they are not converted as well.
        /// </summary>
        private void HandleArchiveAnnotationsChecked(bool isChecked)
        {
            // The lock keeps the convert switch disabled even after archiving is turned off.
            Exclude(isChecked, switchConvertAnnotations, AnnotationsLocked);
        }

        /// <summary>
        /// While one switch is on, the other is off and cannot be chosen.
        /// </summary>
        private static void Exclude(bool isChecked, CheckBox other, bool bLocked)
        {
            // The other switch is cleared only when this one turns on. Turning this one off
            // re-enables the other unless it is locked, but does not re-check it.
            if (isChecked)
            {
                other.IsChecked = false;
            }
            other.IsEnabled = !isChecked && !bLocked;
        }

        private void HandleGroupboxOtherVisibility()
        {
            // The group is shown while at least one of its checkboxes is visible, so this must run
            // after the Show calls for switchRotate and switchExtendedFocusOnly.
            if (containerOther.Children.OfType<CheckBox>().Any(c => c.Visibility == Visibility.Visible))
            {
                setVisible(groupboxOther);
            }
            else
            {
                setHidden(groupboxOther);
            }
        }

        private void initMrxsCompression()
        {
            bool bChange = getChangeOutputMrxsCompressionProperty();
            containerMrxsCompression.IsEnabled = bChange;
            // A rate applies only to JPEG; PNG lossless takes none.
            containerMrxsCompressionRate.IsEnabled = bChange && switchMrxsCompressionType.SelectedItem == mrxsCompressionJpeg;
        }

        private void UpdateTiffCompression()
        {
            bool bChange = getTiffCompressionProperty();
            containerTiffCompression.IsEnabled = bChange;
            // A rate applies only to JPEG, not to the uncompressed bitmap.
            containerTiffCompressionRate.IsEnabled = bChange && switchTiffCompressionType.SelectedItem == tiffCompressionJpeg;
        }

        /// <summary>
        /// Enables the controls of the chosen output target. Annotation metadata is written
        /// next to a local output only.
        /// </summary>
        private void UpdateOutputTarget()
        {
            bool bLocal = chbxLocalOutput.IsChecked == true;
            // Each target checkbox enables only its own box and button, whatever the other
            // checkboxes show.
            txtOutputFolder.IsEnabled = btnSelectOutputFolder.IsEnabled = bLocal;
            txtOutputServer.IsEnabled = btnSelectOutputServer.IsEnabled = panelServerOutput.IsEnabled = chbxServerOutput.IsChecked == true;
            txtDicomOutputServer.IsEnabled = btnDicomSelectOutputServer.IsEnabled = chbxDicomServerOutput.IsChecked == true;
            txtDicomOutputServerStowRS.IsEnabled = btnDicomSelectOutputServerStowRS.IsEnabled = chbxDicomServerOutputStowRS.IsChecked == true;
            switchExportAnnotationMetadata.IsEnabled = bLocal && !AnnotationsLocked;
        }

        private void ShowDicomTargets()
        {
            // An empty host shows no C-STORE target. Otherwise App builds the display text from
            // host, port, local and remote AE title, with the port parsed back from text.
            txtDicomOutputServer.Text = m_astrCStore[0].Length == 0 ? string.Empty
                : App.GenerateCStoreDisplayName(m_astrCStore[0], int.Parse(m_astrCStore[1]), m_astrCStore[2], m_astrCStore[3]);
            // An empty URL shows no STOW-RS target.
            txtDicomOutputServerStowRS.Text = m_astrStowRs[0].Length == 0 ? string.Empty : App.GenerateStowRSDisplayName(m_astrStowRs[0], m_astrStowRs[1]);
        }

        private static void Show(UIElement element, bool bVisible)
        {
            // Collapsed removes the element from the layout, not just from view.
            element.Visibility = bVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Expanders take this overload, the more specific match, so they go through setVisible and
        /// setHidden.
        /// </summary>
        private void Show(Expander expander, bool bVisible)
        {
            if (bVisible)
            {
                setVisible(expander);
            }
            else
            {
                setHidden(expander);
            }
        }

        /// <summary>
        /// Shows the groups of the chosen output format and of the input format. The slide
        /// server keeps MRXS slides and DICOM nodes take DICOM; without the licence for local
        /// MRXS output, MRXS goes to the slide server.
        /// </summary>
        private void UpdateFormatGroups()
        {
            SlideFormat eOutput = getOutputFormat();
            bool bDicom = eOutput == SlideFormat.SF_DICOM;
            bool bMrxs = eOutput == SlideFormat.SF_HL7;
            bool bTiled = eOutput == SlideFormat.TDH_SLIDEFORMAT_TILEDTIFF;
            // DICOM on either side shows the server communication group and the annotation
            // conversion switch.
            bool bDicomInOrOut = bDicom || m_eInputFormat == SlideFormat.SF_DICOM;

            Show(groupboxDicomSubtype, bDicom);
            Show(groupboxHamamatsuColor, m_eInputFormat == SlideFormat.SF_NanoZoomer || m_eInputFormat == SlideFormat.SF_NDPIS);
            Show(groupboxResolution, m_eInputFormat == SlideFormat.TDH_SLIDEFORMAT_IMAGE);
            Show(groupboxMrxsCompression, bMrxs);
            // TIFF compression is offered only for Aperio or Roche TIFF output.
            Show(groupboxTiffCompression, eOutput == SlideFormat.SF_Aperio || eOutput == SlideFormat.SF_ROCHE_TIFF);
            // The tiled TIFF expanders show only for tiled TIFF output.
            foreach (Expander expander in new[] { groupboxTiffImage, groupboxTiledTiffCompression, groupboxFLFileGeneration, groupboxTiffSettings, groupboxTiffIndex })
            {
                Show(expander, bTiled);
            }
            Show(groupboxServerCommunication, bDicomInOrOut);
            Show(switchConvertAnnotations, bDicomInOrOut);
            Show(switchRotate, m_eInputFormat == SlideFormat.SF_NanoZoomer || m_eInputFormat == SlideFormat.SF_TIFF);
            // Extended focus only is offered for MRXS, DICOM or VMS input converted to MRXS or
            // DICOM.
            Show(switchExtendedFocusOnly, (m_eInputFormat == SlideFormat.SF_HL7 || m_eInputFormat == SlideFormat.SF_DICOM || m_eInputFormat == SlideFormat.SF_VMS)
                && (bMrxs || bDicom));
            // UpdateTiledTiffGroups reads the visibility of groupboxTiffImage, so it must follow
            // the Show calls above.
            UpdateTiledTiffGroups();
            HandleGroupboxOtherVisibility();

            Show(containerOutputServerFolder, bMrxs);
            Show(containerDicomServer, bDicom);
            Show(containerDicomServerStowRS, bDicom);
            // Local output is allowed unless the output is MRXS and the licence lacks local MRXS.
            bool bLocalAllowed = !bMrxs || m_Licence.ConvertToLocalMrxs;
            Show(containerOutputFolder, bLocalAllowed);
            // For example, MRXS output without the local MRXS licence hides the local folder and
            // checks server output.
            if (!bLocalAllowed)
            {
                chbxServerOutput.IsChecked = true;
            }
            else if (chbxServerOutput.IsChecked == true && !bMrxs
                || (chbxDicomServerOutput.IsChecked == true || chbxDicomServerOutputStowRS.IsChecked == true) && !bDicom)
            {
                // Falls back to local output when the chosen target does not take the new format.
                // For example, switching from MRXS to TIFF with slide server output selected
                // checks local output instead.
                chbxLocalOutput.IsChecked = true;
            }
            // Re-applied last because the visibility of the groups it enables has just changed.
            HandleTransferOnlyChecked(switchTransferOnly.IsChecked == true);
        }

        /// <summary>
        /// A zoom level is chosen for non-tiled output only, and the colour (RGB or greyscale) for
        /// a pseudo-coloured file only.
        /// </summary>
        private void UpdateTiledTiffGroups()
        {
            // The tiled TIFF groups count as shown while groupboxTiffImage is visible.
            bool bTiled = groupboxTiffImage.Visibility == Visibility.Visible;
            bool bNonTiled = switchTiffImage.SelectedItem == tiffImageNonTiled;
            Show(containerNonTiledAutoSelectZoomLevel, bNonTiled);
            Show(groupboxZoomlevel, bTiled && bNonTiled);
            // Automatic zoom level selection disables the manual zoom list.
            switchZoomlevel.IsEnabled = switchNonTiledAutoSelectZoomLevel.IsChecked != true;
            // The colour group shows only for pseudo-colorized file generation.
            Show(groupboxFLColor, bTiled && switchTiledTiffFileGeneration.SelectedItem == tiledtiffFileGenerationPseudoColorized);
        }

        private void BrowseFolder(TextBox target)
        {
            // The WinForms dialog is disposed by using; it opens at the folder currently typed.
            // Cancel leaves the text unchanged.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = target.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    target.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Asks for the given values in a small dialog; null when it is closed without OK.
        /// </summary>
        private string[] EditValues(RESOURCES title, params (RESOURCES Label, string Value)[] fields)
        {
            // A modal child window built in code and centred on this dialog.
            Window dialog = new Window
            {
                Owner = this,
                Title = T(title),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            // Getters are read after the dialog closes, in field order, so result index i matches
            // fields[i]; for example, the C-STORE call returns host, port, local AE title and
            // remote AE title.
            List<Func<string>> values = new List<Func<string>>();
            foreach (var (label, value) in fields)
            {
                panel.Children.Add(new TextBlock { Text = T(label) });
                // A field labelled as a password gets a PasswordBox, so its value is masked while
                // typed.
                if (label == RESOURCES.labelSwitchesPassword)
                {
                    PasswordBox box = new PasswordBox { Password = value ?? string.Empty, Width = 300 };
                    panel.Children.Add(box);
                    values.Add(() => box.Password);
                }
                else
                {
                    TextBox box = new TextBox { Text = value ?? string.Empty, Width = 300 };
                    panel.Children.Add(box);
                    values.Add(() => box.Text);
                }
            }
            Button ok = new Button { Content = T(RESOURCES.labelSwitchesOK), IsDefault = true, Margin = new Thickness(0, 10, 0, 0) };
            // Only OK sets DialogResult to true. Closing the window any other way makes ShowDialog
            // return false, and the method returns null.
            ok.Click += (s, a) => dialog.DialogResult = true;
            panel.Children.Add(ok);
            dialog.Content = panel;
            return dialog.ShowDialog() == true ? values.Select(v => v()).ToArray() : null;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Dragging the caption bar with the left button moves the window.
        /// </summary>
        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void StackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            stackpanelCaptionBar.ReleaseMouseCapture();
        }

        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCancelSwitches_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Queues one command per slide with these switches, as App builds the commands of an
        /// external call; none is queued if the output of one cannot be resolved.
        /// </summary>
        private void btnAddCommands_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is queued while a switch is invalid or the format is unlicensed.
            if (!SwitchesAreOK())
            {
                return;
            }
            MainWindow owner = (MainWindow)Owner;
            List<Command> commands = new List<Command>();
            // A null list queues nothing, yet the dialog still closes with DialogResult true.
            foreach (SlideData slide in m_listSlides ?? new List<SlideData>())
            {
                // Each slide gets its own fresh defaults command, so the commands do not share
                // Command objects.
                Command cmd = LoadDefaults(m_eInputFormat);
                cmd.InputSlide = slide;
                cmd.InputType = slide.inputtype;
                cmd.InputUtilization = slide.utilization;
                cmd.Status = ConvertStatus.Queued;
                cmd.ProgressText = App.returnStatusText(ConvertStatus.Queued);
                cmd.finishedsuccess = false;
                // The dialog values overwrite the defaults; switches without a control keep the
                // default value.
                WriteSwitches(cmd);
                // Outputs are resolved before anything is queued, so one failure aborts the whole
                // batch with no command added.
                if (!App.ResolveOutput(cmd, owner.SlideIsDirectory).Item1)
                {
                    ShowError(RESOURCES.labelSwitchesErrorOutput);
                    return;
                }
                commands.Add(cmd);
            }
            // IDs are assigned only once every output has resolved, reading OrderNumber again for
            // each command.
            foreach (Command cmd in commands)
            {
                cmd.ID = owner.OrderNumber;
                owner.AddExternalCommand(cmd);
            }
            DialogResult = true;
        }

        /// <summary>
        /// Writes the switches into the edited command, or stores them as the default parameters.
        /// </summary>
        private void btnSaveEditSwitches_Click(object sender, RoutedEventArgs e)
        {
            if (!SwitchesAreOK())
            {
                return;
            }
            // A queued command is changed in place. If ResolveOutput then fails, the command
            // already holds the new switches, and the dialog stays open with the error.
            if (m_eSettingsSource == SettingsSource.Command)
            {
                WriteSwitches(m_cmdSelected);
                if (!App.ResolveOutput(m_cmdSelected, ((MainWindow)Owner).SlideIsDirectory).Item1)
                {
                    ShowError(RESOURCES.labelSwitchesErrorOutput);
                    return;
                }
            }
            else
            {
                // The defaults are rebuilt from LoadDefaults plus the dialog, so switches without
                // a control keep their stored value.
                ApplicationSettingsBase settings = GetDefaultParameters();
                if (settings == null)
                {
                    ShowError(RESOURCES.labelSwitchesErrorNoDefaults);
                    return;
                }
                Command cmd = LoadDefaults(m_eInputFormat);
                WriteSwitches(cmd);
                StoreDefaults(settings, cmd);
            }
            DialogResult = true;
        }

        private void switchLocalOutput_Checked(object sender, RoutedEventArgs e)
        {
            UpdateOutputTarget();
        }

        private void switchLocalOutput_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateOutputTarget();
        }

        private void btnSelectOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            BrowseFolder(txtOutputFolder);
        }

        private void switchServerOutput_Checked(object sender, RoutedEventArgs e)
        {
            UpdateOutputTarget();
        }

        private void switchServerOutput_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateOutputTarget();
        }

        /// <summary>
        /// Logs in to the output server (the connection is pooled for the conversions).
        /// </summary>
        private void btnSelectOutputServer_Click(object sender, RoutedEventArgs e)
        {
            // A first login starts secure with utilization 0.
            ServerConnection con = m_connectionSelectedOutput ?? new ServerConnection { secure = true };
            // The fields are server, user name and password.
            string[] values = EditValues(RESOURCES.labelSwitches_chbxServerOutput, (RESOURCES.labelSwitchesServer, con.server),
                (RESOURCES.labelSwitchesUser, con.username), (RESOURCES.labelSwitchesPassword, con.password));
            if (values == null)
            {
                return;
            }
            // Login goes through the shared connection pool. A null client leaves the credentials
            // stored but hides the green dot.
            SeClientConnectionHandler client = ConnectionPoolSingleton.Instance.Login(values[0], values[1], values[2], con.secure, con.utilization, null);
            // A new object is built rather than changing con, so a command's own connection
            // changes only when WriteSwitches assigns this one.
            m_connectionSelectedOutput = new ServerConnection
            {
                server = values[0],
                username = values[1],
                password = values[2],
                secure = con.secure,
                utilization = con.utilization,
                client = client
            };
            txtOutputServer.Text = values[0];
            setOutputLoginInfo(client != null);
        }

        /// <summary>
        /// Looks the folder up on the output server; its path becomes the tooltip, a folder that
        /// cannot be found is marked red.
        /// </summary>
        private void btnSelectOutputServerFolder_Click(object sender, RoutedEventArgs e)
        {
            ServerConnection con = m_connectionSelectedOutput;
            // Without a connection, and likewise when the lookup returns null, the folder box
            // turns red.
            FolderData folder = con == null ? null
                : ServerSlideHandling.GetDefaultFolder(con.server, con.secure, con.utilization, con.username, con.password, txtOutputServerFolder.Text, null, out int iWarning);
            if (folder == null)
            {
                ColorRed(txtOutputServerFolder);
                return;
            }
            ColorDefault(txtOutputServerFolder);
            // The tooltip shows the folder's server path.
            txtOutputServerFolder.ToolTip = folder.serverpath;
        }

        private void switchServerParsedFolder_Checked(object sender, RoutedEventArgs e)
        {
            HandleServerParsedFolderChecked();
        }

        private void switchServerParsedFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleServerParsedFolderChecked();
        }

        private void switchUseSlideNameAsBarcode_Checked(object sender, RoutedEventArgs e)
        {
            // The parsed-folder label changes to say the slide name serves as barcode.
            chbxServerParsedFolder.Content = T(RESOURCES.labelSwitchesParsedFolderSlideName);
        }

        private void switchUseSlideNameAsBarcode_Unchecked(object sender, RoutedEventArgs e)
        {
            chbxServerParsedFolder.Content = T(RESOURCES.labelSwitches_chbxServerParsedFolder);
        }

        private void switchDicomServerOutput_Checked(object sender, RoutedEventArgs e)
        {
            UpdateOutputTarget();
        }

        private void switchDicomServerOutput_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateOutputTarget();
        }

        private void btnSelectDicomOutputServer_Click(object sender, RoutedEventArgs e)
        {
            string[] values = EditValues(RESOURCES.labelSwitches_chbxDicomServerOutput, (RESOURCES.labelSwitchesHost, m_astrCStore[0]),
                (RESOURCES.labelSwitchesPort, m_astrCStore[1]), (RESOURCES.labelDicomCStoreLocalAETitle, m_astrCStore[2]),
                (RESOURCES.labelDicomCStoreRemoteAETitle, m_astrCStore[3]));
            if (values == null)
            {
                return;
            }
            // The port must be an integer of at least 0. Otherwise the box turns red and the
            // previous target stays unchanged; for example, "abc" and "-1" are both refused.
            if (!int.TryParse(values[1], out int iPort) || iPort < 0)
            {
                ColorRed(txtDicomOutputServer);
                return;
            }
            // Stores the normalised number, so for example " 0104 " is kept as "104".
            values[1] = iPort.ToString();
            m_astrCStore = values;
            ColorDefault(txtDicomOutputServer);
            ShowDicomTargets();
        }

        private void switchDicomServerOutputStowRS_Checked(object sender, RoutedEventArgs e)
        {
            UpdateOutputTarget();
        }

        private void switchDicomServerOutputStowRS_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateOutputTarget();
        }

        private void btnSelectDicomOutputServerStowRS_Click(object sender, RoutedEventArgs e)
        {
            string[] values = EditValues(RESOURCES.labelSwitches_chbxDicomServerOutputStowRS, (RESOURCES.labelSwitchesUrl, m_astrStowRs[0]),
                (RESOURCES.labelDicomSTOWRSUserName, m_astrStowRs[1]), (RESOURCES.labelSwitchesPassword, m_astrStowRs[2]));
            // STOW-RS values are taken as entered, without checks.
            if (values != null)
            {
                m_astrStowRs = values;
                ShowDicomTargets();
            }
        }

        private void switchBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label is formatted from the slider's current value.
            LabelSwitchBrightness.Text = App.ResourceLocalizer.GetString(RESOURCES.labelSwitchesBrightness, switchBrightness.Value);
        }

        private void switchContrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LabelSwitchContrast.Text = App.ResourceLocalizer.GetString(RESOURCES.labelSwitchesContrast, switchContrast.Value);
        }

        private void switchGamma_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            LabelSwitchGamma.Text = App.ResourceLocalizer.GetString(RESOURCES.labelSwitchesGamma, switchGamma.Value);
        }

        private void switchTiffImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTiledTiffGroups();
        }

        private void switchNonTiledAutoSelectZoomLevel_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTiledTiffGroups();
        }

        private void switchNonTiledAutoSelectZoomLevel_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTiledTiffGroups();
        }

        /// <summary>
        /// Only the compressing types (JPEG, compressed 8 bit or native) take a rate.
        /// </summary>
        private void switchTiledTiffCompressionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int iType = getTiledTiffCompressionTypeProperty();
            // Indices 0 to 2 are the compressing types and take a rate; 3, 4 and -1 (nothing
            // chosen) disable the rate.
            containerTiledTiffCompressionRate.IsEnabled = iType >= 0 && iType <= 2;
            CheckTiledTiffCompressionTypeIsError();
        }

        private void switchTiffCompressionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTiffCompression();
            CheckTiffCompressionTypeIsError();
        }

        private void switchTiffCompression_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTiffCompression();
        }

        private void switchMrxsCompression_Checked(object sender, RoutedEventArgs e)
        {
            initMrxsCompression();
        }

        private void switchMrxsCompression_Unchecked(object sender, RoutedEventArgs e)
        {
            initMrxsCompression();
        }

        private void switchMrxsCompressionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            initMrxsCompression();
        }

        private void switchTiledTiffFileGeneration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTiledTiffGroups();
        }

        private void switchConvertAnnotations_Checked(object sender, RoutedEventArgs e)
        {
            // Converting and archiving annotations exclude each other both ways, subject to
            // AnnotationsLocked.
            Exclude(true, switchArchiveAnnotations, AnnotationsLocked);
        }

        private void switchConvertAnnotations_Unchecked(object sender, RoutedEventArgs e)
        {
            Exclude(false, switchArchiveAnnotations, AnnotationsLocked);
        }

        private void switchArchiveAnnotations_Checked(object sender, RoutedEventArgs e)
        {
            HandleArchiveAnnotationsChecked(true);
        }

        private void switchArchiveAnnotations_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleArchiveAnnotationsChecked(false);
        }

        private void switchExportAnnotationMetadata_Checked(object sender, RoutedEventArgs e)
        {
            // The local output label notes that annotation metadata is written along with the
            // output.
            chbxLocalOutput.Content = T(RESOURCES.labelSwitchesLocalOutputWithMetadata);
        }

        private void switchExportAnnotationMetadata_Unchecked(object sender, RoutedEventArgs e)
        {
            chbxLocalOutput.Content = T(RESOURCES.labelSwitches_chbxLocalOutput);
        }

        private void switchTransferOnly_Checked(object sender, RoutedEventArgs e)
        {
            HandleTransferOnlyChecked(true);
        }

        private void switchTransferOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleTransferOnlyChecked(false);
        }

        private void switchExtendedFocusOnly_Checked(object sender, RoutedEventArgs e)
        {
            HandleExtendedFocusOnlyChecked(true);
        }

        private void switchExtendedFocusOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleExtendedFocusOnlyChecked(false);
        }

        /// <summary>
        /// An anonymised slide has no name to serve as barcode; the slide name can serve for
        /// MRXS and DICOM input only (as Window_Loaded decides).
        /// </summary>
        private void switchAnonymizeSlide_Checked(object sender, RoutedEventArgs e)
        {
            // Anonymising disables the slide name as barcode but leaves its checked state
            // unchanged.
            checkboxUseSlideNameAsBarcode.IsEnabled = false;
        }

        private void switchAnonymizeSlide_Unchecked(object sender, RoutedEventArgs e)
        {
            // Re-enabled only for MRXS or DICOM input, and not for commands added from a folder. A
            // null command counts as not added from a folder.
            checkboxUseSlideNameAsBarcode.IsEnabled = (m_eInputFormat == SlideFormat.SF_HL7 || m_eInputFormat == SlideFormat.SF_DICOM)
                && m_cmdSelected?.isFolderAdd != true;
        }

        private void btnBrowseFinishedMoveFolder_Click(object sender, RoutedEventArgs e)
        {
            BrowseFolder(txtFinishedMoveFolder);
        }

        private void btnBrowseWarningMoveFolder_Click(object sender, RoutedEventArgs e)
        {
            BrowseFolder(txtWarningMoveFolder);
        }

        private void btnBrowseFailedMoveFolder_Click(object sender, RoutedEventArgs e)
        {
            BrowseFolder(txtFailedMoveFolder);
        }

        private void switchOutputFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new output format re-derives the groups and may move the target to local or server
            // output.
            UpdateFormatGroups();
        }

        #endregion
    }
}
