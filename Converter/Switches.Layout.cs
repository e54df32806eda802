/*
 * Builds the Switches window's visual tree in code: a caption bar and a toolbar docked at the top,
 * and below them a scrolling stack of panels and expanders, one per group of conversion switches.
 * InitializeComponent creates every control, stores it in its field, nests it with the local Stack
 * and Combo helpers and attaches its event handlers. A reflection pass over the declared instance
 * fields then sets each element's Name to its field name, gives each TextBox a MinWidth of 250 and
 * fills captions from RESOURCES keys named labelSwitches_ plus the field name. Other code reaches
 * the controls through these fields.
 */
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Converter.XliffEnums;


namespace Converter
{
    public partial class Switches : Window
    {
        /// <summary>
        /// Root of the window's content; its DockPanel docks the caption bar and toolbar at the top
        /// and fills the rest with a vertically scrolling view of containerSwitches.
        /// </summary>
        internal Border borderMainWindow;
        internal StackPanel stackpanelCaptionBar;
        internal Button btnCloseWindow;
        internal Border panelToolbarInput;
        internal Button btnCancelSwitches;
        internal TextBlock errorSwitchText;
        internal Button btnAddCommands;
        internal Button btnSaveEditSwitches;
        internal StackPanel containerSwitches;

        internal StackPanel groupboxSourceOfSlide;
        internal StackPanel containerSourceOfSlide;
        internal TextBox txtSourceOfSlide;

        internal StackPanel groupboxInputFile;
        internal StackPanel containerInputFile;
        internal TextBox txtInputFile;

        internal StackPanel groupboxOutputFormat;
        internal StackPanel containerOutputFormat;
        /// <summary>
        /// Built through Combo, so SelectedValue is the Name of the chosen item, and the naming
        /// loop sets that Name to the item's field name: choosing outDicom yields the string
        /// "outDicom".
        /// </summary>
        internal ComboBox switchOutputFormat;
        internal ComboBoxItem outMrxs;
        internal ComboBoxItem outDicom;
        internal ComboBoxItem outRoche;
        internal ComboBoxItem outTiledTiff;
        internal ComboBoxItem outAperio;
        internal ComboBoxItem outAnnotationXML;

        /// <summary>
        /// Its Header is the txtInputFormat TextBlock, not a string; if a
        /// labelSwitches_groupboxOutputFolder key existed, the naming loop would replace that
        /// TextBlock with the key's caption.
        /// </summary>
        internal Expander groupboxOutputFolder;
        internal TextBlock txtInputFormat;
        internal StackPanel containerOutputFolder;
        /// <summary>
        /// All four output-target radio buttons share GroupName OutputTarget, so checking one
        /// clears the others even though each sits in a different panel.
        /// </summary>
        internal RadioButton chbxLocalOutput;
        internal TextBox txtOutputFolder;
        internal Button btnSelectOutputFolder;
        internal StackPanel containerOutputServerFolder;
        internal RadioButton chbxServerOutput;
        internal TextBox txtOutputServer;
        internal Button btnSelectOutputServer;
        internal Image OutputServerSessionImage;
        internal StackPanel panelServerOutput;
        /// <summary>
        /// The direct-folder radio sits in a nested horizontal row while the parsed-folder radio
        /// sits in panelServerOutput itself, so the shared ServerFolder group is what makes them
        /// exclusive.
        /// </summary>
        internal RadioButton chbxServerDirectFolder;
        internal TextBox txtOutputServerFolder;
        internal Button btnSelectOutputServerFolder;
        internal RadioButton chbxServerParsedFolder;
        internal CheckBox checkboxUseSlideNameAsBarcode;
        internal StackPanel containerDicomServer;
        internal RadioButton chbxDicomServerOutput;
        internal TextBox txtDicomOutputServer;
        internal Button btnDicomSelectOutputServer;
        internal Image OutputDicomServerSessionImage;
        internal StackPanel containerDicomServerStowRS;
        internal RadioButton chbxDicomServerOutputStowRS;
        internal TextBox txtDicomOutputServerStowRS;
        internal Button btnDicomSelectOutputServerStowRS;
        internal Image OutputDicomServerSessionImageStowRS;

