/*
 * Holds a named notification with its JSON payload and stamps failTime with the current
 * millisecond timestamp when it is constructed.
 */
using System.Collections.Concurrent;
using CommonLang;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Protocol;

namespace Pomelo
{
    public class ICENotifyData
    {
        public string name;
        public string jsonData;
        public long failTime;
        public ICENotifyData(string name, string jsonData)
        {
            this.name = name;
            this.jsonData = jsonData;
            failTime = TimeUtil.GetTimestampMS();
        }
    }
} // namespace Pomelo
