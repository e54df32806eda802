// Stand-in for ClCHand, the (COM) client library of the slide-management server. No such server
// can be reached here: every connect fails as a refused connection does, so no handler is ever
// connected and the queries that need one fail too.
#nullable disable
using System;
using System.Runtime.InteropServices;

namespace ClCHand.wrapper
{
    /// <summary>
    /// How a handler connects: to an existing server session, or by logging a user in.
    /// </summary>
    public enum ClCHandlerConnectionType
    {
        CT_SESSION,
        CT_LOGIN
    }

    public interface SeClientConnectionHandler
    {
        void Connect(ClCHandlerConnectionType type, string server, bool secure, string sessionId, string userName, string password, int utilization);
        void GetConnectionParams(ref ClCHandlerConnectionType type, ref string server, ref bool secure, ref string sessionId, ref string userName);
        bool GetForceAnonymization(int utilization);
        void GetSlideParams(string slideId, ref string name, ref string folderPath, ref string description);
        void GetFolderParams(string folderId, ref string path, ref string serverPath);
    }

    public class SeClientConnectionHandlerClass : SeClientConnectionHandler
    {
        // HRESULT_FROM_WIN32(ERROR_CONNECTION_REFUSED)
        private const int E_CONNECTION_REFUSED = unchecked((int)0x800704C9);

        public void Connect(ClCHandlerConnectionType type, string server, bool secure, string sessionId, string userName, string password, int utilization)
        {
            throw new COMException("The slide server " + server + " cannot be reached.", E_CONNECTION_REFUSED);
        }

        public void GetConnectionParams(ref ClCHandlerConnectionType type, ref string server, ref bool secure, ref string sessionId, ref string userName)
        {
            throw NotConnected();
        }

        public bool GetForceAnonymization(int utilization)
        {
            throw NotConnected();
        }

        public void GetSlideParams(string slideId, ref string name, ref string folderPath, ref string description)
        {
            throw NotConnected();
        }

        public void GetFolderParams(string folderId, ref string path, ref string serverPath)
        {
            throw NotConnected();
        }

        private static InvalidOperationException NotConnected()
        {
            return new InvalidOperationException("The handler is not connected to a slide server.");
        }
    }
}
