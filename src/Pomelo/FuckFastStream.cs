/*
 * Runs a SuperSocket TCP server that carries framed binary messages between remote peers and a
 * zone. Start builds the server, and each session gets its own receive filter that splits inbound
 * frames into a string key and a byte body. The first frame carrying the bind key registers the
 * session under a connector id through IceManager, and every other frame goes to
 * zone.PlayerReceive. Callers usually get a session from GetSessionByID and pass it to Send, where
 * SendInternal frames a uid and a payload for it. The static log is set by the constructor and
 * sessions log through it too.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using CommonLang;
using CommonLang.Log;
using CommonLang.Property;
using SuperSocket.Facility.Protocol;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Protocol;
namespace Pomelo
{
    public class FuckFastStream : FastStream
    {
        /// <summary>
        /// Largest data length accepted per frame, 10 MiB (10,485,760 bytes). It is used both as
        /// SuperSocket's MaxRequestLength and as the receive filter's limit on the data length,
        /// which leaves out the id bytes.
        /// </summary>
        public static int MAX_REQUEST_LEN = 1024*1024*10;
        /// <summary>
        /// Static and reassigned by every constructor; nested sessions also log through it, so it
        /// is null until an instance exists.
        /// </summary>
        private static Logger log;
        private FuckAppServer acceptor;
        public FuckFastStream()
        {
            log = LoggerFactory.GetLogger("FuckStream");
        }
        /// <summary>
        /// Builds and starts the server on fcfg.port. A failed Setup is turned into an exception,
        /// and every exception is logged and rethrown so the caller sees the failure.
        /// </summary>
        public override void Start(FastStreamConfig fcfg, IZone zone)
        {
            try
            {
                acceptor = new FuckAppServer(zone);
                ServerConfig serverConfig = new ServerConfig();
                // Sends are queued rather than made inline, bounded by SendingQueueSize and
                // SendTimeOut below.
                serverConfig.SyncSend = false;
                serverConfig.Port = fcfg.port;
                serverConfig.Mode = SocketMode.Tcp;
                serverConfig.DisableSessionSnapshot = true;
                serverConfig.LogCommand = false;
                serverConfig.LogBasicSessionActivity = false;
                serverConfig.Name = "FuckAppServer";
                // With idle clearing off, the interval and timeout that follow take effect only if
                // it is switched on.
                serverConfig.ClearIdleSession = false;
                serverConfig.ClearIdleSessionInterval = 10;
                serverConfig.IdleSessionTimeOut = 1000000; //小战场要相应这么长 纯粹为了udp非连接协议加的
                serverConfig.SendingQueueSize = 40960;
                serverConfig.SendTimeOut = 5000;
                serverConfig.TextEncoding = "UTF-8";
                serverConfig.MaxConnectionNumber = 1000;
                serverConfig.MaxRequestLength = MAX_REQUEST_LEN;
                if (acceptor.Setup(serverConfig))
                {
                    acceptor.Start();
                    log.Warn("start fuck stream on port:" + fcfg.port);
                }
                else
                {
                    throw new System.Exception("Open Server Failed !");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                throw;
            }
        }
        /// <summary>
        /// Stops the server, then disposes it. If Stop throws, the exception is logged and rethrown
        /// and Dispose is skipped. Start must have run first so that acceptor is set.
        /// </summary>
        public override void Stop()
        {
            try
            {
                acceptor.Stop();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                throw;
            }
            try
            {
                acceptor.Dispose();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                throw;
            }
        }
        /// <summary>
        /// Only sessions created by this server are handled, because the as-cast turns any other
        /// IFastSession into null.
        /// </summary>
        public override void Send(IFastSession session, string uid, string instanceId, System.ArraySegment<byte> data)
        {
            acceptor.SendInternal(session as FuckSession, uid, instanceId, data);
        }
        /// <summary>
        /// Returns null for an unknown or unbound id, and for every id once the server stops, since
        /// OnStopped clears the map.
        /// </summary>
        public override IFastSession GetSessionByID(string sessionID)
        {
            return acceptor.GetFuckSessionByID(sessionID);
        }
        #region AppServer
        /// <summary>
        /// Owns the map from connector id to session and routes each decoded request either to
        /// binding or to the zone.
        /// </summary>
        class FuckAppServer : AppServer<FuckSession, BinaryRequestInfo>
        {
            private IZone zone;
            private Logger log = LoggerFactory.GetLogger("FuckAppServer");
            /// <summary>
            /// Keyed by the connector id a session sent when binding; a later bind with the same id
            /// replaces the earlier session.
            /// </summary>
            private ConcurrentDictionary<string, FuckSession> sessions = new ConcurrentDictionary<string, FuckSession>();
            public FuckAppServer(IZone zone) : base(new FuckReceiveFilterFactory())
            {
                this.zone = zone;
                this.NewRequestReceived += new RequestHandler<FuckSession, BinaryRequestInfo>(AppServerImpl_NewRequestReceived);
            }
            /// <summary>
            /// Handles one decoded frame. Exceptions are logged and not rethrown.
            /// </summary>
            void AppServerImpl_NewRequestReceived(FuckSession session, BinaryRequestInfo bin)
            {
                try
                {
                    // Only the first bind frame binds. Once ConnectorId is set, even another frame
                    // with the bind key goes to PlayerReceive.
                    if (session.ConnectorId == null && "connetorId".Equals(bin.Key))
                    {
                        string connectorId = Encoding.UTF8.GetString(bin.Body);
                        // If IceManager refuses the id, the session is closed and is not recorded.
                        if (!IceManager.instance().setFastSession(connectorId, session))
                        {
                            session.Close();
                            return;
                        }
                        log.Warn("A Session Binded : " + session?.ToString() + " : connetorId=" + connectorId + ", info:" + session.RemoteEndPoint.ToString());
                        session.ConnectorId = connectorId;
                        // ConnectorId is set and the session is recorded before
                        // zone.onNetReconnect runs, so a lookup by this id during that call
                        // returns this session.
                        sessions.AddOrUpdate(connectorId, session, (key, oldValue) => session);
                        zone.onNetReconnect(connectorId, session);
                    }
                    else
                    {
                        // Key is the id string decoded from the frame; body is the copied data
                        // bytes.
                        zone.PlayerReceive(bin.Key, bin.Body);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                }
            }
            /// <summary>
            /// Frames one outgoing message as a 1-byte uid length, a 4-byte data length written low
            /// byte first, the UTF-8 uid and then the payload. Example: uid "ab" with 3 data bytes
            /// gives packLen 4+1+2+3=10 and the bytes 02, 03 00 00 00, 61 62, then the data. Any
            /// failure is logged and closes the session with InternalError.
            /// </summary>
            internal void SendInternal(FuckSession session, string uid, string instanceId, System.ArraySegment<byte> data)
            {
                try
                {
                    var uidBytes = Encoding.UTF8.GetBytes(uid);
                    // Used only as the stream's initial capacity.
                    int packLen = 4 + 1 + uidBytes.Length + data.Count;
                    using (var ms = new System.IO.MemoryStream(packLen))
                    {
                        Composer.writeU8(ms, (ushort)uidBytes.Length);
                        Composer.writeU32(ms, (uint)data.Count);
                        Composer.writeBytes(ms, uidBytes, 0, uidBytes.Length);
                        Composer.writeBytes(ms, data.Array, data.Offset, data.Count);
                        // GetBuffer exposes the whole backing array, so only the bytes up to
                        // Position are sent.
                        session.Send(ms.GetBuffer(), 0, (int)ms.Position);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                    session.Close(CloseReason.InternalError);
                }
            }
            public IFastSession GetFuckSessionByID(string sessionID)
            {
                FuckSession session = null;
                sessions.TryGetValue(sessionID, out session);
                return session;
            }
            protected override void OnStopped()
            {
                sessions.Clear();
                base.OnStopped();
            }
            protected override void OnNewSessionConnected(FuckSession session)
            {
                base.OnNewSessionConnected(session);
                log.Warn("A Session Connected : " + session);
            }
            /// <summary>
            /// The map entry stays in place when a session closes. It is replaced when the same id
            /// binds again, or cleared when the server stops.
            /// </summary>
            protected override void OnSessionClosed(FuckSession session, CloseReason reason)
            {
                base.OnSessionClosed(session, reason);
                log.Warn("A Session Closed : " + session.ConnectorId + " : reason=" + reason.ToString());
            }
        }
        /// <summary>
        /// Session type handed to callers as IFastSession; ConnectorId stays null until the bind
        /// frame arrives.
        /// </summary>
        public class FuckSession : AppSession<FuckSession, BinaryRequestInfo>, IFastSession
        {
            public string ConnectorId { get; internal set; }
            public void doClose()
            {
                Close();
            }
            /// <summary>
            /// Setting NoDelay turns off Nagle's algorithm, so small frames are sent without
            /// waiting to be coalesced.
            /// </summary>
            public override void Initialize(IAppServer<FuckSession, BinaryRequestInfo> appServer, ISocketSession socketSession)
            {
                base.Initialize(appServer, socketSession);
                // set some connection level settings before any socket data receiving
                socketSession.Client.NoDelay = true;
            }
            public bool IsConnected()
            {
                return this.Connected;
            }
            /// <summary>
            /// Returns the local endpoint text, or an empty string if reading it throws. The
            /// warning goes through the outer class's static log.
            /// </summary>
            public string GetDescribe()
            {
                string str = "";
                try
                {
                    str = this.LocalEndPoint.ToString();
                }
                catch (Exception e)
                {
                    log.Warn("GetDescribe catch: " + e);
                }
                return str;
            }
        }
        #endregion

        #region ReceiveFilter
        /// <summary>
        /// Gives every new session its own filter bound to that session, so a bad header closes
        /// exactly that connection.
        /// </summary>
        private class FuckReceiveFilterFactory : IReceiveFilterFactory<BinaryRequestInfo>
        {
            public IReceiveFilter<BinaryRequestInfo> CreateFilter(IAppServer appServer, IAppSession appSession, IPEndPoint remoteEndPoint)
            {
                return new FuckReceiveFilter(appSession as FuckSession);
            }
        }
        /// <summary>
        /// Reads a fixed 6-byte header through ByteOrder.LittleEdian: a signed 16-bit id length,
        /// then a signed 32-bit data length. The body that follows holds the id bytes and then the
        /// data bytes.
        /// </summary>
        private class FuckReceiveFilter : FixedHeaderReceiveFilter<BinaryRequestInfo>
        {
            private readonly FuckSession appSession;
            public FuckReceiveFilter(FuckSession appSession) : base(6)
            {
                this.appSession = appSession;
            }
            /// <summary>
            /// Returns idLength + bodyLength as the body size to wait for. Example: idLength 5 and
            /// bodyLength 100 make the filter wait for 105 body bytes. Negative lengths, or a data
            /// length over MAX_REQUEST_LEN, close the session and throw.
            /// </summary>
            protected override int GetBodyLengthFromHeader(byte[] header, int offset, int length)
            {
                int curPos = offset;
                int idLength = ByteOrder.LittleEdian.GetS16(header, ref curPos);
                int bodyLength = ByteOrder.LittleEdian.GetS32(header, ref curPos);
                if (idLength < 0 || bodyLength < 0)
                {
                    appSession.Close(CloseReason.InternalError);
                    throw new System.Exception(string.Format("FuckReceiveFilter idLength:{0} bodyLength:{1} negative", idLength, bodyLength));
                }
                if (bodyLength > MAX_REQUEST_LEN)
                {
                    appSession.Close(CloseReason.InternalError);
                    throw new System.Exception(string.Format("FuckReceiveFilter bodyLength:{0} out of limit:{1} ", bodyLength, MAX_REQUEST_LEN));
                }
                return bodyLength + idLength;
            }
            /// <summary>
            /// Re-reads both lengths and checks them against the body length received. It then
            /// decodes the first idLength bytes as the UTF-8 key and copies the rest into a new
            /// array, so the request does not share the receive buffer.
            /// </summary>
            protected override BinaryRequestInfo ResolveRequestInfo(ArraySegment<byte> header, byte[] bodyBuffer, int offset, int length)
            {
                int headerOfs = header.Offset;
                int idLength = ByteOrder.LittleEdian.GetS16(header.Array, ref headerOfs);
                int dataLength = ByteOrder.LittleEdian.GetS32(header.Array, ref headerOfs);
                if (length != idLength + dataLength)
                {
                    appSession.Close(CloseReason.InternalError);
                    throw new System.Exception("Body Length not equal idLength + dataLength");
                }
                string id = Encoding.UTF8.GetString(bodyBuffer, offset, idLength);
                byte[] data = new byte[dataLength];
                Buffer.BlockCopy(bodyBuffer, offset + idLength, data, 0, dataLength);
                return new BinaryRequestInfo(id, data);
            }
        }
        #endregion

        #region binary code
        /// <summary>
        /// Writers that build outgoing frames low byte first, plus a 7-bit variable-length encoder.
        /// </summary>
        static class Composer
        {
            private const int LEFT_SHIFT_BITS = 128;//1<<7
            /// <summary>
            /// Counts the 7-bit groups needed: 300 shifts to 2 and then to 0, giving 2. Zero or a
            /// negative value gives 0.
            /// </summary>
            public static int calLengthSize(int length)
            {
                int count = 0;
                while (length > 0)
                {
                    length >>= 7;
                    count++;
                }
                return count;
            }
            /// <summary>
            /// Writes data as size bytes of 7-bit groups, most significant first, with the high bit
            /// set on every byte except the last. Example: 300 with size 2 gives 130 (2 | 128),
            /// then 44. A size of 0 writes nothing.
            /// </summary>
            public static void writeLength(Stream stream, int data, int size)
            {
                int offest = size - 1;
                int w;
                byte[] buffer = new byte[size];
                while (offest >= 0)
                {
                    w = data % LEFT_SHIFT_BITS;
                    if (offest < size - 1)
                    {
                        w |= LEFT_SHIFT_BITS;
                    }
                    buffer[offest] = (byte)w;
                    data >>= 7;
                    offest--;
                }
                stream.Write(buffer, 0, buffer.Length);
            }
            /// <summary>
            /// Writes only the low byte of value.
            /// </summary>
            public static void writeU8(Stream stream, ushort value)
            {
                stream.WriteByte((byte)(value));
            }
            public static void writeU16(Stream stream, ushort value)
            {
                stream.WriteByte((byte)(value));
                stream.WriteByte((byte)(value >> 8));
            }
            public static void writeU32(Stream stream, uint value)
            {
                stream.WriteByte((byte)(value));
                stream.WriteByte((byte)(value >> 8));
                stream.WriteByte((byte)(value >> 16));
                stream.WriteByte((byte)(value >> 24));
            }
            public static void writeBytes(Stream stream, byte[] value, int offset, int count)
            {
                stream.Write(value, offset, count);
            }
        }
        #endregion
    }
} // namespace Pomelo
