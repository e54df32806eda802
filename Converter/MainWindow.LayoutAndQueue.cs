/*
 * Builds the main window in code and drives its conversion queue. A folder chosen in the lazily
 * filled drive tree is searched on a background worker for files of the input format picked in the
 * combo box, and the chosen slides go through the Switches dialog into the queue list as Commands.
 * Starting the queue takes the first Queued command, checks the licence and converts the command
 * on another background worker. When that ends, the window logs it, deletes or moves its local
 * input as its switches say, saves the queue and takes the next one. m_cmdRunning keeps
 * conversions to one at a time, and m_bStarted decides whether another follows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using ConverterService;
using Converter.XliffEnums;
using Microsoft.Extensions.Localization;
using SlideConverterManaged.XliffEnums;
using SlideConverterManagedInterface;

namespace Converter
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Every item is a TreeViewItem whose Tag holds the full folder path; the items start as
        /// the logical drives and gain subfolders only when expanded.
        /// </summary>
        internal TreeView treeviewInputFolder;
        /// <summary>
        /// Never filled: no slide server can be browsed here, so it stays hidden.
        /// </summary>
        internal TreeView treeviewServerFolder;
        /// <summary>
        /// Clicking it always returns it to the unchecked two-state local-folder mode.
        /// </summary>
        internal ToggleButton btnSource;
        /// <summary>
        /// The items are named as Switches.InputDropdownStringToFormat expects (SelectedValuePath
        /// is "Name"); each Tag holds the SlideFormat of the item.
        /// </summary>
        internal ComboBox comboboxInputFormat;
        /// <summary>
        /// These eight items are enabled, and one of them is preselected, by ApplyLicence through
        /// m_Licence.
        /// </summary>
        internal ComboBoxItem inMrxs;
        internal ComboBoxItem inDicom;
        internal ComboBoxItem inISyntax;
        internal ComboBoxItem inHamamatsu;
        internal ComboBoxItem inAperio;
        internal ComboBoxItem inOmeTiff;
        internal ComboBoxItem inRocheTiff;
        internal ComboBoxItem inImage;
        internal CheckBox chbxInputFolderRecursive;
        internal TextBlock msgCaseViewerInput;
        /// <summary>
        /// Holds SlideData items shown by their displayname; only SlideData items are taken when
        /// slides are added.
        /// </summary>
        internal ListView listviewFiles;
        /// <summary>
        /// Shown instead of the slide list only during a recursive search.
        /// </summary>
        internal ProgressBar spinnerFiles;
        internal CheckBox checkboxAllFiles;
        /// <summary>
        /// Hidden only by code elsewhere; btnSource_Click makes it visible again.
        /// </summary>
        internal StackPanel containerActionForInputSlide;
        /// <summary>
        /// Shows whether the queued command last added or chosen deletes its input after a successful
        /// conversion (RefreshSwitchDelete).
        /// </summary>
        internal CheckBox switchDeleteInput;
        /// <summary>
        /// The queue: its items are the Commands, in the order they are converted.
        /// </summary>
        internal ListView listFilesSelected;
        internal CheckBox checkboxAllSelected;
        /// <summary>
        /// Kept checked exactly while m_bStarted is true, through SetToStarted.
        /// </summary>
        internal ToggleButton btnStart;

        /// <summary>
        /// The extensions are lower case with a leading dot, because getFiles lowercases each
        /// file's extension before comparing; an upper-case entry here would never match.
        /// </summary>
        private readonly string[] mrxs_ext = { ".mrxs" };
        private readonly string[] dicom_ext = { ".dcm" };
        private readonly string[] isyntax_ext = { ".isyntax" };
        private readonly string[] hamamatsu_ext = { ".ndpi", ".ndpis", ".vms", ".vmu" };
        private readonly string[] aperio_ext = { ".svs" };
        private readonly string[] tiff_ext = { ".tif", ".tiff" };
        /// <summary>
        /// Also lists .tif and .tiff, so the image format finds the same TIFF files as the OME-TIFF
        /// and Roche TIFF formats.
        /// </summary>
        private readonly string[] image_ext = { ".jpg", ".jpeg", ".png", ".bmp", ".jp2", ".j2k", ".jxr", ".wdp", ".tif", ".tiff" };

        /// <summary>
        /// Keys are the Tags of the combo box items, and values are the strings FilterInput
        /// switches on. A Tag missing here makes GetInputFormat throw KeyNotFoundException.
        /// SF_OME_TIFF maps to "ome-tiff", which FilterInput sends to its default arm, tiff_ext.
        /// </summary>
        private static readonly Dictionary<SlideFormat, string> ms_SearchFormats = new Dictionary<SlideFormat, string>
        {
            { SlideFormat.SF_HL7, "mrxs" }, { SlideFormat.SF_DICOM, "dicom" }, { SlideFormat.SF_ISyntax, "isyntax" },
            { SlideFormat.SF_NanoZoomer, "hamamatsu" }, { SlideFormat.SF_Aperio, "aperio" }, { SlideFormat.SF_OME_TIFF, "ome-tiff" },
            { SlideFormat.SF_ROCHE_TIFF, "roche tiff" }, { SlideFormat.SF_JPG, "image" }
        };

        private readonly SlideConverterManaged.FormatChecker m_FormatChecker = new SlideConverterManaged.FormatChecker();
        /// <summary>
        /// Every search worker is added here, so CancelRecursiveSearch can ask all of them to stop.
        /// </summary>
        private readonly List<BackgroundWorker> m_listBackgroundWorkers = new List<BackgroundWorker>();
        /// <summary>
        /// Created in the constructor with this window's handle and disposed in OnClosed.
        /// </summary>
        private readonly Licence m_Licence;
        /// <summary>
        /// The texts of the conversion result codes (SHAREDRESOURCES holds their names).
        /// </summary>
        private readonly IStringLocalizer<SHAREDRESOURCES> m_SharedLocalizer;
        /// <summary>
        /// The output server chosen in this window; null while none is (Switches reads it).
        /// </summary>
        internal ServerConnection m_connectionSelectedOutput;
        /// <summary>
        /// Starts from the PreferredOutputFormat setting; SetOutputFormat replaces it, and
        /// btnAddSlides_Click passes it to the Switches dialog.
        /// </summary>
        private SlideFormat m_eOutputFormat;
        /// <summary>
        /// Non-null from the moment StartConversion hands a command to its worker until that worker
        /// completes. It blocks a second start, keeps the command from being removed, and tells the
        /// Switches dialog that a conversion is running.
        /// </summary>
        private Command m_cmdRunning;
        /// <summary>
        /// Checked after each conversion completes; false lets the running conversion end without
        /// starting another.
        /// </summary>
        private bool m_bStarted;

        /// <summary>
        /// The ID the next queued command gets.
        /// </summary>
        public int OrderNumber { get; private set; } = 1;

        /// <summary>
        /// The last folder chosen in the tree, saved to the LastFolder setting. DirSearchFiles
        /// measures relative display folders against its length.
        /// </summary>
        public string SelectedItemFullPath { get; private set; }

        /// <summary>
        /// An OME-TIFF directory is one slide unless several slides per directory are allowed.
        /// </summary>
        public bool SlideIsDirectory => !Properties.Settings.Default.OmeTiffMultipleSlidesInDirectories;

        public bool ExpectDedicatedMasterFiles => Properties.Settings.Default.OmeTiffExpectDedicatedMasterFiles;

        /// <summary>
        /// Needs a selected item: with none, reading Tag throws a NullReferenceException.
        /// </summary>
        private SlideFormat SelectedInputFormat => (SlideFormat)((ComboBoxItem)comboboxInputFormat.SelectedItem).Tag;

        /// <summary>
        /// The order matters. The controls must exist before anything touches them, the licence
        /// needs a window handle before the window is shown, and the item states are set before the
        /// SelectionChanged handler is hooked, so the preselection made by ApplyLicence starts no
        /// search.
        /// </summary>
        public MainWindow(IStringLocalizer<SHAREDRESOURCES> sharedLocalizer)
        {
            m_SharedLocalizer = sharedLocalizer;
            InitializeComponent();
            Application.Current.MainWindow = this;
            SelectedItemFullPath = Properties.Settings.Default.LastFolder;
            m_eOutputFormat = (SlideFormat)Properties.Settings.Default.PreferredOutputFormat;
            m_Licence = new Licence(new WindowInteropHelper(this).EnsureHandle(), App.AppOptions?.Silent == true);
            ApplyLicence();
            comboboxInputFormat.SelectionChanged += (sender, e) => SearchFolder(SelectedItemFullPath);

            foreach (string drive in Directory.GetLogicalDrives())
            {
                // One root per logical drive, each expandable through its placeholder.
                treeviewInputFolder.Items.Add(FolderItem(drive, drive));
            }

            string strLogFolder = Properties.Settings.Default.Logfolder;
            // The log files are renamed and moved to the configured folder, with the maximum age
            // in days, before the log is loaded.
            ConversionLog.Instance.ReNameLogFiles(strLogFolder);
            ConversionLog.Instance.UpdateLogFolder(strLogFolder, Properties.Settings.Default.MaxAgeOfLogFilesInDays);
            ConversionLog.Instance.Load();

            // The first search waits for Loaded and runs only when the remembered folder still
            // exists; the slide list is still empty here, so nothing is cleared first.
            Loaded += (sender, e) =>
            {
                if (Directory.Exists(SelectedItemFullPath))
                {
                    FilterInput(GetInputFormat(), SelectedItemFullPath);
                }
            };
        }

        private static string Text(RESOURCES key, params object[] arguments)
        {
            // Looks up the localized text of key, formatted with the given arguments.
            return App.ResourceLocalizer.GetString(key, arguments);
        }

        /// <summary>
        /// Builds the visual tree in code: a toolbar on top, then the folder tree, the slides of
        /// the chosen folder and the queue side by side, each list with its own bar below it.
        /// </summary>
        private void InitializeComponent()
        {
            StackPanel Bar(params UIElement[] children)
            {
                StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
                foreach (UIElement child in children)
                    panel.Children.Add(child);
                return panel;
            }

            Grid Layer(params UIElement[] children)
            {
                Grid grid = new Grid();
                foreach (UIElement child in children)
                    grid.Children.Add(child);
                return grid;
            }

            DockPanel Pane(UIElement bottom, UIElement fill)
            {
                DockPanel pane = new DockPanel();
                DockPanel.SetDock(bottom, Dock.Bottom);
                pane.Children.Add(bottom);
                pane.Children.Add(fill);
                return pane;
            }

            ComboBoxItem Format(string name, SlideFormat format, RESOURCES caption)
            {
                ComboBoxItem item = new ComboBoxItem { Name = name, Tag = format, Content = Text(caption) };
                comboboxInputFormat.Items.Add(item);
                return item;
            }

            Button Entry(RESOURCES caption, RoutedEventHandler click, object tag = null)
            {
                Button button = new Button { Content = Text(caption), Tag = tag };
                button.Click += click;
                return button;
            }

            void SelectAll(CheckBox checkBox, ListView listView)
            {
                checkBox.Click += (sender, e) =>
                {
                    if (checkBox.IsChecked == true)
                        listView.SelectAll();
                    else
                        listView.UnselectAll();
                };
            }

            Title = "Converter";
            Width = 1200;
            Height = 700;

            comboboxInputFormat = new ComboBox { SelectedValuePath = "Name" };
            inMrxs = Format("inMrxs", SlideFormat.SF_HL7, RESOURCES.labelInputFormatMrxs);
            inDicom = Format("inDicom", SlideFormat.SF_DICOM, RESOURCES.labelInputFormatDicom);
            inISyntax = Format("inISyntax", SlideFormat.SF_ISyntax, RESOURCES.labelInputFormatISyntax);
            inHamamatsu = Format("inHamamatsu", SlideFormat.SF_NanoZoomer, RESOURCES.labelInputFormatHamamatsu);
            inAperio = Format("inAperio", SlideFormat.SF_Aperio, RESOURCES.labelInputFormatAperio);
            inOmeTiff = Format("inOmeTiff", SlideFormat.SF_OME_TIFF, RESOURCES.labelInputFormatOmeTiff);
            inRocheTiff = Format("inRocheTiff", SlideFormat.SF_ROCHE_TIFF, RESOURCES.labelInputFormatRocheTiff);
            inImage = Format("inImage", SlideFormat.SF_JPG, RESOURCES.labelInputFormatImage);

            StackPanel toolbar = Bar(
                btnSource = new ToggleButton { Content = Text(RESOURCES.labelSourceLocalFolder), IsChecked = false },
                comboboxInputFormat,
                chbxInputFolderRecursive = new CheckBox { Content = Text(RESOURCES.labelInputFolderRecursive) },
                Entry(RESOURCES.labelLicence, btnLicence_Click),
                Entry(RESOURCES.labelExternalCallSettings, btnDefaultParameters_Click, Switches.SettingsSource.ExternalCallSettings),
                Entry(RESOURCES.labelServerLinkSettingsRX, btnDefaultParameters_Click, Switches.SettingsSource.ServerLinkSettingsRX),
                Entry(RESOURCES.labelServerLinkSettingsDX, btnDefaultParameters_Click, Switches.SettingsSource.ServerLinkSettingsDX));

            UIElement folders = Layer(
                treeviewInputFolder = new TreeView(),
                treeviewServerFolder = new TreeView { Visibility = Visibility.Hidden },
                msgCaseViewerInput = new TextBlock { Text = Text(RESOURCES.labelCaseViewerInput), TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Hidden });

            UIElement files = Pane(
                Bar(checkboxAllFiles = new CheckBox { Content = Text(RESOURCES.labelSelectAll), IsEnabled = false },
                    containerActionForInputSlide = Bar(switchDeleteInput = new CheckBox { Content = Text(RESOURCES.labelDeleteInputSlide), IsEnabled = false }),
                    Entry(RESOURCES.labelAddSlides, btnAddSlides_Click)),
                Layer(listviewFiles = new ListView { SelectionMode = SelectionMode.Extended, DisplayMemberPath = nameof(SlideData.displayname) },
                    spinnerFiles = new ProgressBar { IsIndeterminate = true, Height = 16, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Hidden }));

            GridView queueView = new GridView();
            queueView.Columns.Add(new GridViewColumn { Header = "#", DisplayMemberBinding = new Binding(nameof(Command.ID)) });
            queueView.Columns.Add(new GridViewColumn { Header = Text(RESOURCES.labelColumnInput), DisplayMemberBinding = new Binding("InputSlide.displayname") });
            queueView.Columns.Add(new GridViewColumn { Header = Text(RESOURCES.labelColumnOutput), DisplayMemberBinding = new Binding(nameof(Command.OutputFile)) });
            queueView.Columns.Add(new GridViewColumn { Header = Text(RESOURCES.labelColumnStatus), DisplayMemberBinding = new Binding(nameof(Command.ProgressText)) });
            UIElement queue = Pane(
                Bar(checkboxAllSelected = new CheckBox { Content = Text(RESOURCES.labelSelectAll), IsEnabled = false },
                    Entry(RESOURCES.labelEditCommand, btnEditCommand_Click),
                    Entry(RESOURCES.labelRemoveCommands, btnRemoveCommands_Click),
                    btnStart = new ToggleButton { Content = Text(RESOURCES.labelStartQueue) }),
                listFilesSelected = new ListView { View = queueView, SelectionMode = SelectionMode.Extended });

            Grid columns = Layer(folders, files, queue);
            for (int i = 0; i < 3; i++)
            {
                columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(i == 2 ? 2 : 1, GridUnitType.Star) });
                Grid.SetColumn(columns.Children[i], i);
            }

            DockPanel rootPanel = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            rootPanel.Children.Add(toolbar);
            rootPanel.Children.Add(columns);
            Content = rootPanel;

            treeviewInputFolder.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(treeviewInputFolder_Expanded));
            treeviewInputFolder.SelectedItemChanged += treeviewInputFolder_SelectedItemChanged;
            btnSource.Click += btnSource_Click;
            chbxInputFolderRecursive.Checked += chbxInputFolderRecursive_Checked;
            chbxInputFolderRecursive.Unchecked += chbxInputFolderRecursive_Unchecked;
            listviewFiles.SelectionChanged += (sender, e) => InitSelectAll();
            SelectAll(checkboxAllFiles, listviewFiles);
            SelectAll(checkboxAllSelected, listFilesSelected);
            listFilesSelected.SelectionChanged += (sender, e) =>
            {
                if (listFilesSelected.SelectedItem is Command cmd)
                    RefreshSwitchDelete(cmd);
            };
            btnStart.Click += btnStart_Click;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Searches are cancelled before the settings, which include LastFolder, are saved and
            // the native helpers are disposed.
            CancelRecursiveSearch();
            Properties.Settings.Default.Save();
            m_FormatChecker.Dispose();
            m_Licence.Dispose();
            base.OnClosed(e);
        }

        #region licence
        /// <summary>
        /// Enables (and preselects) the input formats the licence allows.
        /// </summary>
        private void ApplyLicence()
        {
            // Called again after reactivation, so each format item follows the current licence.
            m_Licence.setInMrxs(inMrxs);
            m_Licence.setInDicom(inDicom);
            m_Licence.setInISyntax(inISyntax);
            m_Licence.setInHamamatsu(inHamamatsu);
            m_Licence.setInAperio(inAperio);
            m_Licence.setInOmeTiff(inOmeTiff);
            m_Licence.setInRocheTiff(inRocheTiff);
            m_Licence.setInImage(inImage);
        }

        private void btnLicence_Click(object sender, RoutedEventArgs e)
        {
            // The activation text, the licensed features and the reactivation question form one
            // message; only Yes reactivates the licence and reapplies it to the format items.
            m_Licence.ActivationInfo(out string strActivationInfo);
            string strMessage = strActivationInfo + "\n\n" + m_Licence.licencedFeatures() + "\n\n" + Text(RESOURCES.labelLicenceReactivate);
            if (MessageBox.Show(this, strMessage, Title, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                m_Licence.Reactivate();
                ApplyLicence();
            }
        }

        /// <summary>
        /// Null when the licence allows the conversion of cmd, else the text saying why not.
        /// </summary>
        private string CheckLicence(Command cmd)
        {
            // An inactive licence refuses every conversion, and the reason given is the activation
            // text itself.
            if (m_Licence.ActivationInfo(out string strActivationInfo) == Licence.ActivationState.NotActivated)
            {
                return strActivationInfo;
            }
            bool bToMrxs = cmd.OutputFormat == SlideFormat.SF_HL7;
            // MRXS input may go to several outputs, each with its own flag; every other input is
            // licensed only to MRXS. An Aperio slide with DICOM output, for example, gives false
            // here.
            bool bLicensed = cmd.InputFormat switch
            {
                SlideFormat.SF_HL7 => cmd.OutputFormat switch
                {
                    SlideFormat.SF_HL7 => m_Licence.MrxsToMrxs,
                    SlideFormat.SF_DICOM => m_Licence.MrxsToDicom,
                    SlideFormat.SF_ROCHE_TIFF => m_Licence.MrxsToRocheTiff,
                    SlideFormat.SF_Aperio => m_Licence.MrxsToAperioTiff,
                    SlideFormat.TDH_SLIDEFORMAT_TILEDTIFF => m_Licence.MrxsToTiledTiff,
                    SlideFormat.SF_XML => m_Licence.MrxsToAnnotationXML,
                    _ => false
                },
                SlideFormat.SF_DICOM => bToMrxs && m_Licence.DicomToMrxs,
                SlideFormat.SF_ISyntax => bToMrxs && m_Licence.ISyntaxToMrxs,
                SlideFormat.SF_Aperio => bToMrxs && m_Licence.AperioToMrxs,
                SlideFormat.SF_NanoZoomer or SlideFormat.SF_NDPIS or SlideFormat.SF_VMS or SlideFormat.SF_VMU => bToMrxs && m_Licence.HamamatsuToMrxs,
                SlideFormat.SF_OME_TIFF => bToMrxs && m_Licence.OmeTiffToMrxs,
                SlideFormat.SF_ROCHE_TIFF => bToMrxs && m_Licence.RocheTiffToMrxs,
                SlideFormat.SF_TIFF or SlideFormat.SF_TIFF_SIMPLE => bToMrxs && m_Licence.TiffToMrxs,
                SlideFormat.SF_JPG or SlideFormat.SF_PNG or SlideFormat.SF_BMP or SlideFormat.SF_JP2 or SlideFormat.SF_JP2T or SlideFormat.SF_JPEG_XR => bToMrxs && m_Licence.ImageToMrxs,
                _ => false
            };
            // Three more conditions apply on top: server input, server output and local MRXS
            // output each need their own flag. A DICOM slide converted to a local MRXS file needs
            // both DicomToMrxs and ConvertToLocalMrxs.
            bLicensed = bLicensed
                && (cmd.InputType != FileType.FT_CC_SERVER || m_Licence.ConvertFromCaseManager)
                && (cmd.OutputType != FileType.FT_CC_SERVER || m_Licence.ConvertToCaseManager)
                && (!bToMrxs || cmd.OutputType != FileType.FT_LOCAL || m_Licence.ConvertToLocalMrxs);
            return bLicensed ? null : Text(RESOURCES.labelLicHandlingNotLicensed);
        }
        #endregion

        #region folder browsing
        private static TreeViewItem FolderItem(string strPath, string strHeader)
        {
            // The Tag holds the full path, and the Header holds the drive or the folder's own
            // name.
            TreeViewItem item = new TreeViewItem { Header = strHeader, Tag = strPath };
            // a placeholder, so that the folder can be expanded; its subfolders are read then
            item.Items.Add(string.Empty);
            return item;
        }

        private void treeviewInputFolder_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up from nested items, so OriginalSource, not sender, is the item
            // that was opened.
            TreeViewItem item = (TreeViewItem)e.OriginalSource;
            // A single child that is not a TreeViewItem is the placeholder, meaning the folder is
            // not read yet; once read, the children are TreeViewItems, so expanding again reads
            // nothing.
            if (item.Items.Count == 1 && !(item.Items[0] is TreeViewItem))
            {
                item.Items.Clear();
                // An unreadable folder stays empty. The placeholder is already gone, so it is not
                // read again.
                try
                {
                    foreach (string strFolder in Directory.GetDirectories((string)item.Tag))
                    {
                        item.Items.Add(FolderItem(strFolder, System.IO.Path.GetFileName(strFolder)));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void treeviewInputFolder_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is TreeViewItem item)
            {
                // Saved at once, and read back as the start folder the next time the window opens.
                SelectedItemFullPath = (string)item.Tag;
                Properties.Settings.Default.LastFolder = SelectedItemFullPath;
                SearchFolder(SelectedItemFullPath);
            }
        }

        /// <summary>
        /// Leaves the input handed over by the case viewer and browses local folders again.
        /// </summary>
        private void btnSource_Click(object sender, RoutedEventArgs e)
        {
            // Resets the button to two-state unchecked, shows the folder tree and every format
            // item again, and searches the current folder.
            btnSource.IsThreeState = false;
            btnSource.IsChecked = false;
            treeviewInputFolder.Visibility = Visibility.Visible;
            msgCaseViewerInput.Visibility = Visibility.Hidden;
            containerActionForInputSlide.Visibility = Visibility.Visible;
            foreach (ComboBoxItem item in comboboxInputFormat.Items)
            {
                item.Visibility = Visibility.Visible;
            }
            SearchFolder(SelectedItemFullPath);
        }

        private void SearchFolder(string strFolder)
        {
            // The list is cleared and the running searches are asked to stop before a new worker
            // starts.
            ClearListView();
            CancelRecursiveSearch();
            FilterInput(GetInputFormat(), strFolder);
        }

        /// <summary>
        /// The format name the search (DirSearchFilesNormal) knows the chosen input format by.
        /// </summary>
        private string GetInputFormat()
        {
            return ms_SearchFormats[SelectedInputFormat];
        }

        /// <summary>
        /// Searches the folder on a background worker; its result replaces the list of slides.
        /// </summary>
        private void FilterInput(string format, string folder)
        {
            // Only the four other format strings have their own list; "ome-tiff", "roche tiff" and
            // any unknown string use tiff_ext.
            string[] extensions = format switch
            {
                "mrxs" => mrxs_ext,
                "dicom" => dicom_ext,
                "isyntax" => isyntax_ext,
                "hamamatsu" => hamamatsu_ext,
                "aperio" => aperio_ext,
                "image" => image_ext,
                _ => tiff_ext
            };
            // Read here on the UI thread, since the worker cannot touch controls.
            bool bRecursive = chbxInputFolderRecursive.IsChecked == true;
            BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += backgroundWorkerFile_DoWork;
            worker.RunWorkerCompleted += backgroundWorkerFile_RunWorkerCompleted;
            m_listBackgroundWorkers.Add(worker);
            // A flat search shows no spinner; only a recursive one hides the list behind it.
            if (bRecursive)
            {
                spinnerFiles.Visibility = Visibility.Visible;
                listviewFiles.Visibility = Visibility.Hidden;
            }
            // RunWorkerAsync takes one argument, so folder, extensions, format and the recursion
            // flag are packed into one array, and a null folder becomes an empty string.
            worker.RunWorkerAsync(new object[] { folder ?? string.Empty, extensions, format, bRecursive });
        }

        /// <summary>
        /// The names (not the full paths) of the files in path with one of the extensions.
        /// </summary>
        private List<string> getFiles(string path, string[] extensions)
        {
            // Only the top level of path is listed. Example: "Slide.MRXS" has extension ".mrxs"
            // after lowercasing, matches mrxs_ext, and is returned as "Slide.MRXS".
            return Directory.GetFiles(path)
                .Where(file => extensions.Contains(System.IO.Path.GetExtension(file).ToLowerInvariant()))
                .Select(file => System.IO.Path.GetFileName(file))
                .ToList();
        }

        /// <summary>
        /// DirSearchFilesNormal for path and every folder below it; the slides of a subfolder
        /// show their folder relative to the chosen one. Never null.
        /// </summary>
        private List<SlideData> DirSearchFiles(string path, string format, string[] extensions, BackgroundWorker worker, DoWorkEventArgs e)
        {
            List<SlideData> list = DirSearchFilesNormal(path, format, extensions, worker, e);
            // With SelectedItemFullPath "C:\Data" and path "C:\Data\A\B", the relative folder is
            // "A\B" and "s.mrxs" is shown as "A\B\s.mrxs". For the chosen folder itself the
            // relative folder is empty, so the name stays unchanged.
            string strRelativeFolder = path.Length > SelectedItemFullPath.Length ? path.Substring(SelectedItemFullPath.Length).TrimStart('\\', '/') : string.Empty;
            foreach (SlideData d in list)
            {
                d.path = System.IO.Path.Combine(path, d.name);
                d.displayname = System.IO.Path.Combine(strRelativeFolder, d.displayname);
            }
            try
            {
                // Depth first: the slides of a folder come before those of its subfolders.
                // Cancellation is checked between subfolders, and an unreadable folder ends only
                // its own descent while the slides found so far are kept.
                foreach (string strFolder in Directory.GetDirectories(path))
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    list.AddRange(DirSearchFiles(strFolder, format, extensions, worker, e));
                }
            }
            catch (Exception)
            {
            }
            return list;
        }

        public void CancelRecursiveSearch()
        {
            foreach (BackgroundWorker worker in m_listBackgroundWorkers)
            {
                // Only requests cancellation; each worker stops when it next checks
                // CancellationPending.
                worker.CancelAsync();
            }
        }

        public void ClearListView()
        {
            listviewFiles.Items.Clear();
            InitSelectAll();
        }

        /// <summary>
        /// Brings the "select all" box of the slide list in line with the list.
        /// </summary>
        public void InitSelectAll()
        {
            // With three slides and all three selected, the box is enabled and checked; with an
            // empty list it is disabled and unchecked.
            checkboxAllFiles.IsEnabled = listviewFiles.Items.Count > 0;
            checkboxAllFiles.IsChecked = listviewFiles.Items.Count > 0 && listviewFiles.SelectedItems.Count == listviewFiles.Items.Count;
        }

        /// <summary>
        /// The output format preselected when slides are added.
        /// </summary>
        public void SetOutputFormat(SlideFormat format)
        {
            m_eOutputFormat = format;
        }

        public static void ReplaceInvalidCharacters(ref string fileName)
        {
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                // Every character Windows forbids in file names becomes an underscore: "a:b?.mrxs"
                // becomes "a_b_.mrxs".
                fileName = fileName.Replace(c, '_');
            }
        }
        #endregion

        #region switches dialog
        /// <summary>
        /// Adds the chosen slides to the queue; the dialog creates their commands.
        /// </summary>
        private void btnAddSlides_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens only when at least one slide is selected. When it is confirmed, the
            // queue is started as well, because HandleAutomaticStart switches the queue on.
            List<SlideData> slides = listviewFiles.SelectedItems.OfType<SlideData>().ToList();
            if (slides.Count > 0 && new Switches(this, Switches.SettingsSource.ManualSettings, SelectedInputFormat, m_eOutputFormat,
                null, slides, false, m_cmdRunning != null, m_Licence, m_connectionSelectedOutput).ShowDialog() == true)
            {
                HandleAutomaticStart();
            }
        }

        private void btnEditCommand_Click(object sender, RoutedEventArgs e)
        {
            if (listFilesSelected.SelectedItem is Command cmd && new Switches(this, Switches.SettingsSource.Command, cmd.InputFormat, cmd.OutputFormat,
                cmd, null, true, m_cmdRunning != null, m_Licence, m_connectionSelectedOutput).ShowDialog() == true)
            {
                // Command raises no change events, so the list is redrawn to show the edited
                // values, and the saved queue is updated.
                listFilesSelected.Items.Refresh();
                RefreshSwitchDelete(cmd);
                QueueDocument.Instance.Save();
            }
        }

        /// <summary>
        /// Edits the default parameters of external calls (for the chosen input format) or of
        /// server links (MRXS input); the source is the Tag of the button.
        /// </summary>
        private void btnDefaultParameters_Click(object sender, RoutedEventArgs e)
        {
            // The Tag was set when the toolbar was built. External-call defaults use the selected
            // input format, and both server-link kinds use MRXS input.
            Switches.SettingsSource eSource = (Switches.SettingsSource)((Button)sender).Tag;
            Command defaults = new Command { InputFormat = eSource == Switches.SettingsSource.ExternalCallSettings ? SelectedInputFormat : SlideFormat.SF_HL7 };
            bool bLoaded = eSource == Switches.SettingsSource.ExternalCallSettings ? App.LoadParametersExternalCall(defaults)
                : eSource == Switches.SettingsSource.ServerLinkSettingsRX ? App.LoadParametersServerLinkRX(defaults)
                : App.LoadParametersServerLinkDX(defaults);
            // The dialog opens only when the matching App loader reports success.
            if (bLoaded)
            {
                new Switches(this, eSource, defaults.InputFormat, defaults.OutputFormat, null, null, false, m_cmdRunning != null, m_Licence, m_connectionSelectedOutput).ShowDialog();
            }
        }
        #endregion

        #region queue
        public void LoadQueue()
        {
            foreach (Command cmd in QueueDocument.Instance.Load())
            {
                // a conversion that was running when the program ended is queued again
                if (cmd.Status == ConvertStatus.InProgress || cmd.Status == ConvertStatus.Stopping)
                {
                    cmd.Status = ConvertStatus.Queued;
                }
                cmd.ProgressText = App.returnStatusText(cmd.Status);
                listFilesSelected.Items.Add(cmd);
                // IDs 3 and 7 leave OrderNumber at 8, unless it was already higher.
                OrderNumber = Math.Max(OrderNumber, cmd.ID + 1);
            }
            checkboxAllSelected.IsEnabled = listFilesSelected.Items.Count > 0;
        }

        /// <summary>
        /// Queues a new command (from an external call or the Switches dialog) and saves the queue.
        /// </summary>
        public void AddExternalCommand(Command cmd)
        {
            listFilesSelected.Items.Add(cmd);
            // With OrderNumber 5, a command with ID 5 moves it to 6, and one with ID 9 moves it to
            // 10.
            OrderNumber = Math.Max(OrderNumber, cmd.ID) + 1;
            checkboxAllSelected.IsEnabled = true;
            QueueDocument.Instance.Save();
        }

        public void RefreshSwitchDelete(Command cmd)
        {
            // Only the action for successful conversions is shown; the warning and failure actions
            // have no box.
            switchDeleteInput.IsChecked = cmd.swActionForInputSlideOfFinishedConversions == (int)SourcePostConversionAction.Delete;
        }

        /// <summary>
        /// Logs in to the slide servers cmd reads from or writes to. servers holds the (server,
        /// user, secure) already tried in this call: those are only looked up in the pool again.
        /// </summary>
        public void AttachServers(Command cmd, List<Tuple<string, string, bool>> servers)
        {
            if (cmd.InputType == FileType.FT_CC_SERVER && cmd.InputSlide != null)
            {
                // The connection data of a server input are copied from the slide once and reused
                // afterwards.
                cmd.InputConnection ??= new ServerConnection { server = cmd.InputSlide.servername, username = cmd.InputSlide.username,
                    password = cmd.InputSlide.password, secure = cmd.InputSlide.secureconnection, utilization = cmd.InputSlide.utilization };
                AttachServer(cmd.InputConnection, servers);
            }
            if (cmd.OutputType == FileType.FT_CC_SERVER && cmd.OutputConnection != null)
            {
                AttachServer(cmd.OutputConnection, servers);
            }
            // The status is brought up to date, but the queue is not saved here.
            UpdateQueuePostConnection(cmd, false);
        }

        private static void AttachServer(ServerConnection connection, List<Tuple<string, string, bool>> servers)
        {
            // The key leaves out utilization. A second connection to the same server, user and
            // security, but with another utilization, is therefore only looked up in the pool,
            // never logged in.
            Tuple<string, string, bool> server = Tuple.Create(connection.server, connection.username, connection.secure);
            if (servers.Contains(server))
            {
                // Already tried in this call: the pool lookup gives the existing connection or
                // null, so a failed login is not repeated.
                connection.client = ConnectionPoolSingleton.Instance.GetConnection(connection.server, connection.username, connection.secure, connection.utilization);
            }
            else
            {
                servers.Add(server);
                connection.client = ConnectionPoolSingleton.Instance.Login(connection.server, connection.username, connection.password, connection.secure, connection.utilization, null);
            }
        }

        /// <summary>
        /// A waiting command is Queued when every server it needs is connected, else NotConnected.
        /// </summary>
        public void UpdateQueuePostConnection(Command cmd, bool bSaveQueue)
        {
            bool IsConnected(string server, bool secure, int utilization)
            {
                // Ignores the user name: any pooled connection to the same server, security and
                // utilization counts.
                return ConnectionPoolSingleton.Instance.GetConnectionList().Any(c => c.ServerNameEntered == server && c.Secure == secure && c.Utilization == utilization);
            }

            // Only waiting commands change; a running or finished one keeps its status.
            if (cmd.Status == ConvertStatus.Queued || cmd.Status == ConvertStatus.NotConnected)
            {
                // Local input and local output need no server. A server output is checked through
                // OutputConnection when set, otherwise through OutputServerFolder, and counts as
                // not connected when both are null.
                bool bConnected = (cmd.InputType != FileType.FT_CC_SERVER
                        || IsConnected(cmd.InputSlide.servername, cmd.InputSlide.secureconnection, cmd.InputSlide.utilization))
                    && (cmd.OutputType != FileType.FT_CC_SERVER || (cmd.OutputConnection != null
                        ? IsConnected(cmd.OutputConnection.server, cmd.OutputConnection.secure, cmd.OutputConnection.utilization)
                        : cmd.OutputServerFolder != null && IsConnected(cmd.OutputServerFolder.servername, cmd.OutputServerFolder.secureconnection, cmd.OutputServerFolder.utilization)));
                SetStatus(cmd, bConnected ? ConvertStatus.Queued : ConvertStatus.NotConnected);
            }
            if (bSaveQueue)
            {
                QueueDocument.Instance.Save();
            }
        }

        private void btnRemoveCommands_Click(object sender, RoutedEventArgs e)
        {
            // The running command is kept even if selected, so a conversion in progress never
            // loses its queue entry.
            foreach (Command cmd in listFilesSelected.SelectedItems.OfType<Command>().Where(c => c != m_cmdRunning).ToList())
            {
                listFilesSelected.Items.Remove(cmd);
            }
            checkboxAllSelected.IsEnabled = listFilesSelected.Items.Count > 0;
            QueueDocument.Instance.Save();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (btnStart.IsChecked == true)
            {
                HandleAutomaticStart();
            }
            else
            {
                // the running conversion ends, no further one is started
                SetToStarted(false);
            }
        }

        public void SetToStarted(bool started)
        {
            m_bStarted = started;
            btnStart.IsChecked = started;
        }

        /// <summary>
        /// Converts the queued commands one after the other, in queue order, unless one is running.
        /// </summary>
        public void HandleAutomaticStart()
        {
            // The queue is marked started even while a conversion runs, so its completion
            // continues with the next command.
            SetToStarted(true);
            if (m_cmdRunning != null)
            {
                // the running conversion goes on with the next one when it ends
                return;
            }
            Command cmd;
            // A command refused by the licence leaves the Queued state, so the loop moves on to
            // the next Queued one instead of repeating it.
            while (m_bStarted && (cmd = listFilesSelected.Items.OfType<Command>().FirstOrDefault(c => c.Status == ConvertStatus.Queued)) != null)
            {
                if (StartConversion(cmd))
                {
                    return;
                }
            }
            // No Queued command was left, or the queue was stopped, so the Start button is
            // released.
            SetToStarted(false);
        }

        private void SetStatus(Command cmd, ConvertStatus status)
        {
            // The text is set with the status, and the list is redrawn because Command raises no
            // change events.
            cmd.Status = status;
            cmd.ProgressText = App.returnStatusText(status);
            listFilesSelected.Items.Refresh();
        }

        /// <summary>
        /// Starts the conversion of cmd on a background worker and answers true; a conversion the
        /// licence does not allow ends at once in Error and the answer is false.
        /// </summary>
        private bool StartConversion(Command cmd)
        {
            cmd.errormessage = null;
            cmd.convertlog.Clear();
            cmd.conversionStartGross = DateTime.Now;
            // Reset, so that a run the licence stops records no net times from an earlier run.
            cmd.conversionStartNet = cmd.conversionEndNet = default;
            string strLicenceError = CheckLicence(cmd);
            if (strLicenceError != null)
            {
                cmd.errormessage = strLicenceError;
                EndConversion(cmd, ConvertStatus.Error, false);
                return false;
            }

            // Set before the worker starts, so nothing can start a second conversion meanwhile.
            m_cmdRunning = cmd;
            SetStatus(cmd, ConvertStatus.InProgress);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                cmd.conversionStartNet = DateTime.Now;
                // A new engine for every conversion, running on a worker thread; the engine gets
                // only the paths and formats as ints, not the sw* switches.
                e.Result = new SlideConverter2.wrapper.SlideConverterEngine().Convert(cmd.InputSlide.path, (int)cmd.InputFormat, cmd.OutputFile, (int)cmd.OutputFormat);
                cmd.conversionEndNet = DateTime.Now;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // The completion handler runs on the UI thread, so it may update the list and
                // start the next conversion.
                m_cmdRunning = null;
                // When the engine threw, the exception's HResult takes the place of a returned
                // code.
                int nResult = e.Error == null ? (int)e.Result : e.Error.HResult;
                // Masking keeps the low 32 bits as an unsigned number: -1 becomes 4294967295.
                cmd.ConversionHResult = nResult & 0xFFFFFFFFL;
                if (nResult != 0)
                {
                    // An exception supplies its own message; otherwise the code is looked up as a
                    // ConversionResultID name and formatted with its number.
                    cmd.errormessage = e.Error?.Message ?? Text(RESOURCES.labelConversionResult, m_SharedLocalizer[((ConversionResultID)cmd.ConversionHResult).ToString()], cmd.ConversionHResult);
                }
                // The sign of the result decides: 0 is Finished, a positive value is Warning, and
                // a negative value is Error.
                EndConversion(cmd, nResult == 0 ? ConvertStatus.Finished : nResult > 0 ? ConvertStatus.Warning : ConvertStatus.Error, true);
                // Unchecking Start during a run lets this conversion finish but starts no other.
                if (m_bStarted)
                {
                    HandleAutomaticStart();
                }
            };
            worker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Sets the final state of cmd, logs the conversion, applies the command's action for its
        /// input slide (when the engine ran) and saves the queue.
        /// </summary>
        private void EndConversion(Command cmd, ConvertStatus status, bool bHandleInput)
        {
            cmd.conversionEndGross = DateTime.Now;
            // A Warning still counts as success; only Error does not.
            cmd.finishedsuccess = status != ConvertStatus.Error;
            SetStatus(cmd, status);
            ConversionLog.Instance.AddConversionLog(cmd);
            ConversionLog.Instance.Save();
            // A run refused by the licence never reached the engine, so its input slide is left
            // alone.
            if (bHandleInput)
            {
                HandleInputSlide(cmd, status);
            }
            // Saved last, so the stored queue holds the final status.
            QueueDocument.Instance.Save();
        }

        /// <summary>
        /// Deletes or moves a local input slide as its command says for the final state: all the
        /// files of an OME-TIFF time series, and the data folder beside an MRXS file.
        /// </summary>
        private void HandleInputSlide(Command cmd, ConvertStatus status)
        {
            // Error, and any status other than Finished or Warning, uses the failure settings.
            int nAction = status == ConvertStatus.Finished ? cmd.swActionForInputSlideOfFinishedConversions
                : status == ConvertStatus.Warning ? cmd.swActionForInputSlideOfWarningConversions : cmd.swActionForInputSlideOfFailedConversions;
            string strMoveFolder = status == ConvertStatus.Finished ? cmd.swFinishedMoveFolder
                : status == ConvertStatus.Warning ? cmd.swWarningMoveFolder : cmd.swFailedMoveFolder;
            bool bMove = nAction == (int)SourcePostConversionAction.Move;
            // Nothing happens for server input, for an action other than Delete or Move, or for
            // Move without a folder.
            if (cmd.InputType != FileType.FT_LOCAL || (nAction != (int)SourcePostConversionAction.Delete && !bMove) || (bMove && string.IsNullOrEmpty(strMoveFolder)))
            {
                return;
            }

            // The command's list is copied, so adding the MRXS folder does not change it.
            List<string> paths = cmd.ListInputSlideFilesToHandle?.Count > 0 ? new List<string>(cmd.ListInputSlideFilesToHandle) : new List<string> { cmd.InputSlide.path };
            if (cmd.InputFormat == SlideFormat.SF_HL7)
            {
                // An MRXS file keeps its data in a folder of the same name: "C:\S\slide.mrxs" also
                // handles "C:\S\slide".
                paths.Add(System.IO.Path.ChangeExtension(cmd.InputSlide.path, null));
            }
            try
            {
                if (bMove)
                {
                    Directory.CreateDirectory(strMoveFolder);
                }
                foreach (string strPath in paths)
                {
                    // The moved entry keeps its own name inside the move folder.
                    string strTarget = bMove ? System.IO.Path.Combine(strMoveFolder, System.IO.Path.GetFileName(strPath)) : null;
                    // Paths that no longer exist are skipped without error.
                    if (Directory.Exists(strPath))
                    {
                        if (bMove)
                            Directory.Move(strPath, strTarget);
                        else
                            Directory.Delete(strPath, true);
                    }
                    else if (File.Exists(strPath))
                    {
                        if (bMove)
                            File.Move(strPath, strTarget);
                        else
                            File.Delete(strPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failure stops the remaining paths; entries already moved or deleted
                // stay that way.
                ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
            }
        }
        #endregion
    }
}
