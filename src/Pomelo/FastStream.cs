/*
 * Defines a pluggable network stream that sends byte payloads to sessions and looks sessions up by
 * id, and holds one static instance chosen by type name. instance() returns null until init has
 * run. An empty name selects FuckFastStream, and a created object that is not a FastStream leaves
 * the instance null through the as-cast.
 */
using System;
using System.Collections.Concurrent;
using CommonLang.Log;
using CommonLang.Property;
using SuperSocket.Facility.Protocol;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Protocol;
namespace Pomelo
{
    public class FastStreamConfig
    {
        public int port = 3360;
    }
    public abstract class FastStream
    {
        static private FastStream _instance;
        public abstract IFastSession GetSessionByID(string sessionID);
        public abstract void Start(FastStreamConfig config, IZone zone);
        public abstract void Stop();
        public abstract void Send(IFastSession session, string uid, string instanceId, System.ArraySegment<byte> data);
        public static void init(string class_name)
        {
            if (string.IsNullOrEmpty(class_name)) {
                class_name = typeof(FuckFastStream).FullName;
            }
            _instance = ReflectionUtil.CreateInstance(ReflectionUtil.GetType(class_name)) as FastStream;
        }
        public static FastStream instance()
        {
            return _instance;
        }
    }
} // namespace Pomelo
