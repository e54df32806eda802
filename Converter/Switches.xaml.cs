using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Media;
using System.Globalization;
using System.IO;
using SlideConverterManagedInterface;

namespace Converter
{
    /// <summary>
    /// Interaction logic for Switches.xaml
    /// </summary>
    public partial class Switches : System.Windows.Window
    {
        /// <summary>
        /// Get the selected compression rate for tiled tiff output
        /// </summary>
        /// <returns>
        /// possible return value between 1 and 100
        /// </returns>
        public string getTiledTiffCompressionRateProperty()
        {
            return switchTiledTiffCompressionRate.Text;
        }

        /// <summary>
        /// Get the selected color for tiled tiff output
        /// </summary>
        /// <returns>
        /// 0: color - 1: grayscale
        /// </returns>
        public Int32 getTiledTiffColorProperty()
        {
            return switchTiledTiffColorGrayscale.IsChecked.GetValueOrDefault() ? 1 : 0;
        }

        /// <summary>
        /// Get the selected tilesize Property given as a hotkey parameter
        /// </summary>
        /// <returns>
        /// possible return values
        /// 256, 512, 1024, 2048, 4096, 8192
        /// </returns>
        public int getOutputTileSizeProperty()
        {
            return m_iTileSize;
        }

        /// <summary>
        /// Get the selected maximum number of annotations to transfer property given as a command parameter
        /// </summary>
        /// <returns>
        /// various numbers; -1 for all annotations
        /// </returns>
        public int getMaxNrOfTransferredAnnotations()
        {
            return m_iMaxNrOfTransferredAnnotations;
        }

        /// <summary>
        /// Get the selected output dicom tiled full or sparse
        /// </summary>
        /// <returns>
        /// 0: full - 1: sparse
        /// </returns>
        public int getDicomSubtypeProperty()
        {
            // The summary says 0 or 1, but a Morton sparse selection returns 2. Any value not
            // listed maps to full (0).
            switch (switchDicomSubtype.SelectedValue.ToString())
            {
                case "dicomsubtypeTiledFull":
                    return (int)DicomSubtype.TILED_FULL;
                case "dicomsubtypeTiledSparseNormal":
                    return (int)DicomSubtype.TILED_SPARSE_NORMAL;
                case "dicomsubtypeTiledSparseMorton":
                    return (int)DicomSubtype.TILED_SPARSE_MORTON;
                default:
                    return (int)DicomSubtype.TILED_FULL;
            }
        }