        internal Expander groupboxDicomSubtype;
        internal StackPanel containerDicomSubtype;
        internal ComboBox switchDicomSubtype;
        internal ComboBoxItem dicomsubtypeTiledFull;
        internal ComboBoxItem dicomsubtypeTiledSparseNormal;
        internal ComboBoxItem dicomsubtypeTiledSparseMorton;
        internal StackPanel containerUseExtendedOffsetTable;
        internal CheckBox switchUseExtendedOffsetTable;

        internal Expander groupboxDicomParameters;
        internal StackPanel containerDicomParameters;
        internal TextBox switchDicomMaxFrameNumber;

        internal Expander groupboxHamamatsuColor;
        internal StackPanel containerHamamatsuColor;
        internal TextBlock LabelSwitchBrightness;
        internal Slider switchBrightness;
        internal TextBlock LabelSwitchContrast;
        internal Slider switchContrast;
        internal TextBlock LabelSwitchGamma;
        internal Slider switchGamma;

        internal Expander groupboxTiffImage;
        internal StackPanel containerTiffImage;
        internal ComboBox switchTiffImage;
        internal ComboBoxItem tiffImageTiled;
        internal ComboBoxItem tiffImageNonTiled;
        internal StackPanel containerNonTiledAutoSelectZoomLevel;
        internal CheckBox switchNonTiledAutoSelectZoomLevel;

        internal Expander groupboxZoomlevel;
        /// <summary>
        /// Created as a bare ComboBox rather than through Combo, so no items and no
        /// SelectedValuePath are set for it here.
        /// </summary>
        internal ComboBox switchZoomlevel;

        internal Expander groupboxTiledTiffCompression;
        internal StackPanel containerTiledTiffCompression;
        internal ComboBox switchTiledTiffCompressionType;
        internal ComboBoxItem tiledtiffCompressionJpeg;
        internal ComboBoxItem tiledtiffCompressionCompressed8bit;
        internal ComboBoxItem tiledtiffCompressionCompressedNative;
        internal ComboBoxItem tiledtiffCompressionUncompressed8bit;
        internal ComboBoxItem tiledtiffCompressionUncompressedNative;
        internal StackPanel containerTiledTiffCompressionRate;
        internal TextBox switchTiledTiffCompressionRate;

        internal Expander groupboxTiffCompression;
        internal CheckBox switchTiffCompression;
        internal StackPanel containerTiffCompression;
        internal ComboBox switchTiffCompressionType;
        internal ComboBoxItem tiffCompressionBmp;
        internal ComboBoxItem tiffCompressionJpeg;
        internal StackPanel containerTiffCompressionRate;
        internal TextBox switchTiffCompressionRate;

        internal Expander groupboxResolution;
        internal StackPanel containerResolution;
        internal Grid containerResolutionSize;
        internal TextBox switchResolution;

        internal Expander groupboxMrxsCompression;
        internal CheckBox switchMrxsCompression;
        internal StackPanel containerMrxsCompression;
        internal ComboBox switchMrxsCompressionType;
        internal ComboBoxItem mrxsCompressionJpeg;
        internal ComboBoxItem mrxsCompressionPngLossless;
        internal StackPanel containerMrxsCompressionRate;
        internal TextBox switchMrxsCompressionRate;

        internal Expander groupboxFLFileGeneration;
        internal StackPanel containerFileGeneration;
        internal ComboBox switchTiledTiffFileGeneration;
        internal ComboBoxItem tiledtiffFileGenerationChannelWise;
        internal ComboBoxItem tiledtiffFileGenerationPseudoColorized;

