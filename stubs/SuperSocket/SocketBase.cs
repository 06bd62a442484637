// Stand-in for the SuperSocket 1.6 server (not served by NuGet here): only the members Pomelo calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Protocol;
namespace SuperSocket.SocketBase
{
    public enum CloseReason
    {
        Unknown, ServerShutdown, ClientClosing, ServerClosing, ApplicationError, SocketError, TimeOut, ProtocolError, InternalError
    }
    public enum SocketMode
    {
        Tcp
    }
    public delegate void RequestHandler<TSession, TRequestInfo>(TSession session, TRequestInfo requestInfo)
        where TSession : IAppSession where TRequestInfo : IRequestInfo;
    public interface IAppServer
    {
    }
    public interface IAppServer<TSession, TRequestInfo> : IAppServer where TSession : IAppSession where TRequestInfo : IRequestInfo
    {
        event RequestHandler<TSession, TRequestInfo> NewRequestReceived;
    }
    public interface IAppSession
    {
        bool Connected { get; }
        IPEndPoint LocalEndPoint { get; }
        IPEndPoint RemoteEndPoint { get; }
        void Close();
        void Close(CloseReason reason);
    }
    public interface ISocketSession
    {
        Socket Client { get; }
        IPEndPoint LocalEndPoint { get; }
        IPEndPoint RemoteEndPoint { get; }
    }
    internal class SocketSession : ISocketSession
    {
        public Socket Client { get; private set; }
        public IPEndPoint LocalEndPoint { get; private set; }
        public IPEndPoint RemoteEndPoint { get; private set; }
        public SocketSession(Socket client)
        {
            // Kept here so that the end points still tell the truth once the socket is closed.
            Client = client;
            LocalEndPoint = client.LocalEndPoint as IPEndPoint;
            RemoteEndPoint = client.RemoteEndPoint as IPEndPoint;
        }
    }
    public class AppSession<TSession, TRequestInfo> : IAppSession
        where TSession : AppSession<TSession, TRequestInfo>, IAppSession, new() where TRequestInfo : IRequestInfo
    {
        private readonly object sendLock = new object();
        private AppServer<TSession, TRequestInfo> server;
        private int closed;
        public ISocketSession SocketSession { get; private set; }
        public bool Connected { get { return SocketSession != null && Volatile.Read(ref closed) == 0; } }
        public IPEndPoint LocalEndPoint { get { return SocketSession == null ? null : SocketSession.LocalEndPoint; } }
        public IPEndPoint RemoteEndPoint { get { return SocketSession == null ? null : SocketSession.RemoteEndPoint; } }
        public virtual void Initialize(IAppServer<TSession, TRequestInfo> appServer, ISocketSession socketSession)
        {
            server = appServer as AppServer<TSession, TRequestInfo>;
            SocketSession = socketSession;
        }
        /// <summary>
        /// Sends synchronously on the caller's thread whatever Config.SyncSend says, where
        /// SuperSocket with SyncSend off queues the data for an asynchronous send.
        /// </summary>
        public virtual void Send(byte[] data, int offset, int length)
        {
            if (!Connected)
            {
                return;
            }
            try
            {
                lock (sendLock)
                {
                    while (length > 0)
                    {
                        int n = SocketSession.Client.Send(data, offset, length, SocketFlags.None);
                        offset += n;
                        length -= n;
                    }
                }
            }
            catch (Exception)
            {
                Close(CloseReason.SocketError);
                throw;
            }
        }
        public virtual void Close()
        {
            Close(CloseReason.ServerClosing);
        }
        // Only the first call does anything, so the server hears of each session's end exactly once.
        public virtual void Close(CloseReason reason)
        {
            if (SocketSession == null || Interlocked.Exchange(ref closed, 1) != 0)
            {
                return;
            }
            try
            {
                SocketSession.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            SocketSession.Client.Close();
            if (server != null)
            {
                server.SessionClosed((TSession)this, reason);
            }
        }
        public override string ToString()
        {
            return RemoteEndPoint == null ? base.ToString() : RemoteEndPoint.ToString();
        }
    }
    public class AppServer<TSession, TRequestInfo> : IAppServer<TSession, TRequestInfo>, IDisposable
        where TSession : AppSession<TSession, TRequestInfo>, IAppSession, new() where TRequestInfo : IRequestInfo
    {
        private readonly IReceiveFilterFactory<TRequestInfo> receiveFilterFactory;
        private readonly object sync = new object();
        private readonly HashSet<TSession> sessions = new HashSet<TSession>();
        private Socket listener;
        public ServerConfig Config { get; private set; }
        public event RequestHandler<TSession, TRequestInfo> NewRequestReceived;
        public AppServer(IReceiveFilterFactory<TRequestInfo> receiveFilterFactory)
        {
            this.receiveFilterFactory = receiveFilterFactory;
        }
        public virtual bool Setup(ServerConfig config)
        {
            Config = config;
            // Always accepts the configuration here; SuperSocket's Setup checks it and can return
            // false.
            return true;
        }
        // Returns false, as SuperSocket does, when already started or when the port cannot be bound.
        public virtual bool Start()
        {
            lock (sync)
            {
                if (listener != null || Config == null)
                {
                    return false;
                }
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        // Lets a restart bind while connections of the previous run linger in TIME_WAIT.
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    }
                    // Binds every IPv4 interface on Config.Port; SuperSocket binds the address
                    // given by its configuration's Ip, which this ServerConfig lacks.
                    socket.Bind(new IPEndPoint(IPAddress.Any, Config.Port));
                    socket.Listen(100);
                }
                catch (Exception)
                {
                    socket.Close();
                    return false;
                }
                listener = socket;
                new Thread(() => AcceptLoop(socket)) { IsBackground = true, Name = "SuperSocket accept " + Config.Port }.Start();
                return true;
            }
        }
        private void AcceptLoop(Socket socket)
        {
            while (true)
            {
                Socket client;
                try
                {
                    client = socket.Accept();
                }
                catch (Exception)
                {
                    return; // the listener was closed by Stop
                }
                TSession session = null;
                try
                {
                    var socketSession = new SocketSession(client);
                    if (Config.SendTimeOut > 0)
                    {
                        client.SendTimeout = Config.SendTimeOut;
                    }
                    session = new TSession();
                    session.Initialize(this, socketSession);
                    var filter = receiveFilterFactory.CreateFilter(this, session, socketSession.RemoteEndPoint);
                    lock (sync)
                    {
                        if (listener != socket)
                        {
                            client.Close();
                            return;
                        }
                        sessions.Add(session);
                    }
                    OnNewSessionConnected(session);
                    // Each session gets its own receiving thread here, where SuperSocket receives
                    // asynchronously.
                    new Thread(() => ReceiveLoop(session, filter)) { IsBackground = true, Name = "SuperSocket session " + session }.Start();
                }
                catch (Exception)
                {
                    client.Close();
                    if (session != null)
                    {
                        SafeClose(session, CloseReason.InternalError);
                    }
                }
            }
        }
        private void ReceiveLoop(TSession session, IReceiveFilter<TRequestInfo> filter)
        {
            var buffer = new byte[8192];
            Action<TRequestInfo> dispatch = request => Dispatch(session, request);
            while (session.Connected)
            {
                int n;
                try
                {
                    n = session.SocketSession.Client.Receive(buffer);
                }
                catch (Exception)
                {
                    SafeClose(session, CloseReason.SocketError);
                    return;
                }
                if (n <= 0)
                {
                    SafeClose(session, CloseReason.ClientClosing);
                    return;
                }
                try
                {
                    filter.Filter(buffer, 0, n, dispatch);
                }
                catch (Exception)
                {
                    SafeClose(session, CloseReason.ProtocolError);
                    return;
                }
            }
        }
        // A handler that throws closes its session; requests cut after a close are dropped.
        private void Dispatch(TSession session, TRequestInfo request)
        {
            var handler = NewRequestReceived;
            if (handler == null || !session.Connected)
            {
                return;
            }
            try
            {
                handler(session, request);
            }
            catch (Exception)
            {
                SafeClose(session, CloseReason.InternalError);
            }
        }
        // An exception on a background thread would end the process, so closes made there swallow it.
        private static void SafeClose(TSession session, CloseReason reason)
        {
            try
            {
                session.Close(reason);
            }
            catch (Exception)
            {
            }
        }
        // Only sessions the server registered (just before OnNewSessionConnected) get an OnSessionClosed.
        internal void SessionClosed(TSession session, CloseReason reason)
        {
            bool known;
            lock (sync)
            {
                known = sessions.Remove(session);
            }
            if (known)
            {
                OnSessionClosed(session, reason);
            }
        }
        public virtual void Stop()
        {
            List<TSession> open;
            lock (sync)
            {
                if (listener == null)
                {
                    return;
                }
                listener.Close();
                listener = null;
                open = sessions.ToList();
            }
            foreach (var session in open)
            {
                SafeClose(session, CloseReason.ServerShutdown);
            }
            OnStopped();
        }
        public void Dispose()
        {
            Stop();
        }
        protected virtual void OnNewSessionConnected(TSession session)
        {
        }
        protected virtual void OnSessionClosed(TSession session, CloseReason reason)
        {
        }
        protected virtual void OnStopped()
        {
        }
    }
} // namespace SuperSocket.SocketBase
namespace SuperSocket.SocketBase.Config
{
    /// <summary>
    /// Only Port and SendTimeOut are read by this stub; the connection and request length limits,
    /// idle-session clearing, sending queue, encoding and logging options that SuperSocket applies
    /// have no effect here.
    /// </summary>
    public class ServerConfig
    {
        public bool SyncSend { get; set; }
        public int Port { get; set; }
        public SocketMode Mode { get; set; }
        public bool DisableSessionSnapshot { get; set; }
        public bool LogCommand { get; set; }
        public bool LogBasicSessionActivity { get; set; }
        public string Name { get; set; }
        public bool ClearIdleSession { get; set; }
        public int ClearIdleSessionInterval { get; set; }
        public int IdleSessionTimeOut { get; set; }
        public int SendingQueueSize { get; set; }
        public int SendTimeOut { get; set; }
        public string TextEncoding { get; set; }
        public int MaxConnectionNumber { get; set; }
        public int MaxRequestLength { get; set; }
    }
} // namespace SuperSocket.SocketBase.Config
