/*
 * Uploads DICOM instances one at a time to a DICOMweb STOW-RS endpoint. Each Write call serialises
 * the dataset into a temporary file, posts it to Uri plus "/studies" as a multipart/related body,
 * and blocks until that upload ends. Results go into static bags of accepted UIDs, retrieve URLs
 * and failed UIDs. Any error is kept in the static LastException, which later Write calls rethrow.
 * These bags, the byte counters, the callback, the thread limit and the current study UID are all
 * static, so every instance shares them. While a file is sent, a background task polls the stream
 * position and reports cumulative progress through the callback.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http.Headers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Linq;
using _fenlaVik.Interfaces;
using System.Linq;
using System.Threading;
namespace _fenlaVik
{
    public class DicomHttpTarget : ITarget
    {
        #region Properties
        /// <summary>
        /// The full constructor strips trailing separators, because Write appends "/studies"
        /// directly.
        /// </summary>
        public string Uri { get; set; }
        public string Username { get; }
        public string Password { get; }

        /// <summary>
        /// Write sets this to true when it is called with imageIndex -2. It is passed to every
        /// progress callback and reset to false by CleanStaticMembers.
        /// </summary>
        public static bool ConversionEnded { get; internal set; } = false;

        /// <summary>
        /// Performs harsh stop, deletes all sending data, collected till moment. Not the same as Stop and Resume functionality
        /// </summary>
        public bool PerformHardStop { get; set; }

        /// <summary>
        ///  Holds all SOP instance UIDs, which had been successfully uploaded 
        /// </summary>
        static public ConcurrentBag<String> SuccessfullySentSOPInstanceUIDs { get; set; } = new ConcurrentBag<String>();

        /// <summary>
        ///  Holds all SOP instance URLs, which had been successfully uploaded 
        /// </summary>
        static public ConcurrentBag<string> SuccessfullySentSOPInstanceURLs { get; set; } = new ConcurrentBag<string>();

        /// <summary>
        ///  Holds all SOP instance UIDs, which failed to upload 
        /// </summary>
        static public ConcurrentBag<string> FailedtoSendSOPInstanceUIDs { get; set; } = new ConcurrentBag<string>();

        /// <summary>
        /// Applied to each HttpClient that UploadFile creates, so it limits one upload rather than
        /// the whole study.
        /// </summary>
        static public int TimeOutInSeconds { get; set; } = 100;

        public bool OmitBOT { get; set; }

        public bool UseExtendedOffsetTable { get; set; }

        private static ConcurrentBag<String> m_TempFilePaths = new ConcurrentBag<string>();

        private static int MaxThreadNumber = 3;

        /// <summary>
        /// Holds the most recent upload or write error. Once it is set, every Write rethrows it
        /// before doing any work, until a Write arrives for a different study UID, which clears it.
        /// </summary>
        public static Exception LastException = null;

        /// <summary>
        /// Reads and writes a static field, so setting this on one instance changes the value seen
        /// by all instances.
        /// </summary>
        public int SendingThreadLimit
        {
            get
            {
                return MaxThreadNumber;
            }
            set
            {
                MaxThreadNumber = value;
            }
        } 
        #endregion

        public DicomHttpTarget(bool UseExtendedOffsetTable)
        {
            this.UseExtendedOffsetTable = UseExtendedOffsetTable;
        }

        public DicomHttpTarget(string Uri, string Username, string Password, int SendingThreadLimit, bool bPerformHardStop, bool OmitBOT, bool bUseExtendedOffsetTable,
            NetworkSendingProgressCallbackType delegateSendingProgressCallback) : this(bUseExtendedOffsetTable)
        {
            this.Uri = Uri;
            if (this.Uri.EndsWith("/"))
            {
                this.Uri = this.Uri.TrimEnd('/');
            }
            if (this.Uri.EndsWith("\\"))
            {
                this.Uri = this.Uri.TrimEnd('\\');
            }
            this.Username = Username;
            this.Password = Password;
            this.OmitBOT = OmitBOT;
            this.PerformHardStop = bPerformHardStop;
            MaxThreadNumber = SendingThreadLimit;
            if (null != delegateSendingProgressCallback)
            {
                ms_SendingProgressCallback = delegateSendingProgressCallback;
            }
        }

        /// <summary>
        /// Compared on each Write to detect a change of study, which resets all shared result
        /// state.
        /// </summary>
        private static String CurrentStudyUID;

        /// <summary>
        /// Returns a snapshot, so later uploads do not change the returned array.
        /// </summary>
        public String[] GetSuccessfullySentSOPInstanceUIDs()
        {
            return SuccessfullySentSOPInstanceUIDs.ToArray<string>();
        }

        /// <summary>
        /// The source is never replaced after Cancel, so later SendAsync calls on this instance
        /// receive an already-cancelled token.
        /// </summary>
        System.Threading.CancellationTokenSource m_StopTokenSource = new System.Threading.CancellationTokenSource();


        /// <summary>
        /// Deletes every recorded temp file and zeroes the progress counters whether or not a hard
        /// stop is set. The result bags and LastException are left unchanged.
        /// </summary>
        public void Stop()
        {
            if (PerformHardStop)
            {
                m_StopTokenSource.Cancel();
            }
            CleanUp();
            CleanStaticMembers();
        }

        /// <summary>
        /// Copies only the endpoint and the thread limit, because the credentials have no setter
        /// outside the constructor.
        /// </summary>
        public void InitFrom(DicomHttpTarget Source)
        {
            Uri = Source.Uri;
            MaxThreadNumber = Source.SendingThreadLimit;
        }

        static NetworkSendingProgressCallbackType ms_SendingProgressCallback;
        /// <summary>
        /// Returns null on every path that returns normally. Failures surface only as thrown
        /// exceptions.
        /// </summary>
        public String Write(IDcmDataSet Data, int imageIndex, string TransferSyntax, string ImageFlavorName = "", int InstanceOrderNumber = 0, string InstanceUID = "", int InConcatenationNumber = -1,
            string ConcatenationUID = "", bool CanOverwrite = false)
        {
            string studyUid = Data.Get<string>(_fenlaVik.Interfaces.Keyword.STDUID);
            if (CurrentStudyUID != null)
            {
                // On a new study, LastException, the counters and all three bags are cleared. Each
                // empty do-while loop keeps calling TryTake until the bag is empty.
                if (CurrentStudyUID != studyUid)
                {
                    LastException = null;
                    CleanStaticMembers();
                    String pullOut;
                    do
                    {
                    }
                    while (SuccessfullySentSOPInstanceUIDs.TryTake(out pullOut));
                    do
                    {
                    }
                    while (SuccessfullySentSOPInstanceURLs.TryTake(out pullOut));
                    do
                    {
                    }
                    while (FailedtoSendSOPInstanceUIDs.TryTake(out pullOut));
                }
            }
            CurrentStudyUID = studyUid;
            try
            {
                // Throwing here lands in the catch below, which cleans up and stores the same
                // exception again before the final check rethrows it.
                if (LastException != null)
                {
                    throw LastException;
                }
                string ImagePath = "";
                // CreateDirectory does nothing if the folder already exists, so repeated calls
                // reuse the same folder.
                string converterTempDir = Path.Combine(Path.GetTempPath(), "QUADEDORConverterDicomSend");
                Directory.CreateDirectory(converterTempDir);
                FileTarget FileTarget = new FileTarget(false, this.UseExtendedOffsetTable, converterTempDir)
                {                    
                    ExplicitLengthSequences = false                    
                };

                // The random name is split so FileTarget can rebuild it: "abcd1234.xyz.tmp" gives
                // the base name "abcd1234.xyz" and the extension ".tmp".
                string fileName = Path.GetRandomFileName() + ".tmp";
                FileTarget.BaseFileName = Path.GetFileNameWithoutExtension(fileName);
                FileTarget.FileExtension = Path.GetExtension(fileName);
                // Instance and concatenation numbering are turned on only when a concatenation
                // number is supplied, that is, anything other than -1.
                FileTarget.UseInstanceNumber = FileTarget.UseInConcatenationNumber = InConcatenationNumber != -1;
                ImagePath = FileTarget.Write(Data, imageIndex, TransferSyntax, ImageFlavorName, InstanceOrderNumber, InstanceUID, InConcatenationNumber, ConcatenationUID, false);
                // The path is recorded so CleanUp can delete the file if the upload path did not
                // already remove it.
                m_TempFilePaths.Add(ImagePath);
                // This accumulates across Writes and becomes the total passed to the progress
                // callback.
                Interlocked.Add(ref _totalSize, new FileInfo(ImagePath).Length);
                if (imageIndex == -2)
                {
                    ConversionEnded = true;
                }
                // When this externally set flag is on, temp files and counters are cleared and
                // Write returns null without uploading.
                if (RegionLocalizer.ErrorDuringCreate)
                {
                    CleanUp();
                    CleanStaticMembers();
                    return null;
                }
                // UploadFile stores its own errors in LastException instead of throwing, so its
                // failures are detected by the check after this catch.
                UploadFile(Uri + "/studies", ImagePath, Data.InstanceUID, Username, Password).Wait();               
            }
            catch (Exception exc)
            {
                CleanUp();
                CleanStaticMembers();
                // A failure before the upload, e.g. while writing the temp file, fails the study too.
                LastException = exc;
            }
            if (LastException != null)
            {
                // If part of the study was already accepted, a study-level StowRSException is
                // thrown in place of the stored error. Otherwise the stored error is rethrown
                // unchanged.
                if (SuccessfullySentSOPInstanceUIDs.Count() > 0)
                {
                    throw new StowRSException(studyUid, null, unchecked((int)0xB0000130));
                }
                else
                {
                    throw LastException;
                }
            }            
            return null;
        }

        private async Task UploadFile(string url, string filePath, string InstanceUID, string User, string Password)
        {
            // Turns any backslashes in the Uri into URL separators.
            url = url.Replace("\\", "/");
            string Boundary = Guid.NewGuid().ToString();
            using (MultipartContent multiPartContent = new MultipartContent("related", ("--" + Boundary)))
            {
                try
                {
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        request.Content = multiPartContent;
                        // Builds Basic credentials from "user:password" in ASCII. For example,
                        // user "u" and password "p" become "dTpw".
                        String authinfo = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(User + ":" + Password));
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authinfo);                        
                        string ContentType = "application/dicom";
                        // Adds the quoted type parameter, giving multipart/related with
                        // type="application/dicom" alongside the boundary.
                        multiPartContent.Headers.ContentType.Parameters.Add(new NameValueHeaderValue("type", ("\"" + ContentType + "\"")));
                        // FileShare.Delete lets the finally block delete the file while this
                        // stream is still open.
                        FileStream fileToUpload = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
                        // Reset for each upload so the tracker's first delta is measured from the
                        // start of this file.
                        previousPosition = 0;
                        using (StreamContent contentStream = new StreamContent(fileToUpload))
                        {
                            contentStream.Headers.ContentType = new MediaTypeHeaderValue(ContentType);
                            multiPartContent.Add(contentStream);
                            using (HttpClient client = new HttpClient())
                            {
                                HttpResponseMessage response = null;
                                client.Timeout = TimeSpan.FromSeconds(TimeOutInSeconds);
                                bool keepTracking = true;
                                try
                                {
                                    // The lambda passes the captured keepTracking by ref, so
                                    // setting it to false in the finally block ends the polling
                                    // loop.
                                    var progressReportTask = new Task(() => progressTracker(fileToUpload, ref keepTracking));
                                    progressReportTask.Start();
                                    response = await client.SendAsync(request, m_StopTokenSource.Token).ConfigureAwait(false);
                                    if (response.IsSuccessStatusCode)
                                    {
                                        string responseBody = await response.Content.ReadAsStringAsync();
                                        List<string> uids  = new List<string>() ;
                                        // Only JSON and XML responses are parsed. Any other media
                                        // type leaves the list empty, which the next check treats
                                        // as a failure.
                                        if (response.Content.Headers.ContentType?.MediaType == "application/dicom+json")
                                            uids = Wrapper.WrapperFactory.Instance.Utilities.GetSuccessfullyUploadedInstanceUIDListFromJson(responseBody);
                                        else if (response.Content.Headers.ContentType?.MediaType == "application/dicom+xml")
                                            uids = GetValuesFromXmlResponse(responseBody, "ReferencedSOPSequence", "ReferencedSOPInstanceUID");

                                        // The upload counts as failed unless the response lists
                                        // this instance's own UID.
                                        if (uids == null || uids.Count <= 0 || !uids.Contains(InstanceUID))
                                        {
                                            LastException = new StowRSException(string.Empty, null, unchecked((int)0xB000012F));
                                            FailedtoSendSOPInstanceUIDs.Add(InstanceUID);
                                        }
                                        else
                                        {
                                            // Every UID in the response is recorded, not only this
                                            // instance's.
                                            foreach (string item in uids)
                                                SuccessfullySentSOPInstanceUIDs.Add(item);
                                            List<string> RetrieveURLs = new List<string>();
                                            if (response.Content.Headers.ContentType?.MediaType == "application/dicom+json")
                                                RetrieveURLs = Wrapper.WrapperFactory.Instance.Utilities.GetRetrieveURLListFromJson(responseBody);
                                            else if (response.Content.Headers.ContentType?.MediaType == "application/dicom+xml")
                                                RetrieveURLs = GetValuesFromXmlResponse(responseBody, "ReferencedSOPSequence", "RetrieveURL");
                                            foreach (string item in RetrieveURLs)
                                                SuccessfullySentSOPInstanceURLs.Add(item);
                                        }                                    

                                        // The failed-SOP list is checked even after success, so a
                                        // UID in both lists still sets LastException.
                                        List<string> failed = new List<string>();
                                        if (response.Content.Headers.ContentType?.MediaType == "application/dicom+json")
                                            failed = Wrapper.WrapperFactory.Instance.Utilities.GetFailUploadedInstanceUIDListFromJson(responseBody);
                                        else if (response.Content.Headers.ContentType?.MediaType == "application/dicom+xml")
                                            failed = GetValuesFromXmlResponse(responseBody, "FailedSOPSequence", "ReferencedSOPInstanceUID");
                                        if (failed != null && failed.Count > 0 && failed.Contains(InstanceUID))
                                        {
                                            LastException = new StowRSException(string.Empty, null, unchecked((int)0xB000012F));
                                            // The check avoids a second entry when the branch
                                            // above already recorded this UID.
                                            if (!FailedtoSendSOPInstanceUIDs.Contains(InstanceUID))
                                                FailedtoSendSOPInstanceUIDs.Add(InstanceUID);
                                        }                            
                                    }
                                    else
                                    {
                                        //Problem with contacting the host   
                                        LastException = new StowRSException($"{(int)response.StatusCode} {response.ReasonPhrase}", null, unchecked((int)0xB000012E));
                                    }
                                }
                                catch (OperationCanceledException exc)
                                {
                                    // A cancellation from Stop is stored rather than rethrown, and
                                    // Write then reports it like any other error.
                                    LastException = exc;
                                }
                                catch (Exception exc2)
                                {
                                    LastException = exc2;
                                }
                                finally
                                {
                                    // Stops the tracker and deletes the temp file whether the send
                                    // succeeded or not. Delete errors are ignored, and CleanUp
                                    // tries the path again later.
                                    keepTracking = false;
                                    response?.Dispose();

                                    try
                                    {
                                        File.Delete(filePath);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc3)
                {
                    // Attaches the target URL to any error raised while building the request.
                    exc3.Data.Add("URL", url);
                    LastException = exc3;
                }
            }
        }

        /// <summary>
        /// Finds the first DicomAttribute whose keyword matches seq, then collects the Value
        /// children of the nested Item attributes whose keyword matches. For example, a
        /// ReferencedSOPSequence item whose ReferencedSOPInstanceUID has the Value "1.2.3" yields
        /// ["1.2.3"]. Malformed XML or a missing sequence gives an empty list.
        /// </summary>
        public static List<string> GetValuesFromXmlResponse(string xmlContent, string seq, string keyword)
        {
            try
            {
                XDocument doc = XDocument.Parse(xmlContent);
                // A root without a default namespace gives an empty namespace name, and names are
                // then matched without a namespace.
                var ns = (doc.Root?.GetDefaultNamespace() ?? "");
                Func<string, XName> xn = name => string.IsNullOrEmpty(ns.NamespaceName) ? name : ns + name;

                var seqElement =
                    doc.Descendants(xn("DicomAttribute"))
                       .FirstOrDefault(attr => (string)attr.Attribute("keyword") == seq);

                if (seqElement == null)
                    return new List<string>();

                return
                  seqElement
                    .Descendants(xn("Item"))
                    .Descendants(xn("DicomAttribute"))
                    .Where(attr => (string)attr.Attribute("keyword") == keyword)
                    .SelectMany(attr => attr.Elements(xn("Value")))
                    .Select(v => v?.Value ?? "")
                    .ToList();
            }
            catch (Exception ex)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Shared byte counters for all uploads of the current study. CleanStaticMembers resets
        /// them.
        /// </summary>
        private static long _totalSize = 0;
        private static long _totalSent = 0;
        /// <summary>
        /// Receives the bytes sent so far, the bytes written so far, and whether the final image
        /// has been converted.
        /// </summary>
        public delegate void NetworkSendingProgressCallbackType(double dPartial, double dTotal, bool bConversionEnded);

        /// <summary>
        /// Every 100 ms, adds the change in stream position to the shared sent total. For example,
        /// positions 0, 4096 and 10240 add 4096 and then 6144.
        /// </summary>
        private void progressTracker(System.IO.FileStream streamToTrack, ref bool keepTracking)
        {
            const int K_SLEEP_INTERVAL = 100;
            while (keepTracking)
            {
                long current_position = streamToTrack.Position;
                long diff = current_position - previousPosition;
                previousPosition = current_position;
                Interlocked.Add(ref _totalSent, diff);
                if (null != ms_SendingProgressCallback)
                {
                    ms_SendingProgressCallback(_totalSent, _totalSize, ConversionEnded);
                }
                System.Threading.Thread.Sleep(K_SLEEP_INTERVAL);
            }
        }

        private long previousPosition = 0;

        /// <summary>
        /// Drains the bag and deletes each recorded file, ignoring failures such as files that are
        /// still locked.
        /// </summary>
        private static void CleanUp()
        {
            while (!m_TempFilePaths.IsEmpty)
            {
                String FilePath;
                if (m_TempFilePaths.TryTake(out FilePath))
                {
                    try
                    {
                        File.Delete(FilePath);
                    }
                    catch (Exception exc)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Resets only the progress counters and the end flag. The result bags and LastException
        /// are left in place.
        /// </summary>
        private static void CleanStaticMembers()
        {
            ConversionEnded = false;
            _totalSize = 0;
            _totalSent = 0;
        }
    }
}