        internal Expander groupboxFLColor;
        internal StackPanel containerTiledTiffColor;
        /// <summary>
        /// With no GroupName, these two radios are exclusive only because both are direct children
        /// of containerTiledTiffColor; moving one into another panel would let both be checked.
        /// </summary>
        internal RadioButton switchTiledTiffColorRGB;
        internal RadioButton switchTiledTiffColorGrayscale;

        internal Expander groupboxTiffSettings;
        internal StackPanel containerTiffSettings;
        internal ComboBox switchTiffType;
        internal ComboBoxItem tiffTypeAutomatic;
        internal ComboBoxItem tiffTypeSimpleTiff;
        internal ComboBoxItem tiffTypeBigTiff;

        internal Expander groupboxAnnotation;
        internal StackPanel containerAnnotation;
        internal CheckBox switchConvertAnnotations;
        internal CheckBox switchArchiveAnnotations;
        internal CheckBox switchExportAnnotationMetadata;

        internal Expander groupboxTiffIndex;
        internal StackPanel containerTiffIndex;
        internal CheckBox switchTiffZeroBasedIndex;

        internal Expander groupboxOther;
        internal StackPanel containerOther;
        internal CheckBox switchRotate;
        internal CheckBox switchTransferOnly;
        internal CheckBox switchExtendedFocusOnly;
        internal CheckBox switchAnonymizeSlide;
        internal CheckBox switchCopyOrganStaining;

        internal Expander groupboxCustomSwitches;
        internal StackPanel containerCustom;
        internal TextBox switchCustom;

        internal Expander groupboxServerCommunication;
        internal StackPanel containerServerCommunication;
        internal CheckBox switchSendDicomSeriesUID;

        internal Expander groupboxActionForManualInput;
        internal StackPanel containerActionForManualInput;
        /// <summary>
        /// These three radios have no GroupName and rely on sharing containerActionForManualInput
        /// as parent for mutual exclusion.
        /// </summary>
        internal RadioButton radioNoActionForInput;
        internal RadioButton radioDeleteInputIfSuccess;
        internal RadioButton radioDeleteInputIfSuccessOrWarning;

        internal Expander groupboxActionForFinished;
        internal StackPanel containerActionForFinished;
        internal RadioButton radioFinishedNoAction;
        internal RadioButton radioFinishedDeleteInputSlide;
        internal StackPanel containerActionForFinishedMoveBlock;
        /// <summary>
        /// The move radio sits in a nested horizontal row, so only the ActionForFinished group ties
        /// it to the no-action and delete radios in the outer panel; the warning and failed groups
        /// use the same layout and their own group names.
        /// </summary>
        internal RadioButton radioFinishedMoveInputSlide;
        internal TextBox txtFinishedMoveFolder;
        internal Button btnSelectFinishedMoveFolder;

        internal Expander groupboxActionForWarning;
        internal StackPanel containerActionForWarning;
        internal RadioButton radioWarningNoAction;
        internal RadioButton radioWarningDeleteInputSlide;
        internal StackPanel containerActionForWarningMoveBlock;
        internal RadioButton radioWarningMoveInputSlide;
        internal TextBox txtWarningMoveFolder;
        internal Button btnSelectWarningMoveFolder;

        internal Expander groupboxActionForFailed;
        internal StackPanel containerActionForFailed;
        internal RadioButton radioFailedNoAction;
        internal StackPanel containerActionForFailedMoveBlock;
        internal RadioButton radioFailedMoveInputSlide;
        internal TextBox txtFailedMoveFolder;
        internal Button btnSelectFailedMoveFolder;

        public class ZoomlevelData
        {
            public int level { get; set; }
            public string label { get; set; }
        }

