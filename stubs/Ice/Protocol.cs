// Stand-in for ZeroC Ice for .NET 3.6 (not served by NuGet here): only the members Pomelo and BattleIce call.
// The Ice 1.0 protocol over TCP: connections, marshaling, servants, proxies over an accepted connection, and replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ice
{
    public class InputStream
    {
        private readonly byte[] buf;
        private int pos;

        internal InputStream(byte[] buf, int pos)
        {
            this.buf = buf;
            this.pos = pos;
        }

        public byte readByte()
        {
            return buf[pos++];
        }

        public bool readBool()
        {
            return readByte() != 0;
        }

        public int readInt()
        {
            int v = BitConverter.ToInt32(buf, pos);
            pos += 4;
            return v;
        }

        public int readSize()
        {
            int size = readByte();
            return size == 255 ? readInt() : size;
        }

        public string readString()
        {
            int size = readSize();
            string s = Encoding.UTF8.GetString(buf, pos, size);
            pos += size;
            return s;
        }

        /// <summary>
        /// Reads an encapsulation's head and gives a stream over its contents; the encoding is kept for the reply.
        /// </summary>
        internal InputStream readEncaps(out byte major, out byte minor)
        {
            int size = readInt();
            major = readByte();
            minor = readByte();
            var encaps = new InputStream(buf, pos);
            pos += size - 6;
            return encaps;
        }
    }

    public class OutputStream
    {
        internal readonly MemoryStream ms = new MemoryStream();

        public void writeByte(byte v)
        {
            ms.WriteByte(v);
        }

        public void writeBool(bool v)
        {
            writeByte(v ? (byte)1 : (byte)0);
        }

        public void writeInt(int v)
        {
            ms.Write(BitConverter.GetBytes(v), 0, 4);
        }

        public void writeSize(int v)
        {
            if (v < 255)
            {
                writeByte((byte)v);
            }
            else
            {
                writeByte(255);
                writeInt(v);
            }
        }

        public void writeString(string v)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(v ?? "");
            writeSize(bytes.Length);
            ms.Write(bytes, 0, bytes.Length);
        }

        public void writeStringSeq(string[] v)
        {
            writeSize(v.Length);
            foreach (var s in v)
            {
                writeString(s);
            }
        }

        internal void writeEncaps(byte major, byte minor, Action<OutputStream> write)
        {
            var inner = new OutputStream();
            if (write != null)
            {
                write(inner);
            }
            writeInt((int)inner.ms.Length + 6);
            writeByte(major);
            writeByte(minor);
            inner.ms.WriteTo(ms);
        }
    }

    /// <summary>
    /// A servant: answers the operations every Ice object has. Generated skeletons add their own.
    /// </summary>
    public class ObjectImpl
    {
        private static readonly string[] ids__ = { "::Ice::Object" };

        public virtual string[] ice_ids()
        {
            return ids__;
        }

        public virtual string ice_id()
        {
            return ice_ids()[0];
        }

        /// <summary>
        /// Dispatches one request; false when this object has no such operation.
        /// </summary>
        public virtual bool dispatch__(IceInternal.Incoming inS__, Current current__)
        {
            switch (current__.operation)
            {
                case "ice_ping":
                    inS__.ok(null);
                    return true;
                case "ice_isA":
                    bool isA = Array.IndexOf(ice_ids(), inS__.startReadParams().readString()) >= 0;
                    inS__.ok(os__ => os__.writeBool(isA));
                    return true;
                case "ice_id":
                    inS__.ok(os__ => os__.writeString(ice_id()));
                    return true;
                case "ice_ids":
                    inS__.ok(os__ => os__.writeStringSeq(ice_ids()));
                    return true;
            }
            return false;
        }
    }

    public interface ObjectPrx
    {
        void ice_ping();
        ObjectPrx ice_oneway();
    }

    /// <summary>
    /// A proxy whose requests go over one connection, the one its peer opened (bidirectional).
    /// </summary>
    public class ObjectPrxHelperBase : ObjectPrx
    {
        private Connection con__;
        private Identity id__;
        private bool oneway__;

        internal static ObjectPrxHelperBase create__(Connection con, Identity id, bool oneway)
        {
            var prx = new ObjectPrxHelperBase();
            prx.con__ = con;
            prx.id__ = id;
            prx.oneway__ = oneway;
            return prx;
        }

        protected void copyFrom__(ObjectPrx from)
        {
            var b = (ObjectPrxHelperBase)from;
            con__ = b.con__;
            id__ = b.id__;
            oneway__ = b.oneway__;
        }

        public void ice_ping()
        {
            invoke__("ice_ping", 1, null, null);
        }

        public ObjectPrx ice_oneway()
        {
            return create__(con__, id__, true);
        }

        protected InputStream invoke__(string operation, byte mode, Dictionary<string, string> ctx, Action<OutputStream> write)
        {
            return con__.invoke(id__, operation, mode, ctx, write, oneway__);
        }
    }

    public class Connection
    {
        private static readonly byte[] magic = { (byte)'I', (byte)'c', (byte)'e', (byte)'P', 1, 0, 1, 0 };
        private const byte requestMsg = 0, replyMsg = 2, validateMsg = 3, closeMsg = 4;

        private readonly ObjectAdapter adapter;
        private readonly Socket socket;
        private readonly NetworkStream stream;
        private readonly Dictionary<int, TaskCompletionSource<InputStream>> pending = new Dictionary<int, TaskCompletionSource<InputStream>>();
        private int nextRequestId = 1;
        private bool closed;
        private Timer heartbeat;

        internal Connection(ObjectAdapter adapter, Socket socket)
        {
            this.adapter = adapter;
            this.socket = socket;
            socket.NoDelay = true;
            stream = new NetworkStream(socket);
        }

        public ObjectPrx createProxy(Identity id)
        {
            return ObjectPrxHelperBase.create__(this, id, false);
        }

        public override string ToString()
        {
            try
            {
                return "local address = " + socket.LocalEndPoint + "\nremote address = " + socket.RemoteEndPoint;
            }
            catch (Exception)
            {
                return "closed connection";
            }
        }

        /// <summary>
        /// Validates the connection, then reads messages on a thread of its own; requests are dispatched off it.
        /// </summary>
        internal void start()
        {
            // A peer that left (or a shutdown) before the validate message went out ends the connection here.
            try
            {
                send(validateMsg, null);
            }
            catch (LocalException ex)
            {
                close(ex);
                return;
            }
            // With Ice.ACM.Heartbeat set, a validate message goes out every 30 seconds to keep the peer's connection alive.
            if (adapter.communicator.properties.getProperty("Ice.ACM.Heartbeat") == "3")
            {
                // Only the value 3 turns on heartbeats in this stub; the values 1 and 2 send none
                // here, while in Ice they send heartbeats on invocation or when idle.
                heartbeat = new Timer(s => { try { send(validateMsg, null); } catch (Exception) { } }, null, 30000, 30000);
            }
            var reading = new Thread(readLoop);
            reading.IsBackground = true;
            reading.Name = "Ice connection";
            reading.Start();
        }

        private void readLoop()
        {
            try
            {
                while (true)
                {
                    byte[] header = readFully(14);
                    // Only the four magic bytes are checked; the protocol and encoding versions
                    // and the compression flag are not, where Ice rejects unsupported versions and
                    // can read compressed messages.
                    for (int i = 0; i < 4; i++)
                    {
                        if (header[i] != magic[i])
                        {
                            throw new LocalException("bad magic in message header");
                        }
                    }
                    byte type = header[8];
                    byte[] body = readFully(BitConverter.ToInt32(header, 10) - 14);
                    // Batch requests (type 1) and validate messages are read and dropped here,
                    // while Ice dispatches each request in a batch.
                    if (type == requestMsg)
                    {
                        ThreadPool.QueueUserWorkItem(s =>
                        {
                            try
                            {
                                dispatch(new InputStream(body, 0));
                            }
                            catch (Exception ex)
                            {
                                close(ex);
                            }
                        });
                    }
                    else if (type == replyMsg)
                    {
                        reply(new InputStream(body, 0));
                    }
                    else if (type == closeMsg)
                    {
                        close(null);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                close(ex);
            }
        }

        private byte[] readFully(int size)
        {
            byte[] buf = new byte[size];
            for (int n = 0; n < size;)
            {
                int r = stream.Read(buf, n, size - n);
                if (r <= 0)
                {
                    throw new LocalException("connection lost: the peer closed the connection");
                }
                n += r;
            }
            return buf;
        }

        private void send(byte type, OutputStream body)
        {
            int size = 14 + (body == null ? 0 : (int)body.ms.Length);
            var msg = new MemoryStream(size);
            msg.Write(magic, 0, magic.Length);
            msg.WriteByte(type);
            msg.WriteByte(0);
            msg.Write(BitConverter.GetBytes(size), 0, 4);
            if (body != null)
            {
                body.ms.WriteTo(msg);
            }
            lock (stream)
            {
                if (closed)
                {
                    throw new LocalException("connection closed: " + this);
                }
                try
                {
                    stream.Write(msg.GetBuffer(), 0, size);
                }
                catch (Exception ex)
                {
                    throw new LocalException("connection lost: " + ex.Message, ex);
                }
            }
        }

        private void dispatch(InputStream is__)
        {
            int requestId = is__.readInt();
            var current = new Current();
            current.con = this;
            current.id = new Identity();
            current.id.read__(is__);
            // Facet names are read and thrown away, so the servant is found by identity alone; Ice
            // looks servants up by identity and facet.
            for (int facets = is__.readSize(); facets > 0; facets--)
            {
                is__.readString();
            }
            current.operation = is__.readString();
            // The operation mode is read and dropped, so Current has no mode here, where Ice
            // passes it to the servant in Current.mode.
            is__.readByte();
            // The request context is read and discarded, so the servant sees no context here,
            // while Ice gives it to the servant in Current.ctx.
            for (int ctx = is__.readSize(); ctx > 0; ctx--)
            {
                is__.readString();
                is__.readString();
            }
            byte major, minor;
            InputStream args = is__.readEncaps(out major, out minor);
            var inS = new IceInternal.Incoming(this, requestId, major, minor, args);
            ObjectImpl servant = adapter.find(current.id);
            try
            {
                if (servant == null)
                {
                    inS.notExist(2, current);
                }
                else if (!servant.dispatch__(inS, current))
                {
                    inS.notExist(4, current);
                }
            }
            catch (Exception ex)
            {
                inS.fail(ex);
            }
        }

        /// <summary>
        /// Writes a reply: status 0 with the results in an encapsulation, other statuses with what write puts.
        /// </summary>
        internal void sendReply(int requestId, byte status, Action<OutputStream> write)
        {
            var os = new OutputStream();
            os.writeInt(requestId);
            os.writeByte(status);
            write(os);
            try
            {
                send(replyMsg, os);
            }
            catch (LocalException ex)
            {
                warn("cannot send reply: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a request to the object that the peer serves on this connection; a twoway request waits for its reply.
        /// </summary>
        internal InputStream invoke(Identity id, string operation, byte mode, Dictionary<string, string> ctx, Action<OutputStream> write, bool oneway)
        {
            int requestId = 0;
            var result = new TaskCompletionSource<InputStream>();
            if (!oneway)
            {
                lock (pending)
                {
                    requestId = nextRequestId++;
                    pending[requestId] = result;
                }
            }
            var os = new OutputStream();
            os.writeInt(requestId);
            id.write__(os);
            os.writeSize(0);
            os.writeString(operation);
            os.writeByte(mode);
            os.writeSize(ctx == null ? 0 : ctx.Count);
            if (ctx != null)
            {
                foreach (var pair in ctx)
                {
                    os.writeString(pair.Key);
                    os.writeString(pair.Value);
                }
            }
            os.writeEncaps(1, 1, write);
            try
            {
                send(requestMsg, os);
            }
            catch (LocalException)
            {
                lock (pending)
                {
                    pending.Remove(requestId);
                }
                throw;
            }
            return oneway ? null : result.Task.GetAwaiter().GetResult();
        }

        private void reply(InputStream is__)
        {
            int requestId = is__.readInt();
            byte status = is__.readByte();
            TaskCompletionSource<InputStream> result;
            lock (pending)
            {
                if (!pending.TryGetValue(requestId, out result))
                {
                    return;
                }
                pending.Remove(requestId);
            }
            byte major, minor;
            // Every non-zero status ends in a plain LocalException in this stub, where Ice raises
            // a matching exception, such as ObjectNotExistException for status 2 or
            // UnknownException for 7, and reads a user exception from status 1.
            if (status == 0)
            {
                result.SetResult(is__.readEncaps(out major, out minor));
            }
            else if (status >= 5)
            {
                result.SetException(new LocalException("unknown exception: " + is__.readString()));
            }
            else
            {
                result.SetException(new LocalException("request failed with reply status " + status));
            }
        }

        /// <summary>
        /// Closes the socket once and fails the requests still waiting; reason is null for an orderly close.
        /// </summary>
        internal void close(Exception reason)
        {
            string description = ToString();
            lock (stream)
            {
                if (closed)
                {
                    return;
                }
                closed = true;
                if (heartbeat != null)
                {
                    heartbeat.Dispose();
                }
                socket.Close();
            }
            adapter.removeConnection(this);
            var lost = new LocalException("connection closed: " + (reason == null ? "orderly close" : reason.Message));
            lock (pending)
            {
                foreach (var result in pending.Values)
                {
                    result.TrySetException(lost);
                }
                pending.Clear();
            }
            if (reason != null)
            {
                warn("connection exception:\n" + reason.Message + "\n" + description);
            }
        }

        private void warn(string message)
        {
            if (adapter.communicator.properties.getProperty("Ice.Warn.Connections") == "1" && adapter.communicator.logger != null)
            {
                adapter.communicator.logger.warning(message);
            }
        }
    }
}

namespace IceInternal
{
    using Ice;

    /// <summary>
    /// One incoming request: its parameters, and its reply, sent at most once.
    /// </summary>
    public class Incoming
    {
        private readonly Connection con;
        private readonly int requestId;
        private readonly byte major, minor;
        private readonly InputStream params__;
        private int replied;

        internal Incoming(Connection con, int requestId, byte major, byte minor, InputStream params__)
        {
            this.con = con;
            this.requestId = requestId;
            this.major = major;
            this.minor = minor;
            this.params__ = params__;
        }

        public InputStream startReadParams()
        {
            return params__;
        }

        private bool replyOnce()
        {
            return Interlocked.Exchange(ref replied, 1) == 0 && requestId != 0;
        }

        public void ok(Action<OutputStream> write)
        {
            if (replyOnce())
            {
                con.sendReply(requestId, 0, os => os.writeEncaps(major, minor, write));
            }
        }

        /// <summary>
        /// Answers with an unknown exception that carries the exception's text.
        /// </summary>
        public void fail(Exception ex)
        {
            // Every exception is answered as status 7, unknown exception, whereas Ice answers a
            // user exception with status 1 and some local exceptions with statuses of their own.
            if (replyOnce())
            {
                con.sendReply(requestId, 7, os => os.writeString(ex.ToString()));
            }
        }

        /// <summary>
        /// Answers object not exist (2) or operation not exist (4).
        /// </summary>
        internal void notExist(byte status, Current current)
        {
            if (replyOnce())
            {
                con.sendReply(requestId, status, os =>
                {
                    current.id.write__(os);
                    os.writeSize(0);
                    os.writeString(current.operation);
                });
            }
        }
    }

    /// <summary>
    /// Base of the AMD callbacks: the servant answers later, from any thread.
    /// </summary>
    public abstract class IncomingAsync : AMDCallback
    {
        private readonly Incoming inS__;

        protected IncomingAsync(Incoming inS__)
        {
            this.inS__ = inS__;
        }

        protected void ok__(Action<OutputStream> write)
        {
            inS__.ok(write);
        }

        public void ice_exception(Exception ex)
        {
            inS__.fail(ex);
        }
    }
}