        /// <summary>
        /// Get the selected output tiff type simple or big
        /// </summary>
        /// <returns>
        /// -1 Automatic
        /// 0: simple
        /// 1: big
        /// </returns>
        public int getTiffTypeProperty()
        {
            // An unknown selection falls back to automatic (-1), not to simple tiff.
            switch (switchTiffType.SelectedValue.ToString())
            {
                case "tiffTypeAutomatic":
                    return -1;
                case "tiffTypeSimpleTiff":
                    return 0;
                case "tiffTypeBigTiff":
                    return 1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Get the selected output tiff zero based numbering false or true
        /// </summary>
        /// <returns>
        /// 0: false
        /// 1: true
        /// </returns>
        public bool getTiffZeroBasedIndexProperty()
        {
            // The cast throws if the checkbox is indeterminate, because IsChecked is then null.
            return (bool)switchTiffZeroBasedIndex.IsChecked ? true : false;
        }

        /// <summary>
        /// Get the non-tiled tiff output is enabled or not
        /// </summary>
        /// <returns>
        /// -false: non-tiled tiff output is disabled
        /// -true: non-tiled tiff output is enabled
        /// </returns>
        public bool getNonTiledTiffOutputProperty()
        {
            if (switchTiffImage.SelectedValue.ToString() == "tiffImageNonTiled")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Get the non-tiled tiff auto select zoom level is enabled or not
        /// </summary>
        /// <returns>
        /// -false: auto select zoom level is disabled
        /// -true: auto select zoom level is enabled
        /// </returns>
        public bool getNonTiledTiffAutoSelectZoomLevelProperty()
        {
            return switchNonTiledAutoSelectZoomLevel.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Get the resolution text
        /// </summary>
        /// <returns>
        /// the resolution as text
        /// </returns>
        public string getResolutionProperty()
        {
            return switchResolution.Text;
        }

        /// <summary>
        /// Get if Annotations should be archived
        /// </summary>
        /// <returns>
        /// true if Annotations should be archived
        /// </returns>
        public Boolean getArchiveAnnotationsProperty()
        {
            // Value throws on an indeterminate checkbox; GetValueOrDefault would return false
            // instead.
            return switchArchiveAnnotations.IsChecked.Value;
        }

        /// <summary>
        /// Get if Annotation metadata should be exported
        /// </summary>
        /// <returns>
        /// true if Annotations metadata should be exported
        /// </returns>
        public Boolean getExportAnnotationMetadata()
        {
            return switchExportAnnotationMetadata.IsChecked.Value;
        }

        /// <summary>
        /// Get the selectable resolution level
        /// </summary>
        /// <returns>
        /// -1, the fastest resolution is selected
        /// >0, the required resolution is selected
        /// </returns>
        public int getZoomlevelResolutionProperty()
        {
            // SelectedIndex is -1 only when nothing is selected, so "fastest" depends on the
            // combobox having no selection.
            return switchZoomlevel.SelectedIndex;
        }

        /// <summary>
        /// Get the switch input copy organ staining state
        /// </summary>
        /// <returns>
        /// true if the user wants to copy them
        /// </returns>
        public bool getCopyOrganStainingProperty()
        {
            return (bool)switchCopyOrganStaining.IsChecked;
        }

        /// <summary>
        /// Get the barcode parsing use barcode's checkbox state
        /// </summary>
        /// <returns>
        /// true if the user wants to use the barcode in the wsi's name
        /// </returns>
        public Boolean getBarcodeParsingUseBarcodeProperty()
        {
            // The returned value is inverted: true means the slide-name checkbox is unchecked.
            // Indeterminate also yields true, because it is not equal to false.
            return checkboxUseSlideNameAsBarcode.IsChecked == false;
        }

        /// <summary>
        /// Get the selected output tiled tiff file generation
        /// </summary>
        /// <returns>
        /// 0: channel wise
        /// 1: pseudo colorized
        /// </returns>
        public int getTiledTiffFileGenerationProperty()
        {
            switch (switchTiledTiffFileGeneration.SelectedValue.ToString())
            {
                case "tiledtiffFileGenerationChannelWise":
                    return 0;
                case "tiledtiffFileGenerationPseudoColorized":
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Get the switch output Mrxs compression is changed  or not
        /// </summary>
        /// <returns>
        /// true if the user wants to change it
        /// </returns>
        public bool getChangeOutputMrxsCompressionProperty()
        {            
            return switchMrxsCompression.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Get the selected output Mrxs compression type
        /// </summary>
        /// <returns>
        /// 3: jpeg
        /// 2: png lossless
        /// </returns>
        public int getSelectedOutputMrxsCompressionType()
        {
            // Returns jpeg (3) if the control does not exist yet, so this can be called before the
            // template has loaded the control.
            if (switchMrxsCompressionType == null)
            {
                return 3;
            }

            // Any value not listed, including one added to the XAML later, falls back to jpeg (3).
            switch (switchMrxsCompressionType.SelectedValue.ToString())
            {
                case "mrxsCompressionJpeg":
                    return 3;
                case "mrxsCompressionPngLossless":
                    return 2;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Get the selected compression rate for jpeg compression in mrxs output
        /// </summary>
        /// <returns>
        /// possible return value between -2 and 100
        /// (-2 and -1 are not real jpeg quality, ie tjpeg instead of jpeg)
        /// </returns>
        public string getJpegInMrxsCompressionRateProperty()
        {
            return switchMrxsCompressionRate.Text;
        }

        /// <summary>
        /// Get the selected Anonymize slide property
        /// </summary>
        /// <returns>
        /// false: not Anonymized
        /// true: Anonymized
        /// </returns>
        public Boolean getAnonymizeSlideProperty()
        {
            return switchAnonymizeSlide.IsChecked == true;
        }

        /// <summary>
        /// Gets the selected property for sending Dicom series UID
        /// </summary>
        /// <returns>
        /// false: Unique UID is used
        /// true: Use series UID
        /// </returns>
        public bool getSendDicomSeriesUID()
        {
            return switchSendDicomSeriesUID.IsChecked == true;
        }

        /// <summary>
        /// change the color of the given border to red
        /// </summary>
        /// <param name="obj">an xaml textbox</param>
        public void ColorRed(System.Windows.Controls.TextBox obj)
        {
            // Red is the error colour. The compression type checks use the same value inline, so
            // change both places together.
            obj.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#FFD61C1C");
        }

        /// <summary>
        /// change the color of the given border to grey
        /// </summary>
        /// <param name="obj">an xaml textbox</param>
        public void ColorDefault(System.Windows.Controls.TextBox obj)
        {
            // Grey is the normal border colour and is repeated inline in the compression type
            // checks.
            obj.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#FF727272");
        }

        /// <summary>
        /// Check if the host or folder text is correct according to the selection
        /// </summary>
        /// <returns>
        /// true if the host or folder is not valid
        /// </returns>
        public bool CheckOutputFolderIsError()
        {
            bool bHasError = false;

            // if local folder is selected
            if (chbxLocalOutput.IsChecked.GetValueOrDefault())
            {
                // Each clause guards the next: an empty string is caught first, so Last() never
                // runs on empty text. The invalid-character test only looks at the final character
                // and excuses a drive root such as "C:\\", whose trailing backslash would
                // otherwise count as invalid. Directory.Exists is checked last, so a well-formed
                // path that does not exist on disk is still rejected.
                if (txtOutputFolder.Text == string.Empty ||                                             // empty
                    Array.Exists(Path.GetInvalidFileNameChars(), // contains invalid char
                            c => c == txtOutputFolder.Text.Last()) && !txtOutputFolder.Text.EndsWith(":\\") ||
                    txtOutputFolder.Text.Last() == '.' ||                                               // path contains .
                    !Path.IsPathRooted(txtOutputFolder.Text) ||                                         // path is not rooted (C:\\xxx)
                    !Directory.Exists(txtOutputFolder.Text))                                            // directory do not exit
                {
                    groupboxOutputFolder.IsExpanded = true;
                    ColorRed(txtOutputFolder);
                    bHasError = true;
                }
                else
                {
                    ColorDefault(txtOutputFolder);
                }
            }
            // if the output server is selected
            else if (chbxServerOutput.IsChecked.GetValueOrDefault())
            {
                if (txtOutputServer.Text == string.Empty)
                {
                    groupboxOutputFolder.IsExpanded = true;
                    ColorRed(txtOutputServer);
                    bHasError = true;
                }
                else
                {
                    // The server box is filled in, so a stale red border is cleared.
                    ColorDefault(txtOutputServer);
                    if (chbxServerDirectFolder.IsChecked.GetValueOrDefault())
                    {
                        if (txtOutputServerFolder.Text == string.Empty)
                        {
                            ColorRed(txtOutputServerFolder);
                            bHasError = true;
                        }
                        else
                        {
                            ColorDefault(txtOutputServerFolder);
                        }
                    }
                }
            }
            else if (chbxDicomServerOutput.IsChecked.GetValueOrDefault())
            {
                if (txtDicomOutputServer.Text == string.Empty)
                {
                    groupboxOutputFolder.IsExpanded = true;
                    ColorRed(txtDicomOutputServer);
                    bHasError = true;
                }
                else
                {
                    ColorDefault(txtDicomOutputServer);
                }
            }
            else if (chbxDicomServerOutputStowRS.IsChecked.GetValueOrDefault())
            {
                if (txtDicomOutputServerStowRS.Text == string.Empty)
                {
                    groupboxOutputFolder.IsExpanded = true;
                    ColorRed(txtDicomOutputServerStowRS);
                    bHasError = true;
                }
                else
                {
                    ColorDefault(txtDicomOutputServerStowRS);
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Check if the compression type is chosen when output compression checkbox is checked.
        /// </summary>
        /// <returns>
        /// true if the compression type is not chosen
        /// </returns>
        public bool CheckTiffCompressionTypeIsError()
        {
            bool bHasError = false;

            //If tiff compression needed
            if (getTiffCompressionProperty() && getTiffCompressionTypeProperty() == 0)
            {
                switchTiffCompressionType.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#FFD61C1C");
                groupboxTiffCompression.IsExpanded = true;
                bHasError = true;
            }
            else
            {
                switchTiffCompressionType.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#FF727272");
            }

            return bHasError;
        }

        /// <summary>
        /// Check if the tiled tiff compression type is chosen
        /// </summary>
        /// <returns>
        /// true if the compression type is not chosen
        /// </returns>
        public bool CheckTiledTiffCompressionTypeIsError()
        {
            bool bHasError = false;

            // Valid tiled tiff compression types are 0 through 4; anything outside that range is
            // an error.
            if (getTiledTiffCompressionTypeProperty() > 4 || getTiledTiffCompressionTypeProperty() < 0)
            {
                switchTiledTiffCompressionType.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#FFD61C1C");
                groupboxTiledTiffCompression.IsExpanded = true;
                bHasError = true;
            }
            else
            {
                switchTiledTiffCompressionType.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#FF727272");
            }

            return bHasError;
        }
        
        /// <summary>
        /// Check if tiff output compression rate is valid
        /// </summary>
        /// <returns>
        /// true if the rate is error
        /// </returns>
        public bool CheckTiffCompressionRateIsError()
        {
            bool bHasError = false;
            int iRate;
            // TryParse leaves iRate at 0 when parsing fails. If the field is disabled, or
            // compression is off, the 0–100 range below then tests 0 and passes; the 1–100 range
            // of type 3 is only checked for a number.
            bool bIsNumber = Int32.TryParse(getTiffCompressionRateProperty(), out iRate);
            // Compression type 3 requires a rate of 1–100; every other type allows 0–100.
            if (!bIsNumber && getTiffCompressionProperty() && switchTiffCompressionRate.IsEnabled)
            {
                ColorRed(switchTiffCompressionRate);
                groupboxTiffCompression.IsExpanded = true;
                bHasError = true;
            }
            else if(bIsNumber && getTiffCompressionTypeProperty() == 3)
            {
                if (iRate > 100 || iRate < 1)
                {
                    ColorRed(switchTiffCompressionRate);
                    groupboxTiffCompression.IsExpanded = true;
                    bHasError = true;
                }
                else
                {
                    ColorDefault(switchTiffCompressionRate);
                }
            }
            else
            {
                if (iRate > 100 || iRate < 0)
                {
                    ColorRed(switchTiffCompressionRate);
                    groupboxTiffCompression.IsExpanded = true;
                    bHasError = true;
                }
                else
                {
                    ColorDefault(switchTiffCompressionRate);
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Check if tiled tiff output compression rate is valid
        /// </summary>
        /// <returns>
        /// true if the rate is error
        /// </returns>
        public bool CheckTiledTiffCompressionRateIsError()
        {
            bool bHasError = false;
            int iRate;
            bool bIsNumber = Int32.TryParse(getTiledTiffCompressionRateProperty(), out iRate);
            // Unlike the tiff check, this does not depend on a compression checkbox. Only the
            // field being enabled decides whether non-numeric text is an error; in a disabled
            // field it tests as 0 in the 0–100 range, as type 0's 1–100 range is only checked
            // for a number.
            if (!bIsNumber && switchTiledTiffCompressionRate.IsEnabled) //Text is not a number && If it is active state
            {
                ColorRed(switchTiledTiffCompressionRate);
                groupboxTiledTiffCompression.IsExpanded = true;
                bHasError = true;
            }
            else if (bIsNumber && getTiledTiffCompressionTypeProperty() == 0)
            {
                if (iRate > 100 || iRate < 1)
                {
                    ColorRed(switchTiledTiffCompressionRate);
                    groupboxTiledTiffCompression.IsExpanded = true;
                    bHasError = true;
                }
                else
                {
                    ColorDefault(switchTiledTiffCompressionRate);
                }
            }
            else
            {
                if (iRate > 100 || iRate < 0)
                {
                    ColorRed(switchTiledTiffCompressionRate);
                    groupboxTiledTiffCompression.IsExpanded = true;
                    bHasError = true;
                }
                else
                {
                    ColorDefault(switchTiledTiffCompressionRate);
                }
            }
            return bHasError;
        }

        /// <summary>
        /// Check if jpeg compression rate for jpeg compression in mrxs output is valid
        /// </summary>
        /// <returns>
        /// true if the rate is error
        /// </returns>
        public bool CheckMrxsCompressionRateIsError()
        {
            bool bHasError = false;
            int iRate;
            bool bIsNumber = Int32.TryParse(switchMrxsCompressionRate.Text, out iRate);
            // Non-numeric text in a disabled field falls through with iRate 0, which is inside
            // -2–100 and so passes.
            if (!bIsNumber && switchMrxsCompressionRate.IsEnabled)
            {
                ColorRed(switchMrxsCompressionRate);
                groupboxMrxsCompression.IsExpanded = true;
                bHasError = true;
            }
            else if (iRate > 100 || iRate < -2)
            {
                ColorRed(switchMrxsCompressionRate);
                groupboxMrxsCompression.IsExpanded = true;
                bHasError = true;
            }
            else
            {
                ColorDefault(switchMrxsCompressionRate);
            }
            return bHasError;
        }

        /// <summary>
        /// Check if the dicom frame number is correct
        /// </summary>
        /// <returns>
        /// true if the number is error
        /// </returns>
        public bool CheckDicomFrameNumberIsError()
        {
            bool bHasError = false;
            if (getOutputFormat() == SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_DICOM)
            {
                int iMaxFrame;
                bool bIsNumber = Int32.TryParse(getMaxFrameProperty(), out iMaxFrame);

                // Zero is accepted; only negative numbers or non-numeric text are errors. The
                // check runs only for DICOM output, and unlike the other checks it does not expand
                // any group box.
                if (!bIsNumber || (bIsNumber && iMaxFrame < 0))
                {
                    ColorRed(switchDicomMaxFrameNumber);
                    bHasError = true;
                }
                else
                {
                    ColorDefault(switchDicomMaxFrameNumber);
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Check the defined resolution property is correct
        /// </summary>
        /// <returns>
        /// true if the resolution is not correct
        /// </returns>
        public bool CheckResolutionIsError()
        {
            bool bHasError = false;
            double result;

            // Parsing uses the current culture, so the decimal and thousands separators follow the
            // user's locale; for example "0,25" is a valid number under German settings. Leading
            // or trailing signs and exponents are also accepted.
            if (!Double.TryParse(getResolutionProperty(),
                                NumberStyles.AllowDecimalPoint |
                                NumberStyles.AllowLeadingWhite |
                                NumberStyles.AllowThousands |
                                NumberStyles.AllowLeadingSign |
                                NumberStyles.AllowTrailingWhite |
                                NumberStyles.AllowTrailingSign |
                                NumberStyles.AllowExponent,
                                CultureInfo.CurrentCulture, out result))
            {
                groupboxResolution.IsExpanded = true;
                ColorRed(switchResolution);
                bHasError = true;
            }
            else if (result < Properties.Settings.Default.MinResolution || result > Properties.Settings.Default.MaxResolution)
            {
                ColorRed(switchResolution);
                bHasError = true;
            }
            else
            {
                ColorDefault(switchResolution);
            }

            return bHasError;
        }

        /// <summary>
        /// Check if the Folder Movement switch on Finished Conversion is correct
        /// </summary>
        /// <returns>
        /// true if the folder is not valid
        /// </returns>
        private bool CheckMoveFolderOnFinishedConversionIsError()
        {
            if (radioFinishedMoveInputSlide.IsChecked == false)
            {
                return false;
            }

            bool hasError = false;

            // Same shape as the output folder test, except there is no Directory.Exists clause
            // here: a missing folder is created below rather than rejected.
            if (txtFinishedMoveFolder.Text == string.Empty ||
                    Array.Exists(Path.GetInvalidFileNameChars(), // contains invalid char
                            c => c == txtFinishedMoveFolder.Text.Last()) && !txtFinishedMoveFolder.Text.EndsWith(":\\") ||
                    txtFinishedMoveFolder.Text.Last() == '.' ||                                         // path contains .
                    !Path.IsPathRooted(txtFinishedMoveFolder.Text))                                     // path is not rooted (C:\\xxx)
            {
                ColorRed(txtFinishedMoveFolder);
                hasError = true;
            }
            else
            {
                ColorDefault(txtFinishedMoveFolder);
            }

            // Runs only when the path passed the shape checks. CreateDirectory builds every
            // missing level, so "D:\\a\\b" with neither folder present creates both. Any failure
            // (access denied, bad drive) is caught and shown as a red field rather than thrown.
            if (!hasError && txtFinishedMoveFolder.Text != string.Empty && !Directory.Exists(txtFinishedMoveFolder.Text))
            {
                try
                {
                    Directory.CreateDirectory(txtFinishedMoveFolder.Text);
                    ColorDefault(txtFinishedMoveFolder);
                }
                catch (Exception)
                {
                    ColorRed(txtFinishedMoveFolder);
                    hasError = true;
                }
            }

            return hasError;
        }

        /// <summary>
        /// Check if the Folder Movement switch on Warning Conversion is correct
        /// </summary>
        /// <returns>
        /// true if the folder is not valid
        /// </returns>
        private bool CheckMoveFolderOnWarningConversionIsError()
        {
            if (radioWarningMoveInputSlide.IsChecked == false)
            {
                return false;
            }

            bool hasError = false;

            // Same rules as the finished-conversion folder: an empty string is rejected before
            // Last() runs, and "X:\\" is accepted despite its trailing backslash.
            if (txtWarningMoveFolder.Text == string.Empty ||
                    Array.Exists(Path.GetInvalidFileNameChars(), // contains invalid char
                            c => c == txtWarningMoveFolder.Text.Last()) && !txtWarningMoveFolder.Text.EndsWith(":\\") ||
                    txtWarningMoveFolder.Text.Last() == '.' ||                                          // path contains .
                    !Path.IsPathRooted(txtWarningMoveFolder.Text))                                      // path is not rooted (C:\\xxx)
            {
                ColorRed(txtWarningMoveFolder);
                hasError = true;
            }
            else
            {
                ColorDefault(txtWarningMoveFolder);
            }

            // Creates the warning folder during validation, so a passing check leaves the folder
            // on disk even if the conversion never starts.
            if (!hasError && txtWarningMoveFolder.Text != string.Empty && !Directory.Exists(txtWarningMoveFolder.Text))
            {
                try
                {
                    Directory.CreateDirectory(txtWarningMoveFolder.Text);
                    ColorDefault(txtWarningMoveFolder);
                }
                catch (Exception)
                {
                    ColorRed(txtWarningMoveFolder);
                    hasError = true;
                }
            }

            return hasError;
        }

        /// <summary>
        /// Check if the Folder Movement switch on Failed Conversion is correct
        /// </summary>
        /// <returns>
        /// true if the folder is not valid
        /// </returns>
        private bool CheckMoveFolderOnFailedConversionIsError()
        {
            if (radioFailedMoveInputSlide.IsChecked == false)
            {
                return false;
            }

            bool hasError = false;

            // Same rules as the finished-conversion folder: an empty string is rejected before
            // Last() runs, and "X:\\" is accepted despite its trailing backslash.
            if (txtFailedMoveFolder.Text == string.Empty ||
                    Array.Exists(Path.GetInvalidFileNameChars(), // contains invalid char
                            c => c == txtFailedMoveFolder.Text.Last()) && !txtFailedMoveFolder.Text.EndsWith(":\\") ||
                    txtFailedMoveFolder.Text.Last() == '.' ||                                           // path contains .
                    !Path.IsPathRooted(txtFailedMoveFolder.Text))                                       // path is not rooted (C:\\xxx)
            {
                ColorRed(txtFailedMoveFolder);
                hasError = true;
            }
            else
            {
                ColorDefault(txtFailedMoveFolder);
            }

            // Creates the failed folder during validation; any exception marks the field red and
            // counts as an error.
            if (!hasError && txtFailedMoveFolder.Text != string.Empty && !Directory.Exists(txtFailedMoveFolder.Text))
            {
                try
                {
                    Directory.CreateDirectory(txtFailedMoveFolder.Text);
                    ColorDefault(txtFailedMoveFolder);
                }
                catch (Exception)
                {
                    ColorRed(txtFailedMoveFolder);
                    hasError = true;
                }
            }

            return hasError;
        }

        /// <summary>
        /// Check all the input(switches) is OK or not.
        /// If there is a mistake, go to the error switch and show red area.
        /// </summary>
        /// <returns>
        /// -false: There is a mistake
        /// -true: There is no mistake
        /// </returns>
        public bool CheckSwitchesIsOK()
        {
            // The output destination is only validated for these sources; a ManualSettings source
            // skips this check entirely.
            if (m_eSettingsSource == SettingsSource.ExternalCallSettings ||
                m_eSettingsSource == SettingsSource.DirMonitoringSettings ||
                m_eSettingsSource == SettingsSource.ServerLinkSettingsRX ||
                m_eSettingsSource == SettingsSource.ServerLinkSettingsDX ||
                m_eSettingsSource == SettingsSource.Command)
            {
                // check the output server settings.
                if (CheckOutputFolderIsError() == true)
                {
                    return false;
                }
            }

            // check compression option, if it is visible
            if (groupboxTiffCompression.Visibility == System.Windows.Visibility.Visible)
            {
                // compression
                if (CheckTiffCompressionTypeIsError() == true)
                {
                    return false;
                }
                // check the compression rate
                if (CheckTiffCompressionRateIsError() == true)
                {
                    return false;
                }
            }

            // check tiled tiff compression option, if it is visible
            if (groupboxTiledTiffCompression.Visibility == System.Windows.Visibility.Visible)
            {
                // check the compression property
                if (CheckTiledTiffCompressionTypeIsError() == true)
                {
                    return false;
                }
                // check the compression rate
                if (CheckTiledTiffCompressionRateIsError() == true)
                {
                    return false;
                }
            }

            // check Mrxs compression option, if it is visible
            if (groupboxMrxsCompression.Visibility == System.Windows.Visibility.Visible)
            {
                // check the compression rate
                if (CheckMrxsCompressionRateIsError() == true)
                {
                    return false;
                }
            }

            // check the dicom option
            if (getOutputFormat() == SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_DICOM)
            {
                // check the dicommaxframe
                if (CheckDicomFrameNumberIsError() == true)
                {
                    return false;
                }
            }

            //check the resolution
            SlideConverterManagedInterface.SlideFormat inputFormat = getInputFormat();
            // Call from the idle directory monitor.
            if (m_eSettingsSource == SettingsSource.ExternalCallSettings ||
                m_eSettingsSource == SettingsSource.DirMonitoringSettings ||
                m_eSettingsSource == SettingsSource.ServerLinkSettingsRX ||
                m_eSettingsSource == SettingsSource.ServerLinkSettingsDX)
            {
                inputFormat = m_eInputFormat;
            }
            // Getting called from the edit button.
            else if (m_bIsEditing)
            {
                inputFormat = m_cmdSelected.InputFormat;
            }
            // Resolution is only meaningful for plain image input, so every other input format
            // skips the check.
            if (inputFormat == SlideFormat.TDH_SLIDEFORMAT_IMAGE)
            {
                // check the resolution
                if (CheckResolutionIsError() == true)
                {
                    return false;
                }
            }

            // check folder movement
            if (m_eSettingsSource == SettingsSource.ExternalCallSettings ||
                m_eSettingsSource == SettingsSource.ServerLinkSettingsRX ||
                m_eSettingsSource == SettingsSource.ServerLinkSettingsDX ||
                m_eSettingsSource == SettingsSource.Command)
            {
                // Only check the folder movement if all of its UI features are accessible.
                if (containerActionForFinished.Visibility == System.Windows.Visibility.Visible &&
                    containerActionForFinished.IsEnabled &&
                    containerActionForWarning.Visibility == System.Windows.Visibility.Visible &&
                    containerActionForWarning.IsEnabled &&
                    containerActionForFailed.Visibility == System.Windows.Visibility.Visible &&
                    containerActionForFailed.IsEnabled)
                {
                    // Checks stop at the first failure, so a later folder keeps its previous
                    // border colour until the earlier one passes.
                    if (CheckMoveFolderOnFinishedConversionIsError() == true)
                    {
                        return false;
                    }

                    if (CheckMoveFolderOnWarningConversionIsError() == true)
                    {
                        return false;
                    }

                    if (CheckMoveFolderOnFailedConversionIsError() == true)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Map input combobox's value to suitable format
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns>
        /// SlideFormat
        /// </returns>
        public SlideConverterManagedInterface.SlideFormat InputDropdownStringToFormat(string strValue)
        {
            switch (strValue)
            {
                case "inMrxs":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_MIRAX;
                case "inDicom":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_DICOM;
                case "inISyntax":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_ISYNTAX;
                case "inHamamatsu":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_HAMAMATSU;
                case "inAperio":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_APERIO;
                case "inOmeTiff":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_OMETIFF;
                case "inRocheTiff":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_ROCHE_TIFF;
                case "inImage":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_IMAGE;
                default:
                    // Unknown input strings map to Mirax, so a misspelled XAML value silently
                    // becomes Mirax input instead of raising an error.
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_MIRAX;
            }
        }

        /// <summary>
        /// Map output combobox's value to suitable format
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns>
        /// SlideFormat
        /// </returns>
        public SlideConverterManagedInterface.SlideFormat OutputDropdownStringToFormat(string strValue)
        {
            switch (strValue)
            {
                case "outMrxs":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_MIRAX;
                case "outDicom":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_DICOM;
                case "outTiledTiff":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_TILEDTIFF;
                case "outAperio":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_APERIO;
                case "outRoche":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_ROCHE_TIFF;
                case "outAnnotationXML":
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_ANNOT_XML;
                default:
                    // Unknown output strings map to Mirax as well. Keep these keys in step with
                    // OutputFormatToDropdownString so the two directions round-trip.
                    return SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_MIRAX;
            }
        }

        /// <summary>
        /// Convert the SlideFormat to the dropdown string value
        /// </summary>
        /// <param name="eOutputFormat"></param>
        /// <returns>
        /// string for Dropdown
        /// </returns>
        public string OutputFormatToDropdownString(SlideFormat eOutputFormat)
        {
            switch (eOutputFormat)
            {
                case SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_MIRAX:
                    return "outMrxs";
                case SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_DICOM:
                    return "outDicom";
                case SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_ROCHE_TIFF:
                    return "outRoche";
                case SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_APERIO:
                    return "outAperio";
                case SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_TILEDTIFF:
                    return "outTiledTiff";
                case SlideConverterManagedInterface.SlideFormat.TDH_SLIDEFORMAT_ANNOT_XML:
                    return "outAnnotationXML";
                default:
                    // Formats with no output dropdown entry, such as image or iSyntax, are shown
                    // as Mirax.
                    return "outMrxs";
            }
        }

        /// <summary>
        /// Set the selected output format property to this dialog
        /// </summary>
        /// <param name="prop"></param>
        public void setOutputFormatProperty(SlideConverterManagedInterface.SlideFormat prop)
        {
            // If the string does not match any item value, the combobox selection does not change.
            switchOutputFormat.SelectedValue = OutputFormatToDropdownString(prop);
        }

        /// <summary>
        /// Get the input format for the current conversion
        /// </summary>
        /// <returns></returns>
        public SlideFormat getInputFormat()
        {
            // Assumes Owner is the MainWindow. With any other owner, the `as` gives null and this
            // line throws.
            return InputDropdownStringToFormat((Owner as MainWindow).comboboxInputFormat.SelectedValue.ToString());

        }

        /// <summary>
        /// Get the selected output format property of this dialog
        /// </summary>
        /// <returns></returns>
        public SlideFormat getOutputFormat()
        {
            return OutputDropdownStringToFormat(switchOutputFormat.SelectedValue.ToString());
        }

        /// <summary>
        /// Get the selected Output type property given as a switch respective parameter
        /// </summary>
        /// <returns>
        /// 0: Sever
        /// 1: local
        /// </returns>
        public FileType getOutputType()
        {
            // Checkboxes are tested in this order, so if more than one is checked the earlier
            // server type wins; local is the fallback when none is checked.
            if (chbxServerOutput.IsChecked.GetValueOrDefault())
                return FileType.FT_CC_SERVER;
            else if (chbxDicomServerOutput.IsChecked.GetValueOrDefault())
                // Server output for DICOM uses a different upload method.
                return FileType.FT_DICOM_SERVER;
            else if (chbxDicomServerOutputStowRS.IsChecked.GetValueOrDefault())
                return FileType.FT_DICOM_SERVER_STOWRS;
            else
                return FileType.FT_LOCAL;
        }

        /// <summary>
        /// Get the output folder property given as a switch respective parameter
        /// </summary>
        /// <returns>
        /// a string contains the output folder
        /// </returns>
        public string getOutputFolder()
        {
            // The text is passed through CorrectPath before it is returned, so callers may receive
            // a value different from what the box displays.
            return CorrectPath(txtOutputFolder.Text);
        }

        public void setOutputFolder(string folder)
        {
            txtOutputFolder.Text = folder;
        }

        public void setOutputServer(string server)
        {
            txtOutputServer.Text = server;
        }

        public void setVisible(Expander obj)
        {
            obj.IsEnabled = true;
            // Showing an expander also opens it, so a group made visible always starts expanded.
            obj.IsExpanded = true;
            obj.Visibility = Visibility.Visible;
        }

        public void setVisible(TextBox obj)
        {
            obj.IsEnabled = true;
            obj.Visibility = Visibility.Visible;
        }

        public void setVisible(CheckBox obj)
        {
            obj.IsEnabled = true;
            obj.Visibility = Visibility.Visible;
        }

        public void setHidden(Expander obj)
        {
            obj.IsEnabled = false;
            obj.IsExpanded = false;
            // Hidden still reserves layout space, unlike Collapsed. CheckSwitchesIsOK relies on
            // Visibility to decide which groups to validate, so hiding a group here also skips its
            // checks.
            obj.Visibility = Visibility.Hidden;
        }

        public void setHidden(TextBox obj)
        {
            obj.IsEnabled = false;
            obj.Visibility = Visibility.Hidden;
        }

        public void setHidden(CheckBox obj)
        {
            obj.IsEnabled = false;
            obj.Visibility = Visibility.Hidden;
        }
    }
} // namespace Converter