        /// <summary>
        /// Every control field stays null until this runs. Stack and Combo return the panel or box
        /// they fill, so each control is created, stored and nested in one expression. The closing
        /// reflection loop needs every field already set: a null field fails the FrameworkElement
        /// test and gets no name or caption. Its switch tests HeaderedContentControl before
        /// ContentControl because an Expander is both, and the caption must become the header
        /// instead of replacing the content. The three DICOM subtype items are captioned afterwards
        /// from labelProperty keys.
        /// </summary>
        private void InitializeComponent()
        {
            StackPanel Stack(StackPanel panel, params UIElement[] children)
            {
                foreach (UIElement child in children)
                    panel.Children.Add(child);
                return panel;
            }

            ComboBox Combo(ComboBox comboBox, params ComboBoxItem[] items)
            {
                // SelectedValue is the name of the selected item, which the getters compare.
                comboBox.SelectedValuePath = "Name";
                foreach (ComboBoxItem item in items)
                    comboBox.Items.Add(item);
                return comboBox;
            }

            // caption bar
            stackpanelCaptionBar = Stack(new StackPanel { Orientation = Orientation.Horizontal },
                btnCloseWindow = new Button());
            stackpanelCaptionBar.MouseDown += StackPanel_MouseDown;
            stackpanelCaptionBar.MouseUp += StackPanel_MouseUp;
            btnCloseWindow.Click += btnCloseWindow_Click;

            // toolbar
            panelToolbarInput = new Border
            {
                Child = Stack(new StackPanel { Orientation = Orientation.Horizontal },
                    btnCancelSwitches = new Button(),
                    errorSwitchText = new TextBlock(),
                    btnAddCommands = new Button(),
                    btnSaveEditSwitches = new Button())
            };
            btnCancelSwitches.Click += btnCancelSwitches_Click;
            btnAddCommands.Click += btnAddCommands_Click;
            btnSaveEditSwitches.Click += btnSaveEditSwitches_Click;

            // source, input and output format
            groupboxSourceOfSlide = Stack(new StackPanel(),
                containerSourceOfSlide = Stack(new StackPanel(),
                    txtSourceOfSlide = new TextBox()));

            groupboxInputFile = Stack(new StackPanel(),
                containerInputFile = Stack(new StackPanel(),
                    txtInputFile = new TextBox()));

            groupboxOutputFormat = Stack(new StackPanel(),
                containerOutputFormat = Stack(new StackPanel(),
                    switchOutputFormat = Combo(new ComboBox(),
                        outMrxs = new ComboBoxItem(),
                        outDicom = new ComboBoxItem(),
                        outRoche = new ComboBoxItem(),
                        outTiledTiff = new ComboBoxItem(),
                        outAperio = new ComboBoxItem(),
                        outAnnotationXML = new ComboBoxItem())));

            // output target
            containerOutputFolder = Stack(new StackPanel { Orientation = Orientation.Horizontal },
                chbxLocalOutput = new RadioButton { GroupName = "OutputTarget" },
                txtOutputFolder = new TextBox(),
                btnSelectOutputFolder = new Button());
            chbxLocalOutput.Checked += switchLocalOutput_Checked;
            chbxLocalOutput.Unchecked += switchLocalOutput_Unchecked;
            btnSelectOutputFolder.Click += btnSelectOutputFolder_Click;

            containerOutputServerFolder = Stack(new StackPanel(),
                Stack(new StackPanel { Orientation = Orientation.Horizontal },
                    chbxServerOutput = new RadioButton { GroupName = "OutputTarget" },
                    txtOutputServer = new TextBox(),
                    btnSelectOutputServer = new Button(),
                    OutputServerSessionImage = new Image()),
                panelServerOutput = Stack(new StackPanel(),
                    Stack(new StackPanel { Orientation = Orientation.Horizontal },
                        chbxServerDirectFolder = new RadioButton { GroupName = "ServerFolder" },
                        txtOutputServerFolder = new TextBox(),
                        btnSelectOutputServerFolder = new Button()),
                    chbxServerParsedFolder = new RadioButton { GroupName = "ServerFolder" },
                    checkboxUseSlideNameAsBarcode = new CheckBox()));
            chbxServerOutput.Checked += switchServerOutput_Checked;
            chbxServerOutput.Unchecked += switchServerOutput_Unchecked;
            btnSelectOutputServer.Click += btnSelectOutputServer_Click;
            btnSelectOutputServerFolder.Click += btnSelectOutputServerFolder_Click;
            chbxServerParsedFolder.Checked += switchServerParsedFolder_Checked;
            chbxServerParsedFolder.Unchecked += switchServerParsedFolder_Unchecked;
            checkboxUseSlideNameAsBarcode.Checked += switchUseSlideNameAsBarcode_Checked;
            checkboxUseSlideNameAsBarcode.Unchecked += switchUseSlideNameAsBarcode_Unchecked;

            containerDicomServer = Stack(new StackPanel { Orientation = Orientation.Horizontal },
                chbxDicomServerOutput = new RadioButton { GroupName = "OutputTarget" },
                txtDicomOutputServer = new TextBox(),
                btnDicomSelectOutputServer = new Button(),
                OutputDicomServerSessionImage = new Image());
            chbxDicomServerOutput.Checked += switchDicomServerOutput_Checked;
            chbxDicomServerOutput.Unchecked += switchDicomServerOutput_Unchecked;
            btnDicomSelectOutputServer.Click += btnSelectDicomOutputServer_Click;

            containerDicomServerStowRS = Stack(new StackPanel { Orientation = Orientation.Horizontal },
                chbxDicomServerOutputStowRS = new RadioButton { GroupName = "OutputTarget" },
                txtDicomOutputServerStowRS = new TextBox(),
                btnDicomSelectOutputServerStowRS = new Button(),
                OutputDicomServerSessionImageStowRS = new Image());
            chbxDicomServerOutputStowRS.Checked += switchDicomServerOutputStowRS_Checked;
            chbxDicomServerOutputStowRS.Unchecked += switchDicomServerOutputStowRS_Unchecked;
            btnDicomSelectOutputServerStowRS.Click += btnSelectDicomOutputServerStowRS_Click;

            groupboxOutputFolder = new Expander
            {
                Header = txtInputFormat = new TextBlock(),
                Content = Stack(new StackPanel(),
                    containerOutputFolder,
                    containerOutputServerFolder,
                    containerDicomServer,
                    containerDicomServerStowRS)
            };

            // DICOM
            groupboxDicomSubtype = new Expander
            {
                Content = Stack(new StackPanel(),
                    containerDicomSubtype = Stack(new StackPanel(),
                        switchDicomSubtype = Combo(new ComboBox(),
                            dicomsubtypeTiledFull = new ComboBoxItem(),
                            dicomsubtypeTiledSparseNormal = new ComboBoxItem(),
                            dicomsubtypeTiledSparseMorton = new ComboBoxItem())),
                    containerUseExtendedOffsetTable = Stack(new StackPanel(),
                        switchUseExtendedOffsetTable = new CheckBox()))
            };

            groupboxDicomParameters = new Expander
            {
                Content = containerDicomParameters = Stack(new StackPanel(),
                    switchDicomMaxFrameNumber = new TextBox())
            };

            // color
            groupboxHamamatsuColor = new Expander
            {
                Content = containerHamamatsuColor = Stack(new StackPanel(),
                    LabelSwitchBrightness = new TextBlock(),
                    switchBrightness = new Slider(),
                    LabelSwitchContrast = new TextBlock(),
                    switchContrast = new Slider(),
                    LabelSwitchGamma = new TextBlock(),
                    switchGamma = new Slider())
            };
            switchBrightness.ValueChanged += switchBrightness_ValueChanged;
            switchContrast.ValueChanged += switchContrast_ValueChanged;
            switchGamma.ValueChanged += switchGamma_ValueChanged;

            // TIFF image
            groupboxTiffImage = new Expander
            {
                Content = Stack(new StackPanel(),
                    containerTiffImage = Stack(new StackPanel(),
                        switchTiffImage = Combo(new ComboBox(),
                            tiffImageTiled = new ComboBoxItem(),
                            tiffImageNonTiled = new ComboBoxItem())),
                    containerNonTiledAutoSelectZoomLevel = Stack(new StackPanel(),
                        switchNonTiledAutoSelectZoomLevel = new CheckBox()))
            };
            switchTiffImage.SelectionChanged += switchTiffImage_SelectionChanged;
            switchNonTiledAutoSelectZoomLevel.Checked += switchNonTiledAutoSelectZoomLevel_Checked;
            switchNonTiledAutoSelectZoomLevel.Unchecked += switchNonTiledAutoSelectZoomLevel_Unchecked;

            groupboxZoomlevel = new Expander
            {
                Content = switchZoomlevel = new ComboBox()
            };

            // tiled TIFF compression
            groupboxTiledTiffCompression = new Expander
            {
                Content = Stack(new StackPanel(),
                    containerTiledTiffCompression = Stack(new StackPanel(),
                        switchTiledTiffCompressionType = Combo(new ComboBox(),
                            tiledtiffCompressionJpeg = new ComboBoxItem(),
                            tiledtiffCompressionCompressed8bit = new ComboBoxItem(),
                            tiledtiffCompressionCompressedNative = new ComboBoxItem(),
                            tiledtiffCompressionUncompressed8bit = new ComboBoxItem(),
                            tiledtiffCompressionUncompressedNative = new ComboBoxItem())),
                    containerTiledTiffCompressionRate = Stack(new StackPanel(),
                        switchTiledTiffCompressionRate = new TextBox()))
            };
            switchTiledTiffCompressionType.SelectionChanged += switchTiledTiffCompressionType_SelectionChanged;

            // TIFF compression
            groupboxTiffCompression = new Expander
            {
                Content = Stack(new StackPanel(),
                    switchTiffCompression = new CheckBox(),
                    containerTiffCompression = Stack(new StackPanel(),
                        switchTiffCompressionType = Combo(new ComboBox(),
                            tiffCompressionBmp = new ComboBoxItem(),
                            tiffCompressionJpeg = new ComboBoxItem())),
                    containerTiffCompressionRate = Stack(new StackPanel(),
                        switchTiffCompressionRate = new TextBox()))
            };
            switchTiffCompressionType.SelectionChanged += switchTiffCompressionType_SelectionChanged;

            // resolution
            containerResolutionSize = new Grid();
            containerResolutionSize.Children.Add(switchResolution = new TextBox());
            groupboxResolution = new Expander
            {
                Content = containerResolution = Stack(new StackPanel(),
                    containerResolutionSize)
            };

            // MRXS compression
            groupboxMrxsCompression = new Expander
            {
                Content = Stack(new StackPanel(),
                    switchMrxsCompression = new CheckBox(),
                    containerMrxsCompression = Stack(new StackPanel(),
                        switchMrxsCompressionType = Combo(new ComboBox(),
                            mrxsCompressionJpeg = new ComboBoxItem(),
                            mrxsCompressionPngLossless = new ComboBoxItem())),
                    containerMrxsCompressionRate = Stack(new StackPanel(),
                        switchMrxsCompressionRate = new TextBox()))
            };
            switchMrxsCompression.Checked += switchMrxsCompression_Checked;
            switchMrxsCompression.Unchecked += switchMrxsCompression_Unchecked;
            switchMrxsCompressionType.SelectionChanged += switchMrxsCompressionType_SelectionChanged;

            // fluorescence
            groupboxFLFileGeneration = new Expander
            {
                Content = containerFileGeneration = Stack(new StackPanel(),
                    switchTiledTiffFileGeneration = Combo(new ComboBox(),
                        tiledtiffFileGenerationChannelWise = new ComboBoxItem(),
                        tiledtiffFileGenerationPseudoColorized = new ComboBoxItem()))
            };
            switchTiledTiffFileGeneration.SelectionChanged += switchTiledTiffFileGeneration_SelectionChanged;

            groupboxFLColor = new Expander
            {
                Content = containerTiledTiffColor = Stack(new StackPanel(),
                    switchTiledTiffColorRGB = new RadioButton(),
                    switchTiledTiffColorGrayscale = new RadioButton())
            };

            groupboxTiffSettings = new Expander
            {
                Content = containerTiffSettings = Stack(new StackPanel(),
                    switchTiffType = Combo(new ComboBox(),
                        tiffTypeAutomatic = new ComboBoxItem(),
                        tiffTypeSimpleTiff = new ComboBoxItem(),
                        tiffTypeBigTiff = new ComboBoxItem()))
            };

            // annotations
            groupboxAnnotation = new Expander
            {
                Content = containerAnnotation = Stack(new StackPanel(),
                    switchConvertAnnotations = new CheckBox(),
                    switchArchiveAnnotations = new CheckBox(),
                    switchExportAnnotationMetadata = new CheckBox())
            };
            switchConvertAnnotations.Checked += switchConvertAnnotations_Checked;
            switchConvertAnnotations.Unchecked += switchConvertAnnotations_Unchecked;
            switchArchiveAnnotations.Checked += switchArchiveAnnotations_Checked;
            switchArchiveAnnotations.Unchecked += switchArchiveAnnotations_Unchecked;
            switchExportAnnotationMetadata.Checked += switchExportAnnotationMetadata_Checked;
            switchExportAnnotationMetadata.Unchecked += switchExportAnnotationMetadata_Unchecked;

            groupboxTiffIndex = new Expander
            {
                Content = containerTiffIndex = Stack(new StackPanel(),
                    switchTiffZeroBasedIndex = new CheckBox())
            };

            // other switches
            groupboxOther = new Expander
            {
                Content = containerOther = Stack(new StackPanel(),
                    switchRotate = new CheckBox(),
                    switchTransferOnly = new CheckBox(),
                    switchExtendedFocusOnly = new CheckBox(),
                    switchAnonymizeSlide = new CheckBox(),
                    switchCopyOrganStaining = new CheckBox())
            };
            switchTransferOnly.Checked += switchTransferOnly_Checked;
            switchTransferOnly.Unchecked += switchTransferOnly_Unchecked;
            switchExtendedFocusOnly.Checked += switchExtendedFocusOnly_Checked;
            switchExtendedFocusOnly.Unchecked += switchExtendedFocusOnly_Unchecked;
            switchAnonymizeSlide.Checked += switchAnonymizeSlide_Checked;
            switchAnonymizeSlide.Unchecked += switchAnonymizeSlide_Unchecked;

            groupboxCustomSwitches = new Expander
            {
                Content = containerCustom = Stack(new StackPanel(),
                    switchCustom = new TextBox())
            };

            groupboxServerCommunication = new Expander
            {
                Content = containerServerCommunication = Stack(new StackPanel(),
                    switchSendDicomSeriesUID = new CheckBox())
            };

            // actions on the input slide
            groupboxActionForManualInput = new Expander
            {
                Content = containerActionForManualInput = Stack(new StackPanel(),
                    radioNoActionForInput = new RadioButton(),
                    radioDeleteInputIfSuccess = new RadioButton(),
                    radioDeleteInputIfSuccessOrWarning = new RadioButton())
            };

            groupboxActionForFinished = new Expander
            {
                Content = containerActionForFinished = Stack(new StackPanel(),
                    radioFinishedNoAction = new RadioButton { GroupName = "ActionForFinished" },
                    radioFinishedDeleteInputSlide = new RadioButton { GroupName = "ActionForFinished" },
                    containerActionForFinishedMoveBlock = Stack(new StackPanel { Orientation = Orientation.Horizontal },
                        radioFinishedMoveInputSlide = new RadioButton { GroupName = "ActionForFinished" },
                        txtFinishedMoveFolder = new TextBox(),
                        btnSelectFinishedMoveFolder = new Button()))
            };
            btnSelectFinishedMoveFolder.Click += btnBrowseFinishedMoveFolder_Click;

            groupboxActionForWarning = new Expander
            {
                Content = containerActionForWarning = Stack(new StackPanel(),
                    radioWarningNoAction = new RadioButton { GroupName = "ActionForWarning" },
                    radioWarningDeleteInputSlide = new RadioButton { GroupName = "ActionForWarning" },
                    containerActionForWarningMoveBlock = Stack(new StackPanel { Orientation = Orientation.Horizontal },
                        radioWarningMoveInputSlide = new RadioButton { GroupName = "ActionForWarning" },
                        txtWarningMoveFolder = new TextBox(),
                        btnSelectWarningMoveFolder = new Button()))
            };
            btnSelectWarningMoveFolder.Click += btnBrowseWarningMoveFolder_Click;

            groupboxActionForFailed = new Expander
            {
                Content = containerActionForFailed = Stack(new StackPanel(),
                    radioFailedNoAction = new RadioButton { GroupName = "ActionForFailed" },
                    containerActionForFailedMoveBlock = Stack(new StackPanel { Orientation = Orientation.Horizontal },
                        radioFailedMoveInputSlide = new RadioButton { GroupName = "ActionForFailed" },
                        txtFailedMoveFolder = new TextBox(),
                        btnSelectFailedMoveFolder = new Button()))
            };
            btnSelectFailedMoveFolder.Click += btnBrowseFailedMoveFolder_Click;

            // all switch groups
            containerSwitches = Stack(new StackPanel(),
                groupboxSourceOfSlide,
                groupboxInputFile,
                groupboxOutputFormat,
                groupboxOutputFolder,
                groupboxDicomSubtype,
                groupboxDicomParameters,
                groupboxHamamatsuColor,
                groupboxTiffImage,
                groupboxZoomlevel,
                groupboxTiledTiffCompression,
                groupboxTiffCompression,
                groupboxResolution,
                groupboxMrxsCompression,
                groupboxFLFileGeneration,
                groupboxFLColor,
                groupboxTiffSettings,
                groupboxAnnotation,
                groupboxTiffIndex,
                groupboxOther,
                groupboxCustomSwitches,
                groupboxServerCommunication,
                groupboxActionForManualInput,
                groupboxActionForFinished,
                groupboxActionForWarning,
                groupboxActionForFailed);

            DockPanel rootPanel = new DockPanel();
            DockPanel.SetDock(stackpanelCaptionBar, Dock.Top);
            DockPanel.SetDock(panelToolbarInput, Dock.Top);
            rootPanel.Children.Add(stackpanelCaptionBar);
            rootPanel.Children.Add(panelToolbarInput);
            rootPanel.Children.Add(new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = containerSwitches
            });

            borderMainWindow = new Border { Child = rootPanel };
            Content = borderMainWindow;

            // Every element is named after its field, as x:Name would name it, and takes the
            // caption of the key labelSwitches_<field> where there is one.
            foreach (FieldInfo field in typeof(Switches).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(this) is FrameworkElement element)
                {
                    element.Name = field.Name;
                    if (element is TextBox textBox)
                    {
                        textBox.MinWidth = 250;
                    }
                    if (Enum.TryParse("labelSwitches_" + field.Name, out RESOURCES key))
                    {
                        switch (element)
                        {
                            case HeaderedContentControl headered:
                                headered.Header = T(key);
                                break;
                            case ContentControl control:
                                control.Content = T(key);
                                break;
                            case TextBlock textBlock:
                                textBlock.Text = T(key);
                                break;
                        }
                    }
                }
            }
            dicomsubtypeTiledFull.Content = T(RESOURCES.labelPropertyDicomSubtypeTiledFull);
            dicomsubtypeTiledSparseNormal.Content = T(RESOURCES.labelPropertyDicomSubtypeTiledSparseNormal);
            dicomsubtypeTiledSparseMorton.Content = T(RESOURCES.labelPropertyDicomSubtypeTiledSparseMorton);
        }
    }
}
