using System;
using System.Collections.Generic;
using System.Linq;
using ClCHand.wrapper;
using ErrorLog;

namespace ConverterService
{
    /// <summary>
    /// The process-wide pool of slide-server connections.
    /// </summary>
    public static class ConnectionPoolSingleton
    {
        public static ConnectionPool Instance { get; } = new ConnectionPool();
    }

    /// <summary>
    /// Server connections made so far, found again by server, user, security and utilization (or
    /// by session). A connection that fails is not pooled: the caller gets null.
    /// </summary>
    public class ConnectionPool
    {
        public class ConnectionParams
        {
            public string ServerNameEntered { get; set; }
            public string UserName { get; set; }
            public bool Secure { get; set; }
            public int Utilization { get; set; }
            public string SessionId { get; set; }
            /// <summary>
            /// True when a user logged in, false when an existing session was attached.
            /// </summary>
            public bool IsExplicitlyLogged { get; set; }
            public SeClientConnectionHandler Handler { get; set; }
        }

        private readonly List<ConnectionParams> m_Connections = new List<ConnectionParams>();
        private readonly object m_Lock = new object();

        /// <summary>
        /// Attaches to an existing server session.
        /// </summary>
        public SeClientConnectionHandler AttachSession(string sessionId, string serverName, bool secure, int utilization)
        {
            lock (m_Lock)
            {
                ConnectionParams pooled = m_Connections.Find(c => c.SessionId == sessionId && c.ServerNameEntered == serverName && c.Secure == secure && c.Utilization == utilization);
                if (pooled != null)
                {
                    return pooled.Handler;
                }
            }
            return Connect(ClCHandlerConnectionType.CT_SESSION, serverName, null, null, secure, utilization, sessionId);
        }

        /// <summary>
        /// Connects a user (the client library asks for the password), reusing a pooled connection.
        /// </summary>
        public SeClientConnectionHandler AttachServer(string serverName, string userName, bool secure, int utilization, string sessionId)
        {
            return Login(serverName, userName, null, secure, utilization, sessionId);
        }

        internal SeClientConnectionHandler Login(string serverName, string userName, string password, bool secure, int utilization, string sessionId)
        {
            return GetConnection(serverName, userName, secure, utilization)
                ?? Connect(ClCHandlerConnectionType.CT_LOGIN, serverName, userName, password, secure, utilization, sessionId);
        }

        public SeClientConnectionHandler GetConnection(string serverName, string userName, bool secure, int utilization)
        {
            lock (m_Lock)
            {
                return m_Connections.Find(c => c.ServerNameEntered == serverName && c.UserName == userName && c.Secure == secure && c.Utilization == utilization)?.Handler;
            }
        }

        public IEnumerable<ConnectionParams> GetConnectionList()
        {
            lock (m_Lock)
            {
                return m_Connections.ToList();
            }
        }

        /// <summary>
        /// Whether the server demands anonymised slides; null when it cannot be asked.
        /// </summary>
        public bool? GetForceAnonymizationFlag(SeClientConnectionHandler con, int utilization)
        {
            if (con == null)
            {
                return null;
            }
            try
            {
                return con.GetForceAnonymization(utilization);
            }
            catch (Exception ex)
            {
                ErrorLogSingleton.Instance.AddExceptionToLogFile(CallerInfo.GetCurrent(), ex);
                return null;
            }
        }

        private SeClientConnectionHandler Connect(ClCHandlerConnectionType type, string serverName, string userName, string password, bool secure, int utilization, string sessionId)
        {
            try
            {
                SeClientConnectionHandler handler = new SeClientConnectionHandlerClass();
                handler.Connect(type, serverName, secure, sessionId, userName, password, utilization);

                // The session and the user are the ones the server confirms.
                string server = null;
                handler.GetConnectionParams(ref type, ref server, ref secure, ref sessionId, ref userName);
                lock (m_Lock)
                {
                    m_Connections.Add(new ConnectionParams
                    {
                        ServerNameEntered = serverName,
                        UserName = userName,
                        Secure = secure,
                        Utilization = utilization,
                        SessionId = sessionId,
                        IsExplicitlyLogged = type == ClCHandlerConnectionType.CT_LOGIN,
                        Handler = handler
                    });
                }
                return handler;
            }
            catch (Exception ex)
            {
                ErrorLogSingleton.Instance.AddExceptionToLogFile(CallerInfo.GetCurrent(), ex);
                return null;
            }
        }
    }
}
