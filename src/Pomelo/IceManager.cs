/*
 * Hosts the Ice server and keeps one session per game server id. Start stores the servant map,
 * sets the communicator properties and runs Ice.Application.main on its own thread; main calls
 * run, which registers each servant on the CSharp adapter and blocks until Stop shuts the
 * communicator down. A game server binds first through setCallback, which records its callback
 * proxies and UUID in callbacks. Only after that can setFastSession attach a socket session to the
 * same entry. Every read and write of callbacks in this class is done under a lock on that map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CommonLang;
using BattleIce;
using CommonLang.Log;
using System.Web.Helpers;
using System.Threading;
using Pomelo.CYVATROModule;

namespace Pomelo
{
    /// <summary>
    /// Per-game-server state: the UUID of the instance that bound last, its two callback proxies,
    /// its socket session and the notifications that are waiting to be resent.
    /// </summary>
    public class ICEZoneSession
    {
        /// <summary>
        /// Compared by IceManager.setCallback to tell a reconnect of the same instance from a new
        /// instance that reuses the same game server id.
        /// </summary>
        public string srvUUID;
        public ZoneManagerCallbackPrx client;
        public ZoneManagerCallbackPrx callback;
        public IFastSession fastSession;
        private Logger log = LoggerFactory.GetLogger("ICEZoneSession");
        public int failTimes = 0;
        /// <summary>
        /// Filled by the zone when a notification fails; drained only by RetryFailNotifys, which
        /// drops entries older than two minutes.
        /// </summary>
        public ConcurrentQueue<ICENotifyData> notifyFailData = new ConcurrentQueue<ICENotifyData>();

        /// <summary>
        /// The try only wraps field assignments, so the catch is there just to log anything
        /// unexpected.
        /// </summary>
        public ICEZoneSession(string srvUUID, ZoneManagerCallbackPrx client, ZoneManagerCallbackPrx callback)
        {
            try
            {
                this.srvUUID = srvUUID;
                this.client = client;
                this.callback = callback;

                failTimes = 0;
            }
            catch (Exception err)
            {
                log.Error("ICEZoneSession create catch :" + err);
            }
        }

        /// <summary>
        /// Replaces any earlier session without checking it; IceManager.setFastSession checks
        /// whether that session is still connected before it calls this.
        /// </summary>
        public bool setFastSession(IFastSession session)
        {
            fastSession = session;
            failTimes = 0;
            return true;
        }

        /// <summary>
        /// Resends queued notifications through the current callback proxy, which
        /// IceManager.setCallback has just replaced. Each entry is dequeued before the time check,
        /// so skipped entries are dropped and not re-queued.
        /// </summary>
        public void RetryFailNotifys()
        {
            try
            {
                // A ping failure here is only logged. The second ping inside the next try decides
                // whether the queue is processed at all.
                callback.ice_ping();
            }
            catch ( Exception err)
            {
                log.Warn("RetryFailNotifys ping 异常：", err);
            }

            try
            {
                log.Info("RetryFailNotifys start begin 1: " + notifyFailData.Count);
                // If this ping throws, the loop never runs and every queued entry stays in the
                // queue.
                callback.ice_ping();

                // Only entries that failed within the last two minutes are resent.
                long overTime = TimeUtil.GetTimestampMS() - 120000;
                // Example: now = 1,000,000 ms gives a cutoff of 880,000. An entry that failed at
                // 900,000 is resent, and one that failed at 850,000 is dropped. If eventNotify
                // throws partway through, the dequeued entry is lost and the rest stay queued.
                while (notifyFailData.Count > 0)
                {
                    ICENotifyData data;
                    if (notifyFailData.TryDequeue(out data) && overTime < data.failTime)
                    {
                        log.Info("RetryFailNotifys start begin 2: " + notifyFailData.Count + ", " + data.name + ", " + data.jsonData + ", time: " + data.failTime);
                        callback.eventNotify(data.name, data.jsonData);
                    }
                    else
                    {
                        log.Info("RetryFailNotifys start begin 3 skip: " + notifyFailData.Count + ", " + data.name + ", " + data.jsonData + ", time: " + data.failTime);
                    }
                }
            }
            catch (Exception err)
            {
                log.Error("RetryFailNotifys catch: " + err.Message, err);
            }
        }

    }

    public class IceManager : Ice.Application
    {
        private Logger log = LoggerFactory.GetLogger("IceManager");
        /// <summary>
        /// Maps a game server id (the callback identity name) to its session. It is guarded by
        /// locking on itself.
        /// </summary>
        private HashMap<string, ICEZoneSession> callbacks = new HashMap<string, ICEZoneSession>();
        private static IceManager _instance;
        /// <summary>
        /// Servants keyed by identity name. Start sets it before the Ice thread starts, because run
        /// reads it.
        /// </summary>
        private Dictionary<string, Ice.ObjectImpl> proxys;

        private IceManager()
        {
        }

        public ICEZoneSession getCallback(string gameServerId)
        {
            lock (callbacks)
            {
                return callbacks.Get(gameServerId);
            }
        }

        /// <summary>
        /// Outcomes: an existing entry whose callback still answers a ping gives ALREADY_EXISTS
        /// (-1). A dead callback is swapped in place, giving JOIN_RECONNECT (1) when the UUID
        /// matches and JOIN_OK (0) when it differs. If there is no entry, or its callback is null,
        /// a fresh session is stored and JOIN_OK is returned.
        /// </summary>
        public int setCallback(string gameServerId, string srvUUID, ZoneManagerCallbackPrx client, ZoneManagerCallbackPrx callback)
        {
            lock (callbacks)
            {
                ICEZoneSession ice = callbacks.Get(gameServerId);
                if (ice != null && ice.callback != null)
                {
                    //检测连接是否连接
                    //远端存在实现
                    try
                    {
                        ice.callback.ice_ping();
                        log.Error("已有服务器在线ice， 拒绝连接！");
                        return GSBindResult.ALREADY_EXISTS;
                        //远端连接已失效！
                    }
                    catch (Exception)
                    {
                        try
                        {
                            log.Error("ice连入，远端已经失效，重新设置！");
                            // Only the callback and UUID are replaced. The existing client proxy,
                            // socket session and failed-notification queue stay on the entry.
                            ice.callback = callback;
                            bool isReonnect = ice.srvUUID.Equals(srvUUID);
                            if (isReonnect)
                            {
                                // Queued notifications are replayed only when the same instance
                                // comes back. With a different UUID they stay queued until some
                                // later reconnect with a matching UUID.
                                ice.RetryFailNotifys();
                            }
                            ice.srvUUID = srvUUID;
                            return isReonnect ? GSBindResult.JOIN_RECONNECT : GSBindResult.JOIN_OK;
                        }
                        catch (Exception err)
                        {
                            log.Error("setCallback未处理异常：", err);
                            return GSBindResult.UNKOWN;
                        }
                    }
                }
                // This replaces any earlier entry for the id, which drops its socket session and
                // queued notifications.
                callbacks.Put(gameServerId, new ICEZoneSession(srvUUID, client, callback));
            }
            return GSBindResult.JOIN_OK;
        }

        /// <summary>
        /// Must follow a successful setCallback for the same id, since it never creates an entry.
        /// It refuses when the current socket session still reports being connected.
        /// </summary>
        public bool setFastSession(string gameServerId, IFastSession session)
        {
            lock (callbacks)
            {
                ICEZoneSession ice = callbacks.Get(gameServerId);
                if (ice != null)
                {
                    if (ice.fastSession != null && ice.fastSession.IsConnected())
                    {
                        log.Error("已有服务器在线socket：" + gameServerId + ", " + ice.fastSession.GetDescribe() + ", " + session.GetDescribe());
                        return false;
                    }
                    return ice.setFastSession(session);
                }
                log.Error("setFastSession 找不到ice信息：" + gameServerId + ", " + session.ConnectorId + ", " + session.GetDescribe());
                return false;
            }
        }

        /**单例**/
        public static IceManager instance() {
		    if (_instance == null) {
                _instance = new IceManager();
            }
		    return _instance;
	    }

        /**重写父类run方法**/
        public override int run(string[] args)
        {
            // Start always passes an empty argument array, so this branch can only be hit when run
            // is invoked in some other way.
            if (args.Length > 0)
            {
                log.Error(appName() + ": too many arguments");
                return 1;
            }

            //创建CSharp 对象适配器
            Ice.ObjectAdapter adapter = Ice.Application.communicator().createObjectAdapter("CSharp");
            // Each key becomes the identity name under which remote callers reach the servant.
            foreach (var pair in proxys)
            {
                log.Warn("add ice adapter: " + pair.Key);
                //将动态创建好的接口实现类填充到CSharp适配器中
                adapter.add(pair.Value, Ice.Application.communicator().stringToIdentity(pair.Key));
            }
            //激活CSharp适配器
            adapter.activate();
            log.Info("ICE started !");
            //进入请求处理队列
            Ice.Application.communicator().waitForShutdown();
            return 0;
        }

        /// <summary>
        /// This returns 0 straight away. Startup runs on the new thread, so adapter or endpoint
        /// errors do not show up in this return value.
        /// </summary>
        public int Start(IceConfig config, Dictionary<string, Ice.ObjectImpl> proxys)
        {
            this.proxys = proxys;

            Ice.InitializationData initData = new Ice.InitializationData();
            initData.logger = new IceLogger();
            // The whole config is printed as JSON through the Ice logger before any property is
            // applied.
            initData.logger.print(Json.Encode(config));
            initData.properties = Ice.Util.createProperties();
            // The property name must match the adapter name used in run for these endpoints to
            // take effect.
            initData.properties.setProperty("CSharp.Endpoints", "tcp -p " + config.port);
            initData.properties.setProperty("Ice.Default.Host", config.host);
            initData.properties.setProperty("Ice.Warn.Connections", config.isWarnConnections?"1":"0");                  // Print a warning when number of connections is close to the maximum
            initData.properties.setProperty("Ice.ACM.Close", "0");                       // Disable closing of idle connections by the Ice runtime
            initData.properties.setProperty("Ice.ACM.Heartbeat", "3");                   // Send heartbeats automatically
            initData.properties.setProperty("Ice.ThreadPool.Server.Size", "4");          // 4 server threads
            initData.properties.setProperty("Ice.ThreadPool.Server.SizeMax", "8");       // Up to 8 threads
            initData.properties.setProperty("Ice.MessageSizeMax", "10240");              // 10MB message size max
            initData.properties.setProperty("Ice.RetryIntervals", "0 500 2000 5000");    // Retries connections immediately, after 0.5, 2 and 5 seconds
            initData.properties.setProperty("Ice.Trace.Network", config.isTraceNetwork?"1":"0");
            initData.properties.setProperty("Ice.Trace.Protocol", config.isTraceProtocol ? "1" : "0");
            initData.properties.setProperty("Ice.Trace.Retry", "2");

            /*
             * By default, a server accepts connections on all endpoints defined by its adapters, which may
             * include multiple IP endpoints on multiple network interfaces. In some cases, it may be desirable
             * to limit this set of endpoints. For example, on a computer that is multi-homed or has multiple 
             * network adapters, you can configure a server to accept connections only on the endpoint for a 
             * specific network interface by setting the following property: Ice.Default.Host=10.10.10.10
             * Good to avoid multi-homed issue
             */
            Thread thread = new Thread(() =>
            {
                log.Warn("ICE starting at " + config.host + ":" + config.port);
                // Ice.Application.main creates the communicator from initData and then calls run
                // on this thread.
                this.main(new string[] { }, initData);
            });
            thread.Name = "ICE run";
            thread.Start();
            return 0;
        }

        public void Stop()
        {
            // shutdown releases waitForShutdown in run; destroy then tears down the communicator.
            Ice.Application.communicator().shutdown();
            Ice.Application.communicator().destroy();
        }

    }
}
