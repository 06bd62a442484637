/*
 * Holds settings for an Ice connection: a host that defaults to loopback, a port that defaults to
 * 0, and switches for warnings and tracing.
 */
using System.Collections.Concurrent;
using CommonLang;
using Ice;

namespace Pomelo
{
    public class IceConfig
    {
        public string host = "127.0.0.1";
        public int port ;
        public bool isWarnConnections = true;
        public bool isTraceNetwork = false;
        public bool isTraceProtocol = false;
    }
} // namespace Pomelo
