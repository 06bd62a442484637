// Stand-in for ZeroC Ice for .NET 3.6 (not served by NuGet here): only the members Pomelo and BattleIce call.
// The runtime objects: application, communicator, adapter, properties, logger, identities and results.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ice
{
    public class Identity
    {
        public string name = "";
        public string category = "";

        public void read__(InputStream is__)
        {
            name = is__.readString();
            category = is__.readString();
        }

        public void write__(OutputStream os__)
        {
            os__.writeString(name);
            os__.writeString(category);
        }

        internal string key__()
        {
            return category + "/" + name;
        }
    }

    public class Current
    {
        public Connection con;
        public Identity id;
        public string operation;
    }

    public interface Logger
    {
        void print(string message);
        void trace(string category, string message);
        void warning(string message);
        void error(string message);
        string getPrefix();
        Logger cloneWithPrefix(string prefix);
    }

    public class Properties
    {
        private readonly Dictionary<string, string> props = new Dictionary<string, string>();

        public void setProperty(string key, string value)
        {
            lock (props)
            {
                props[key] = value;
            }
        }

        public string getProperty(string key)
        {
            lock (props)
            {
                string value;
                return props.TryGetValue(key, out value) ? value : "";
            }
        }
    }

    public static class Util
    {
        public static Properties createProperties()
        {
            return new Properties();
        }
    }

    public class InitializationData
    {
        public Properties properties;
        public Logger logger;
    }

    public class LocalException : Exception
    {
        public LocalException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public interface AMDCallback
    {
        void ice_exception(Exception ex);
    }

    public delegate void AsyncCallback(AsyncResult r);

    /// <summary>
    /// An invocation running on a task; the callback, if any, runs once it completes.
    /// </summary>
    public class AsyncResult
    {
        private readonly Task task;
        public readonly object cookie;

        public AsyncResult(Task task, AsyncCallback cb, object cookie)
        {
            this.task = task;
            this.cookie = cookie;
            if (cb != null)
            {
                task.ContinueWith(t => cb(this));
            }
        }

        /// <summary>
        /// Waits for the invocation and throws its exception, as an end_ method does.
        /// </summary>
        public void wait__()
        {
            task.GetAwaiter().GetResult();
        }
    }

    public class AsyncResult<T> : AsyncResult
    {
        public AsyncResult(Task task, AsyncCallback cb, object cookie) : base(task, cb, cookie)
        {
        }
    }

    public abstract class Application
    {
        private static Communicator communicator_;

        public abstract int run(string[] args);

        /// <summary>
        /// Creates the communicator, runs the application and destroys the communicator afterwards.
        /// </summary>
        public int main(string[] args, InitializationData initData)
        {
            // Command-line args reach run only and set no properties here, unlike Ice, whose
            // Application.main reads --Ice options from them into the communicator's properties.
            communicator_ = new Communicator(initData ?? new InitializationData());
            int status = 1;
            try
            {
                status = run(args);
            }
            catch (Exception ex)
            {
                communicator_.logger.error(appName() + ": " + ex);
            }
            communicator_.destroy();
            return status;
        }

        public static Communicator communicator()
        {
            return communicator_;
        }

        public static string appName()
        {
            return AppDomain.CurrentDomain.FriendlyName;
        }
    }

    public class Communicator
    {
        internal readonly Properties properties;
        internal readonly Logger logger;
        private readonly List<ObjectAdapter> adapters = new List<ObjectAdapter>();
        private readonly ManualResetEvent shutdownEvent = new ManualResetEvent(false);

        internal Communicator(InitializationData initData)
        {
            properties = initData.properties ?? Util.createProperties();
            // A null logger stays null here, unlike Ice, which falls back to its default logger
            // when InitializationData names none.
            logger = initData.logger;
        }

        /// <summary>
        /// The adapter listens on the endpoint in the property NAME.Endpoints ("tcp -h HOST -p PORT"),
        /// at Ice.Default.Host when the endpoint names no host.
        /// </summary>
        public ObjectAdapter createObjectAdapter(string name)
        {
            string host = properties.getProperty("Ice.Default.Host");
            int port = 0;
            string[] words = properties.getProperty(name + ".Endpoints").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Only the -h and -p words are read, and when several endpoints are listed the last of
            // each wins; Ice parses every endpoint and its other options, such as -t.
            for (int i = 0; i + 1 < words.Length; i++)
            {
                if (words[i] == "-h")
                {
                    host = words[i + 1];
                }
                else if (words[i] == "-p")
                {
                    port = int.Parse(words[i + 1]);
                }
            }
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                address = host == "" ? IPAddress.Any : Dns.GetHostAddresses(host)[0];
            }
            var adapter = new ObjectAdapter(this, new IPEndPoint(address, port));
            lock (adapters)
            {
                adapters.Add(adapter);
            }
            return adapter;
        }

        public Identity stringToIdentity(string str)
        {
            int slash = str.IndexOf('/');
            var id = new Identity();
            // No escape sequences are decoded here, unlike Ice's stringToIdentity.
            id.name = str.Substring(slash + 1);
            id.category = slash < 0 ? "" : str.Substring(0, slash);
            return id;
        }

        public void waitForShutdown()
        {
            shutdownEvent.WaitOne();
        }

        /// <summary>
        /// Closes every adapter's listener and connections, and wakes waitForShutdown.
        /// </summary>
        public void shutdown()
        {
            lock (adapters)
            {
                foreach (var adapter in adapters)
                {
                    adapter.deactivate();
                }
                adapters.Clear();
            }
            shutdownEvent.Set();
        }

        public void destroy()
        {
            shutdown();
        }
    }

    public class ObjectAdapter
    {
        internal readonly Communicator communicator;
        private readonly IPEndPoint endpoint;
        private readonly Dictionary<string, ObjectImpl> servants = new Dictionary<string, ObjectImpl>();
        private readonly List<Connection> connections = new List<Connection>();
        private TcpListener listener;

        internal ObjectAdapter(Communicator communicator, IPEndPoint endpoint)
        {
            this.communicator = communicator;
            this.endpoint = endpoint;
        }

        public void add(ObjectImpl servant, Identity id)
        {
            lock (servants)
            {
                // A second servant for the same identity silently replaces the first here, where
                // Ice throws AlreadyRegisteredException.
                servants[id.key__()] = servant;
            }
        }

        internal ObjectImpl find(Identity id)
        {
            lock (servants)
            {
                ObjectImpl servant;
                return servants.TryGetValue(id.key__(), out servant) ? servant : null;
            }
        }

        /// <summary>
        /// Starts listening; each accepted socket becomes a connection with its own read loop.
        /// </summary>
        public void activate()
        {
            listener = new TcpListener(endpoint);
            listener.Start();
            var accepting = new Thread(() =>
            {
                while (true)
                {
                    Socket socket;
                    try
                    {
                        socket = listener.AcceptSocket();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var con = new Connection(this, socket);
                    lock (connections)
                    {
                        connections.Add(con);
                    }
                    con.start();
                }
            });
            accepting.IsBackground = true;
            accepting.Name = "Ice accept";
            accepting.Start();
        }

        internal void removeConnection(Connection con)
        {
            lock (connections)
            {
                connections.Remove(con);
            }
        }

        internal void deactivate()
        {
            if (listener != null)
            {
                listener.Stop();
            }
            List<Connection> open;
            lock (connections)
            {
                open = new List<Connection>(connections);
            }
            foreach (var con in open)
            {
                con.close(null);
            }
        }
    }
}
