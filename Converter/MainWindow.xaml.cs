/*
 * Lists the slide files of a folder on a BackgroundWorker and shows them in the file list.
 * backgroundWorkerFile_DoWork unpacks a four-item argument array and hands off to DirSearchFiles
 * for a recursive search or DirSearchFilesNormal for a single folder. The resulting
 * List<SlideData> goes through e.Result to backgroundWorkerFile_RunWorkerCompleted, which fills
 * listviewFiles, removes the worker from m_listBackgroundWorkers and hides the spinner once that
 * list is empty. The recursive check box handlers clear the view, cancel the running search and
 * start a new listing of the last folder. Entries share SelectedItemFullPath and the
 * m_FormatChecker instance.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel;
using CommandLine;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using CheckBox = System.Windows.Controls.CheckBox;
using Image = System.Windows.Controls.Image;

using System.Runtime.CompilerServices;
using SlideConverterManagedInterface;
using Converter.XliffEnums;
using static Converter.XliffEnums.XliffStringLocalizerEnumExtension;
using RESOURCES = Converter.XliffEnums.RESOURCES;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Schema;

namespace Converter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Expects e.Argument to be an object[] of exactly four items: path, extension array,
        /// format name and a boxed bool. Any exception thrown here ends up in e.Error, and the
        /// completed handler then leaves the list view unchanged.
        /// </summary>
        private void backgroundWorkerFile_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the BackgroundWorker object we need it to
            // report progress and check for cancellation.
            BackgroundWorker worker = sender as BackgroundWorker;

            // The e.Argument contains our method arguments, here
            // we cast and access our method arguments.
            // The first argument we passed is the path
            object[] obj = e.Argument as object[];
            // A null first item throws here, and the run completes with an error instead of a
            // list.
            string path = obj[0].ToString(); ;
            // The second argument we passed holds the extensions of the format
            string[] extensions = obj[1] as string[];
            // The third argument we passed is the format name
            string formatName = null;
            // formatName stays null if the third item is null or is not a string. A null name
            // matches no case in DirSearchFilesNormal, so the listing comes back empty.
            if (obj[2] != null)
            {
                formatName = obj[2] as string;
            }
            // The last argument we passed is the recursive
            bool recursive = (bool)obj[3];
            // Our DirSearchFiles returns the resulting List of files
            List<SlideData> list = new List<SlideData>();
            // Checking before the search lets a cancel that was requested just after start skip
            // the scan entirely. e.Result is then never set, and the completed handler does not
            // read it because e.Cancelled is true.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            // We test the user choice to see if we want recursive or not
            if (recursive)
            {
                list = DirSearchFiles(path, formatName, extensions, worker, e);
              
            }
            else
            {
                
                list = DirSearchFilesNormal(path, formatName, extensions, worker, e);
            }
            // Read by backgroundWorkerFile_RunWorkerCompleted only when the run was neither
            // cancelled nor failed.
            e.Result = list;
        }

        /// <summary>
        /// Builds one SlideData per file of the chosen format. The format string picks a case, and
        /// each case lists candidate files, optionally probes them with m_FormatChecker, and stores
        /// each as FT_LOCAL. The stored path joins SelectedItemFullPath with the name, while
        /// probing uses the path argument.
        /// </summary>
        private List<SlideData> DirSearchFilesNormal(string path, string format, string[] extensions, BackgroundWorker worker, DoWorkEventArgs e)
        {
            List<SlideData> list = new List<SlideData>();
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
            else
            {
                try
                {
                    // There is no default case. An unknown or null format adds nothing, and the
                    // method returns an empty list.
                    switch (format)
                    {

                       
                        case "mrxs":
                        case "dicom":
                            // MRXS and DICOM slides are listed by extension alone; extensions
                            // holds the extensions of the chosen format.
                            foreach (string file in getFiles(path, extensions))
                            {
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    // Leaves only the foreach; the case's break then ends the
                                    // switch. Entries gathered so far are returned, but e.Cancel
                                    // makes the completed handler discard them.
                                    break;
                                }
                                // name and displayname are both the string exactly as getFiles
                                // returned it.
                                list.Add(new SlideData { inputtype = FileType.FT_LOCAL, name = file, displayname = file, path = System.IO.Path.Combine(SelectedItemFullPath, file) });
                            }
                            break;
                        case "isyntax":
                            // Uses the isyntax_ext field rather than the extensions parameter; the
                            // hamamatsu, aperio, roche tiff and image cases likewise use their own
                            // extension fields.
                            List <string> isyntax_files= getFiles(path, isyntax_ext);
                            try
                            {
                                foreach (string file in isyntax_files)
                                {
                                    // Unlike the mrxs/dicom case there is no break here. The loop
                                    // keeps visiting the remaining files but adds none of them
                                    // once cancellation is pending.
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                    }
                                    else
                                    {
                                        // A failure while building one entry is swallowed so that
                                        // the remaining files are still listed.
                                        try
                                        {
                                            SlideData d = new SlideData();
                                            d.inputtype = FileType.FT_LOCAL;
                                            d.name = file;
                                            d.annotationdata = null;
                                            d.displayname = file;
                                            d.path = System.IO.Path.Combine(SelectedItemFullPath, d.name);
                                            list.Add(d);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            break;
                        case "hamamatsu":
                            // Same pattern as the isyntax case, with hamamatsu_ext.
                            List<string> hamamatsu_files = getFiles(path, hamamatsu_ext);
                            try
                            {
                                foreach (string file in hamamatsu_files)
                                {
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            SlideData d = new SlideData();
                                            d.inputtype = FileType.FT_LOCAL;
                                            d.name = file;
                                            d.annotationdata = null;
                                            d.displayname = file;
                                            d.path = System.IO.Path.Combine(SelectedItemFullPath, d.name);
                                            list.Add(d);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            break;
                        case "aperio":
                            // Same pattern as the isyntax case, with aperio_ext.
                            List<string> aperio_files = getFiles(path, aperio_ext);
                            try
                            {
                                foreach (string file in aperio_files)
                                {
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            SlideData d = new SlideData();
                                            d.inputtype = FileType.FT_LOCAL;
                                            d.name = file;
                                            d.annotationdata = null;
                                            d.displayname = file;
                                            d.path = System.IO.Path.Combine(SelectedItemFullPath, d.name);
                                            list.Add(d);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            break;
                        case "roche tiff":
                            // Candidates come from tiff_ext, but a file is kept only if the
                            // checker reports it as sfTILEDTIFF.
                            List<string> files = getFiles(path, tiff_ext);
                            try
                            {
                                foreach (string file in files)
                                {
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Joined with a backslash, so with path "C:\data" and
                                            // file "a.tif" the probe opens "C:\data\a.tif". This
                                            // treats file as a name relative to path.
                                            string file_path = path + "\\" + file;
                                            // This call is repeated before every probe here and in
                                            // the image case.
                                            m_FormatChecker.FastFormatChecking(false);
                                            // If probing throws, for example on an unreadable
                                            // file, the inner catch skips only that file.
                                            if (m_FormatChecker.GetTiffFormat(file_path) == SlideFormat.sfTILEDTIFF)
                                            {
                                                SlideData d = new SlideData();
                                                d.inputtype = FileType.FT_LOCAL;
                                                d.name = file;
                                                d.displayname = file;
                                                d.path = System.IO.Path.Combine(SelectedItemFullPath, d.name);
                                                list.Add(d);
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            break;
                        // Instead of filtering file names, this case asks the checker for the
                        // master files of every OME-TIFF slide in the directory at once.
                        // ExpectDedicatedMasterFiles is passed through unchanged.
                        case "ome-tiff":
                            try
                            {
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                }
                                else
                                {
                                    try
                                    {
                                        object filesToConvert;

                                        m_FormatChecker.GetMasterFilesOfSlidesInDirectory(path, SlideFormat.sfOMETIFF, ExpectDedicatedMasterFiles, out filesToConvert);

                                        // Anything other than an object[,] becomes null here, and
                                        // the case then adds nothing.
                                        object[,] filesToConvertArray = filesToConvert as object[,];

                                        if (filesToConvertArray != null)
                                        {
                                            // The array is read as two rows: row 0 holds the slide
                                            // index and row 1 the file path. For three slides
                                            // Length is 6, so i runs from 0 to 2. If an entry is
                                            // not a boxed int, or if its path is null so that
                                            // Path.Combine throws, the catch ends the whole loop,
                                            // and only the entries already added remain.
                                            for (int i = 0; i < filesToConvertArray.Length / 2; i++)
                                            {
                                                int nSlideIndex = (int)filesToConvertArray[0, i];
                                                string strFilePath = filesToConvertArray[1, i] as string;

                                                SlideData d;
                                                {
                                                    d = new SlideData();
                                                    d.inputtype = FileType.FT_LOCAL;
                                                    d.name = strFilePath;
                                                    // The visible label is a localized
                                                    // labelTimeSeriesPostfix string built from the path
                                                    // and the slide index. The index itself is also kept
                                                    // in time_series_index.
                                                    d.displayname = Converter.XliffEnums.XliffStringLocalizerEnumExtension.GetString(App.ResourceLocalizer, RESOURCES.labelTimeSeriesPostfix, strFilePath, nSlideIndex);
                                                    d.time_series_index = nSlideIndex;
                                                }
                                                // If the checker returned a rooted path,
                                                // Path.Combine returns it unchanged. A relative path
                                                // is joined to SelectedItemFullPath.
                                                d.path = System.IO.Path.Combine(SelectedItemFullPath, d.name);
                                                list.Add(d);
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            catch
                            {
                            }
                            break;
                        case "image":
                            // Keeps generic TIFF, pyramidal generic TIFF and plain image files.
                            // Any other result, such as sfTILEDTIFF, which the roche tiff case
                            // takes, is dropped.
                            List<string> image_files = getFiles(path, image_ext);
                            try
                            {
                                foreach (string file in image_files)
                                {
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            string file_path = path + "\\" + file;
                                            m_FormatChecker.FastFormatChecking(false);
                                            SlideFormat format_value = m_FormatChecker.GetTiffFormat(file_path);
                                            if (format_value== SlideFormat.sfGENERIC_TIFF || format_value== SlideFormat.sfPYRAMIDAL_GENERIC_TIFF)
                                            {
                                                SlideData d = new SlideData();
                                                d.inputtype = FileType.FT_LOCAL;
                                                d.name = file;
                                                d.displayname = file;

                                                d.path = System.IO.Path.Combine(SelectedItemFullPath, d.name);
                                                list.Add(d);
                                            }
                                            else if (format_value== SlideFormat.sfIMAGE )
                                            {
                                                SlideData d = new SlideData();
                                                d.inputtype = FileType.FT_LOCAL;
                                                d.name = file;
                                                d.displayname = file;
                                                d.path = System.IO.Path.Combine(SelectedItemFullPath, d.name);
                                                list.Add(d);
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            break;
                    }
                }
                catch
                {
                }
            }
            // Whatever was collected before a cancel or a swallowed exception is returned. This
            // may be an empty list, but it is never null.
            return list;
        }

        /// <summary>
        /// Called once for each finished worker. The list view is replaced only on a clean run, and
        /// only while msgCaseViewerInput is not visible.
        /// </summary>
        private void backgroundWorkerFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // The flags are tested before e.Result is read, because BackgroundWorker throws from
            // Result when the run was cancelled or raised an error.
            if (!e.Cancelled && e.Error == null && msgCaseViewerInput.Visibility != Visibility.Visible)
            {
                List<SlideData> list = (List<SlideData>)e.Result;
                // If the run was successful, Set the UI accordingly
                try
                {
                    // Clearing first replaces the previous listing rather than appending to it.
                    // InitSelectAll runs only after every item has been added.
                    listviewFiles.Items.Clear();
                    foreach (SlideData item in list)
                    {
                        listviewFiles.Items.Add(item);
                    }
                    InitSelectAll();
                }
                catch (Exception)
                {
                }
            }
            // Every worker removes itself whatever the outcome, so the count reaches zero only
            // after all running searches have ended. Removing a worker that is not in the list has
            // no effect.
            m_listBackgroundWorkers.Remove(worker);
            if (m_listBackgroundWorkers.Count == 0)
            {
                // The UI update is queued on the dispatcher at Normal priority, so it runs after
                // this handler has returned.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        spinnerFiles.Visibility = Visibility.Hidden;
                        listviewFiles.Visibility = Visibility.Visible;
                        // While the server folder tree is shown, the local list is emptied again.
                        // Results that arrive during that time therefore do not stay visible.
                        if (treeviewServerFolder.Visibility == Visibility.Visible)
                        {
                            ClearListView();
                        }
                    }));    
            }
            
        }


        /// <summary>
        /// The cancel comes before FilterInput, so the running search is asked to stop before a
        /// listing with the new recursive setting starts. The cancelled run's results are then
        /// dropped by the completed handler.
        /// </summary>
        private void chbxInputFolderRecursive_Checked(object sender, RoutedEventArgs e)
        {
            ClearListView();
            CancelRecursiveSearch();
            FilterInput(GetInputFormat(), Properties.Settings.Default.LastFolder.ToString());
        }

        /// <summary>
        /// Also hides the spinner at once. Otherwise it would stay visible until every cancelled
        /// worker had reported completion.
        /// </summary>
        private void chbxInputFolderRecursive_Unchecked(object sender, RoutedEventArgs e)
        {
            spinnerFiles.Visibility = Visibility.Hidden;
            ClearListView();
            CancelRecursiveSearch();
            FilterInput(GetInputFormat(), Properties.Settings.Default.LastFolder.ToString());
        }


    }
}
