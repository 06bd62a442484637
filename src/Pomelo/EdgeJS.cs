/*
 * Starts and stops a game server from a host that passes in dynamic configuration objects. init
 * copies the host's settings into typed config objects, then runs open on a pool thread. open
 * loads DLLs from the start path, sets up logging and reads class_config.properties from that same
 * folder. It then builds and starts the zone, FastStream and Ice in that order, handing the zone
 * to the other two. fini runs close, which stops them in reverse, using the zone kept in a static
 * field.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Pomelo
{
    public class EdgeJS {
        
        /// <summary>
        /// Static, so close on any instance sees the zone started by any open; it stays null until
        /// open reaches zone creation.
        /// </summary>
        static IZone zone = null;
        CommonLang.Log.Logger log = null;
        /// <summary>
        /// This flag is per instance and is set before any startup step, so a startup that fails
        /// partway still blocks a second open on this instance.
        /// </summary>
        private bool isInit = false;
        private static Object locker = new Object();
        public int open(ZoneConfig zoneConfig,LogConfig logConfig ,IceConfig iceConfig ,FastStreamConfig fastStreamConfig) {
            // The lock object is static, so open calls from different instances run one at a time.
            lock (locker) {
                Console.WriteLine("----------------------- 启动服务【" + logConfig.serverId + "】, (" + fastStreamConfig.port + ", " + iceConfig.port + ")");

                if (isInit) {
                    log?.Error("重复启动游戏！");
                    return 0;
                }

                isInit = true;

                // 加载Dll
                CommonLang.Property.ReflectionUtil.LoadDlls(new System.IO.DirectoryInfo(zoneConfig.startPath));

                // A failure here is only printed: startup continues and GetLogger below uses
                // whatever factory is then set.
                try {
                    Console.WriteLine("----------------------- 创建日志");
                    CommonLang.Log.LoggerFactory.SetFactory(new PomeloLog(logConfig));
                }
                catch (Exception e) {
                    Console.WriteLine(e.Message);
                }

                log = CommonLang.Log.LoggerFactory.GetLogger("PomeloService");
                // 配置文件
                CommonLang.Properties prop = CommonLang.Properties.LoadFromResource(zoneConfig.startPath + "/class_config.properties", "=");
              
                Console.WriteLine("----------------------- 启动场景管理器");
                var zoneName = prop.Get("zone");
                // The implementation class is the one named by the zone key. It must start before
                // FastStream and Ice, since both are handed it.
                zone = CommonLang.Property.ReflectionUtil.CreateInterface<IZone>(zoneName);
                zone.Start(zoneConfig);
              
                Console.WriteLine("----------------------- 启动FastStream");
                FastStream.init(prop.Get("faststream"));
                FastStream.instance().Start(fastStreamConfig, zone);
             
                Console.WriteLine("----------------------- 启动Ice");
                var objs = new Dictionary<string, Ice.ObjectImpl>();
                // Added before the configured entries, so a configured key named zoneManager
                // replaces it.
                objs["zoneManager"] = new ZoneManagerI(zone);

                // ice对象
                var iceObj = prop.SubProperties("ice.");
                foreach (var obj in iceObj.Keys) {
                    log.Info(string.Format("load Ice Imp {0} = {1}", obj, iceObj[obj]));
                    objs[obj] = CommonLang.Property.ReflectionUtil.CreateInterface<Ice.ObjectImpl>(iceObj[obj]);
                }

                IceManager.instance().Start(iceConfig, objs);
            }

			return 0;
		}

		public int close()
		{
            // Services stop in the reverse of their start order: Ice first, then FastStream, then
            // the zone they both use. Nothing was started while the zone is not there.
            if (zone == null) {
                return 0;
            }
            IceManager.instance().Stop();
            FastStream.instance().Stop();
            zone.Stop();
			return 0;
		}

        public async Task<object> init(dynamic input) {

            var zoneConfig = new ZoneConfig();
            var logConfig = new LogConfig();
            var iceConfig = new IceConfig();
            var fastStreamConfig = new FastStreamConfig();

            try {
                zoneConfig.startPath = input.zoneConfig.startPath;
                zoneConfig.assetPath = input.zoneConfig.assetPath;

                fastStreamConfig.port = input.fastStreamConfig.port;

                logConfig.configFile = input.logConfig.configFile;
                logConfig.outputPath = input.logConfig.outputPath;
                // The host's numeric value is converted to uint explicitly, because the member is
                // read through dynamic.
                logConfig.level = (uint)input.logConfig.level;
                logConfig.serverId = input.logConfig.serverId;

                iceConfig.host = input.iceConfig.host;
                iceConfig.port = input.iceConfig.port;

                // These flags are optional: the first missing one ends this block, leaving it and
                // any later flags at their defaults, and the settings read above are kept.
                try {
                    iceConfig.isWarnConnections = input.iceConfig.isWarnConnections;
                    iceConfig.isTraceNetwork = input.iceConfig.isTraceNetwork;
                    iceConfig.isTraceProtocol = input.iceConfig.isTraceProtocol;
                }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
            catch (Exception e) {
                // If a required setting is missing, open is never called, and the caller gets the
                // error.
                Console.Error.WriteLine(e);
                throw;
            }

            // open blocks under the lock while services start, so it runs on a pool thread; the
            // caller awaits its int result boxed as object.
            return await Task.Run(()=> { 
                return open(zoneConfig, logConfig , iceConfig , fastStreamConfig);
            });
        }

        public async Task<object> fini(dynamic input) {
            // Shutdown likewise runs on a pool thread and returns close's int result boxed as
            // object.
            return await Task.Run(() => close());
        }
    }
}
