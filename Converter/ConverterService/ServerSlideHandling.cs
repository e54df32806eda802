/*
 * Reads slide and folder details from the slide server and copies them into the program's data
 * objects. GetSlideAndFolderParams works on a connection the caller already holds.
 * GetDefaultFolder first gets one from the shared pool and then reads the folder. Neither method
 * throws on a server error: each sends the exception to the error log and reports the failure as a
 * return code or warning.
 */
using System;
using ClCHand.wrapper;
using Converter;
using ErrorLog;

namespace ConverterService
{
    /// <summary>
    /// Reads slide and folder descriptions from the slide server.
    /// </summary>
    public static class ServerSlideHandling
    {
        /// <summary>
        /// Fills sd (name, display name and path, description) from the server's data of slide
        /// sd.id; 0 on success.
        /// </summary>
        public static int GetSlideAndFolderParams(SeClientConnectionHandler con, SlideData sd)
        {
            try
            {
                string name = null, folderPath = null, description = null;
                con.GetSlideParams(sd.id, ref name, ref folderPath, ref description);
                sd.name = name;
                sd.displayname = name;
                sd.displaypath = (sd.secureconnection ? "https://" : "http://") + sd.servername + folderPath + "/" + name;
                sd.path = sd.displaypath;
                // A missing description is stored as an empty string, so readers of ccdata never
                // get null from it.
                sd.ccdata = new CaseCenterSlideData { description = description ?? string.Empty };
                return 0;
            }
            catch (Exception ex)
            {
                ErrorLogSingleton.Instance.AddExceptionToLogFile(CallerInfo.GetCurrent(), ex);
                return 1;
            }
        }

        /// <summary>
        /// Connects (attaching the session when no user is given) and reads folder folderId. On
        /// failure null, with warning set to ConvertStatus.NotConnected or ConnectionError.
        /// </summary>
        public static FolderData GetDefaultFolder(string server, bool secure, int utilization, string user, string password,
            string folderId, string sessionId, out int warning)
        {
            // The session is attached only when no user is given and a session id is present.
            // Otherwise Login first reuses a pooled connection with the same server, user,
            // security and utilization.
            SeClientConnectionHandler con = string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(sessionId)
                ? ConnectionPoolSingleton.Instance.AttachSession(sessionId, server, secure, utilization)
                : ConnectionPoolSingleton.Instance.Login(server, user, password, secure, utilization, sessionId);
            // The pool returns null when connecting fails, so this case is reported as
            // NotConnected rather than as ConnectionError.
            if (con == null)
            {
                warning = (int)ConvertStatus.NotConnected;
                return null;
            }
            try
            {
                string path = null, serverPath = null;
                con.GetFolderParams(folderId, ref path, ref serverPath);
                // A warning of 0 means success, and the out parameter is set on every path.
                warning = 0;
                return new FolderData
                {
                    servername = server,
                    username = user,
                    secureconnection = secure,
                    sessionid = sessionId,
                    utilization = utilization,
                    id = folderId,
                    path = path,
                    serverpath = serverPath
                };
            }
            catch (Exception ex)
            {
                ErrorLogSingleton.Instance.AddExceptionToLogFile(CallerInfo.GetCurrent(), ex);
                warning = (int)ConvertStatus.ConnectionError;
                return null;
            }
        }
    }
}
