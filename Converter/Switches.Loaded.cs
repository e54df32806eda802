/*
 * Sets up the conversion settings dialog when its window loads, choosing which controls are shown,
 * enabled and checked from the caller, the selected command, the input and output formats and the
 * licence. Window_Loaded first restores defaults from the stored formats, then attaches change
 * handlers, then applies rules for each settings source, and last applies rules that read the
 * controls' current state. Later steps overwrite earlier ones on the same control, so the order of
 * the blocks decides the final state. For example, the barcode checkbox is set in several places
 * and the last assignment that applies wins. The SettingsSource enum names the callers this logic
 * tells apart.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using Converter.XliffEnums;
using static Converter.XliffEnums.XliffStringLocalizerEnumExtension;
using static ConverterService.ConnectionPool;
using ClCHand.wrapper;
using CommandLine;
using System.Collections.Concurrent;

namespace Converter
{
    /// <summary>
    /// Interaction logic for Switches.xaml
    /// </summary>
    public partial class Switches : Window
    {
        /// <summary>
        /// Identifies who opened the dialog; the load logic uses it to choose which action
        /// groupboxes, labels and folder controls appear.
        /// </summary>
        public enum SettingsSource
        {
            /// <summary>
            /// The only source for which the output format argument is applied, and the only one
            /// that checks the owner window's output connection for organ and staining copying.
            /// </summary>
            ManualSettings,
            ExternalCallSettings,
            DirMonitoringSettings,
            /// <summary>
            /// The only source whose branch reads the selected command m_cmdSelected, so that field
            /// must be set before loading with this source.
            /// </summary>
            Command,
            ServerLinkSettingsRX,
            ServerLinkSettingsDX
        }

        /// <summary>
        /// The extra source and format parameters mean this does not match the RoutedEventHandler
        /// signature, so it must be called with those values supplied. The first source check uses
        /// the eSettingsSource argument, while every later check reads the stored m_eSettingsSource
        /// field.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs args, SettingsSource eSettingsSource,
            SlideConverterManagedInterface.SlideFormat eOutputFormat, SlideConverterManagedInterface.SlideFormat eInputFormat)
        {
            // Defaults come from the stored formats before the eOutputFormat and eInputFormat arguments
            // are applied.
            InitDefaultParameters(m_eInputFormat, m_eOutputFormat);

            if (eSettingsSource == SettingsSource.ManualSettings)
            {
                // This runs before SelectionChanged is subscribed below, so the handler added here
                // does not react to this initial selection.
                setOutputFormatProperty(eOutputFormat);                
            }          

            // Any later change to the selected item, including the forced MRXS selection for
            // manual DCM input further down, goes through this handler.
            switchOutputFormat.SelectionChanged += switchOutputFormat_SelectionChanged;

            if (!m_bIsEditing)
            {
                // Zoom level sizes are loaded only when the dialog is not editing existing
                // settings.
                RetrieveAndFillZoomLevelSizes();
            }

            // Subscribed after the defaults are set, so the defaults do not fire this handler
            // through this subscription.
            switchTiffCompression.Checked += switchTiffCompression_Checked;

            setVisible(groupboxOther);
            setHidden(groupboxDicomParameters);

            // For a command, the output is marked as logged in if either its own client exists or
            // the pool holds an explicitly logged connection with the same server and user.
            // Nothing in this method marks it as logged out.
            if (m_eSettingsSource == SettingsSource.Command)
            {
                // If output connection was "logged in" or output is local hdd then set output-switcher-output-LoggedIn
                if (m_cmdSelected.OutputConnection != null && m_cmdSelected.OutputConnection.client != null)
                {
                    setOutputLoginInfo(true);
                }

                // Every pool entry is checked with no early exit, so several matching entries
                // simply repeat the same call.
                foreach (ConnectionParams cp in ConverterService.ConnectionPoolSingleton.Instance.GetConnectionList())
                {
                    if (m_cmdSelected.OutputConnection != null && m_cmdSelected.OutputConnection.server == cp.ServerNameEntered
                        && m_cmdSelected.OutputConnection.username == cp.UserName && cp.IsExplicitlyLogged)
                    {
                        setOutputLoginInfo(true);
                    }
                }

                HandleCallerBasedControlsVisibility();

                // Annotation options are locked once the command has started or ended in Finished,
                // InProgress, Stopping or Warning. Any other status, such as Error, leaves them
                // editable unless a conversion is running.
                if (m_cmdSelected.Status == ConvertStatus.Finished
                    || m_cmdSelected.Status == ConvertStatus.InProgress
                    || m_cmdSelected.Status == ConvertStatus.Stopping
                    || m_cmdSelected.Status == ConvertStatus.Warning
                    )
                {
                    switchConvertAnnotations.IsEnabled = false;
                    switchArchiveAnnotations.IsEnabled = false;
                    switchExportAnnotationMetadata.IsEnabled = false;
                }
                else
                {
                    switchConvertAnnotations.IsEnabled = !m_bIsConverting;
                    switchArchiveAnnotations.IsEnabled = !m_bIsConverting;
                    // Metadata export also needs local output; IsChecked == true treats an
                    // indeterminate (null) checkbox as unchecked.
                    switchExportAnnotationMetadata.IsEnabled = chbxLocalOutput.IsChecked == true && !m_bIsConverting;
                }

                // Folder-added commands force the direct server folder option and disable the
                // parsed folder and barcode options. The barcode checkbox can be re-enabled
                // further down by the input format rule.
                if (m_cmdSelected.isFolderAdd == true)
                {
                    chbxServerDirectFolder.IsChecked = true;
                    chbxServerParsedFolder.IsEnabled = false;
                    checkboxUseSlideNameAsBarcode.IsEnabled = false;
                }

                // Only the low 32 bits of the HResult are compared, so the match does not depend
                // on any wider bits the value carries.
                if (m_cmdSelected.Status == ConvertStatus.Error
                    && (m_cmdSelected.ConversionHResult & 0XFFFFFFFF) == 0xB0000101)
                { //Input DCM, manual operation selected
                    setVisible(groupboxDicomParameters);                    
                }

                // Maps the stored post-conversion actions to a radio button. Finished = Delete
                // with Warning = NoAction selects delete-if-success, and both Delete selects
                // delete-if-success-or-warning. Any other pair, such as Finished = NoAction with
                // Warning = Delete, matches no branch and leaves the radio buttons as they were.
                if (m_cmdSelected.swActionForInputSlideOfFinishedConversions == (int)SourcePostConversionAction.NoAction && m_cmdSelected.swActionForInputSlideOfWarningConversions == (int)SourcePostConversionAction.NoAction)
                {
                    radioNoActionForInput.IsChecked = true;
                }
                else if(m_cmdSelected.swActionForInputSlideOfFinishedConversions == (int)SourcePostConversionAction.Delete && m_cmdSelected.swActionForInputSlideOfWarningConversions == (int)SourcePostConversionAction.NoAction)
                {
                    radioDeleteInputIfSuccess.IsChecked = true;
                }
                else if (m_cmdSelected.swActionForInputSlideOfFinishedConversions == (int)SourcePostConversionAction.Delete && m_cmdSelected.swActionForInputSlideOfWarningConversions == (int)SourcePostConversionAction.Delete)
                {
                    radioDeleteInputIfSuccessOrWarning.IsChecked = true;
                }

                // A null InputSlide makes the comparison false, so this block runs only for a
                // slide whose utilization is 1.
                if (m_cmdSelected.InputSlide?.utilization == 1)
                {
                    groupboxActionForManualInput.Visibility = System.Windows.Visibility.Collapsed;
                    // The command's own input client is preferred; the pool lookup by the slide's
                    // server, user, security flag and utilization is only a fallback.
                    SeClientConnectionHandler cnh = m_cmdSelected.InputConnection?.client;
                    if (cnh == null && m_cmdSelected.InputSlide != null)
                    {
                        cnh = ConverterService.ConnectionPoolSingleton.Instance.GetConnection(
                            m_cmdSelected.InputSlide.servername, 
                            m_cmdSelected.InputSlide.username,
                            m_cmdSelected.InputSlide.secureconnection, 
                            m_cmdSelected.InputSlide.utilization);
                    }

                    if (cnh != null)
                    {
                        // The flag is nullable, and only an explicit true forces anonymization. In
                        // that case the checkbox is checked and locked so the user cannot turn it
                        // off.
                        bool? forceAnonymization = ConverterService.ConnectionPoolSingleton.Instance.GetForceAnonymizationFlag(cnh, 1);
                        if (forceAnonymization == true)
                        {
                            switchAnonymizeSlide.IsChecked = true;
                            switchAnonymizeSlide.IsEnabled = false;
                        }
                    }
                }
            }
            else if (m_eSettingsSource == SettingsSource.ManualSettings)
            {
                setHidden(groupboxActionForManualInput);
            }
            else if (m_eSettingsSource == SettingsSource.ExternalCallSettings)
            {
                setHidden(groupboxActionForManualInput);
            }
            else if (m_eSettingsSource == SettingsSource.ServerLinkSettingsRX)
            {
                setHidden(groupboxActionForManualInput);
                setVisible(groupboxActionForFinished);
                setVisible(groupboxActionForWarning);
                setHidden(groupboxActionForFailed);

                // For this source, the finished and warning groups stay visible but their
                // move-input options are collapsed.
                containerActionForFinishedMoveBlock.Visibility = System.Windows.Visibility.Collapsed;
                containerActionForWarningMoveBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_eSettingsSource == SettingsSource.ServerLinkSettingsDX)
            {
                setHidden(groupboxActionForManualInput);
                setHidden(groupboxActionForFinished);
                setHidden(groupboxActionForWarning);
                setHidden(groupboxActionForFailed);
            }
            else if (m_eSettingsSource == SettingsSource.DirMonitoringSettings)
            {
                setHidden(groupboxActionForManualInput);
            }

            // The move-input label is set only on the action groups that ended up visible. MRXS
            // input gets the local variant of the text.
            if (groupboxActionForFinished.Visibility == System.Windows.Visibility.Visible)
            {
                radioFinishedMoveInputSlide.Content = (eInputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_MRXS) ? App.ResourceLocalizer.GetString(RESOURCES.labelPropertyMoveInputSlideLocal)
                    : App.ResourceLocalizer.GetString(RESOURCES.labelPropertyMoveInputSlide);
            }
            if (groupboxActionForWarning.Visibility == System.Windows.Visibility.Visible)
            {
                radioWarningMoveInputSlide.Content = (eInputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_MRXS) ? App.ResourceLocalizer.GetString(RESOURCES.labelPropertyMoveInputSlideLocal)
                    : App.ResourceLocalizer.GetString(RESOURCES.labelPropertyMoveInputSlide);
            }
            if (groupboxActionForFailed.Visibility == System.Windows.Visibility.Visible)
            {
                radioFailedMoveInputSlide.Content = (eInputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_MRXS) ? App.ResourceLocalizer.GetString(RESOURCES.labelPropertyMoveInputSlideLocal)
                    : App.ResourceLocalizer.GetString(RESOURCES.labelPropertyMoveInputSlide);
            }

            // For MRXS or DCM input, the barcode option is usable only while anonymization is
            // explicitly unchecked; null counts as checked. For any other format it is forced on
            // and locked.
            if (eInputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_MRXS ||
                eInputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_DCM)
            {
                checkboxUseSlideNameAsBarcode.IsEnabled = switchAnonymizeSlide.IsChecked == false;
            }
            else
            {
                checkboxUseSlideNameAsBarcode.IsEnabled = false;
                checkboxUseSlideNameAsBarcode.IsChecked = true;
            }

            // These helpers run after the checkbox states above are final. The three conditional
            // ones are called only when their switch is checked, so an unchecked state is not
            // reapplied here.
            HandleServerParsedFolderChecked();

            if (switchTransferOnly.IsChecked == true)
            {
                HandleTransferOnlyChecked(true);
            }

            if (switchExtendedFocusOnly.IsChecked == true)
            {
                HandleExtendedFocusOnlyChecked(true);
            }

            if (switchArchiveAnnotations.IsChecked == true)
            {
                HandleArchiveAnnotationsChecked(true);
            }

            HandleGroupboxOtherVisibility();
            initMrxsCompression();
            // The DCM-to-MRXS label is used for every non-manual, non-command source whatever the
            // input format. A command source keeps the existing label.
            if (m_eSettingsSource == SettingsSource.ExternalCallSettings ||
                m_eSettingsSource == SettingsSource.DirMonitoringSettings ||
                m_eSettingsSource == SettingsSource.ServerLinkSettingsRX ||
                m_eSettingsSource == SettingsSource.ServerLinkSettingsDX)
            {
                switchSendDicomSeriesUID.Content = App.ResourceLocalizer.GetString(RESOURCES.labelPropertySendDicomSeriesUID_DCM_to_MRXS);
            }
            else if (m_eSettingsSource == SettingsSource.ManualSettings)
            {
                if (eInputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_MRXS)
                {
                    switchSendDicomSeriesUID.Content = App.ResourceLocalizer.GetString(RESOURCES.labelPropertySendDicomSeriesUID_MRXS_to_DCM);
                }
                else if (eInputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_DCM)
                {
                    // For manual DCM input, MRXS is selected before the DICOM item is removed,
                    // which leaves DICOM neither selected nor selectable as output.
                    switchSendDicomSeriesUID.Content = App.ResourceLocalizer.GetString(RESOURCES.labelPropertySendDicomSeriesUID_DCM_to_MRXS);
                    switchOutputFormat.SelectedItem = outMrxs;
                    switchOutputFormat.Items.Remove(outDicom);
                }
            }
            switchSendDicomSeriesUID.IsEnabled = true;

            if (m_eSettingsSource == SettingsSource.ExternalCallSettings || m_eSettingsSource == SettingsSource.DirMonitoringSettings)
            {
                // The server folder controls appear only when the output connection's utilization
                // is 0. A null connection gives null, which is not 0, so they are collapsed.
                if (m_connectionSelectedOutput?.utilization == 0)
                {
                    chbxServerDirectFolder.Visibility = System.Windows.Visibility.Visible;
                    txtOutputServerFolder.Visibility = System.Windows.Visibility.Visible;
                    btnSelectOutputServerFolder.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    chbxServerDirectFolder.Visibility = System.Windows.Visibility.Collapsed;
                    txtOutputServerFolder.Visibility = System.Windows.Visibility.Collapsed;
                    btnSelectOutputServerFolder.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (m_eSettingsSource == SettingsSource.ServerLinkSettingsRX || m_eSettingsSource == SettingsSource.ServerLinkSettingsDX)
            {
                // For the server link sources, this re-enables the barcode option after the format
                // rule above may have disabled it.
                checkboxUseSlideNameAsBarcode.Visibility = System.Windows.Visibility.Visible;
                checkboxUseSlideNameAsBarcode.IsEnabled = true;
            }

            SlideConverterManagedInterface.SlideFormat outputFormat = getOutputFormat();
            if (outputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_MRXS)
            {
                // Without the local MRXS licence, the output folder is hidden and server output is
                // forced on, so an MRXS conversion always has a destination.
                if (m_Licence.ConvertToLocalMrxs)
                {
                    containerOutputFolder.Visibility = System.Windows.Visibility.Visible;
                    chbxServerOutput.IsEnabled = true;
                }
                else
                {
                    containerOutputFolder.Visibility = System.Windows.Visibility.Collapsed;
                    chbxServerOutput.IsEnabled = true;
                    chbxServerOutput.IsChecked = true;
                }
            }
            else
            {
                containerOutputFolder.Visibility = System.Windows.Visibility.Visible;
            }

            if (outputFormat == SlideConverterManagedInterface.SlideFormat.eFormat_DCM)
            {
                containerOutputFolder.Visibility = System.Windows.Visibility.Visible;
            }

            //if intrasystem transfer with organ and staining does not apply never select (.net checks never bind)
            if (m_eSettingsSource == SettingsSource.ManualSettings)
            {
                // Owner is cast directly, so the dialog must be owned by MainWindow for manual
                // settings; any other owner type throws here.
                if (((Converter.MainWindow)Owner).m_connectionSelectedOutput?.utilization == 1)
                {
                    switchCopyOrganStaining.IsChecked = false;
                    switchCopyOrganStaining.IsEnabled = false;
                }
            }
        }
    }
}
