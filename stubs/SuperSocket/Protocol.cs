// Stand-in for the SuperSocket 1.6 server (not served by NuGet here): only the members Pomelo calls.
using System;
using System.Net;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Protocol;
namespace SuperSocket.SocketBase.Protocol
{
    public interface IRequestInfo
    {
        string Key { get; }
    }
    public class BinaryRequestInfo : IRequestInfo
    {
        public string Key { get; private set; }
        public byte[] Body { get; private set; }
        public BinaryRequestInfo(string key, byte[] body)
        {
            Key = key;
            Body = body;
        }
    }
    // The server hands every chunk it reads to Filter, which reports each complete request, in order, through onRequest.
    public interface IReceiveFilter<TRequestInfo> where TRequestInfo : IRequestInfo
    {
        void Filter(byte[] data, int offset, int length, Action<TRequestInfo> onRequest);
    }
    public interface IReceiveFilterFactory<TRequestInfo> where TRequestInfo : IRequestInfo
    {
        IReceiveFilter<TRequestInfo> CreateFilter(IAppServer appServer, IAppSession appSession, IPEndPoint remoteEndPoint);
    }
} // namespace SuperSocket.SocketBase.Protocol
namespace SuperSocket.Facility.Protocol
{
    // A frame is a header of headerSize bytes followed by a body whose length the header tells.
    public abstract class FixedHeaderReceiveFilter<TRequestInfo> : IReceiveFilter<TRequestInfo> where TRequestInfo : IRequestInfo
    {
        private readonly byte[] header;
        private int headerFilled;
        private byte[] body;
        private int bodyFilled;
        protected FixedHeaderReceiveFilter(int headerSize)
        {
            header = new byte[headerSize];
        }
        protected abstract int GetBodyLengthFromHeader(byte[] header, int offset, int length);
        protected abstract TRequestInfo ResolveRequestInfo(ArraySegment<byte> header, byte[] bodyBuffer, int offset, int length);
        public void Filter(byte[] data, int offset, int length, Action<TRequestInfo> onRequest)
        {
            while (length > 0)
            {
                if (headerFilled < header.Length)
                {
                    int n = Math.Min(header.Length - headerFilled, length);
                    Buffer.BlockCopy(data, offset, header, headerFilled, n);
                    headerFilled += n;
                    offset += n;
                    length -= n;
                    if (headerFilled < header.Length)
                    {
                        return;
                    }
                    body = new byte[GetBodyLengthFromHeader(header, 0, header.Length)];
                    bodyFilled = 0;
                }
                // Reached with a whole header: a body of length 0 completes here even when no byte is left.
                int m = Math.Min(body.Length - bodyFilled, length);
                Buffer.BlockCopy(data, offset, body, bodyFilled, m);
                bodyFilled += m;
                offset += m;
                length -= m;
                if (bodyFilled == body.Length)
                {
                    headerFilled = 0;
                    TRequestInfo request = ResolveRequestInfo(new ArraySegment<byte>(header), body, 0, body.Length);
                    body = null;
                    onRequest(request);
                }
            }
        }
    }
} // namespace SuperSocket.Facility.Protocol
