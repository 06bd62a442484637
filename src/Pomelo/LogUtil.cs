/*
 * Connects the CommonLang logging interface to log4net. PomeloLog configures log4net from an XML
 * file and gives every logger it creates the same level mask. Log4netLogger sends Debug and Info
 * only to log4net. Warn, Error and any other level also go to the console in colour, and loggers
 * named monitor have their message serialized to JSON first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CommonLang.Log;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Logger = CommonLang.Log.Logger;

namespace Pomelo
{
    public class PomeloLog : LoggerFactory
    {
        private uint logLevel;
        public PomeloLog(LogConfig config)
        {
            logLevel = config.level;
            // Zero means no mask was configured, so all eight low bits are set and every level is
            // enabled.
            if (logLevel == 0)
            {
                logLevel = 255;
            }
            Console.WriteLine("C# log level:" + LogLevels(logLevel) + ",configFile:" + config.configFile);
            log4net.Config.XmlConfigurator.Configure(new FileInfo(config.configFile));
        }

        /// <summary>
        /// Matches only when every bit of levelMask is set in level. Example: level 96 (64+32)
        /// matches WARN and ERROR, so LogLevels prints "[WARN ERROR ]".
        /// </summary>
        private string AddLevel(uint levelMask, uint level, string name)
        {
            if((level & levelMask)== levelMask)
            {
                return name + " ";
            }
            return "";
        }

        private string LogLevels(uint level)
        {
            string ret = "[";
            ret += AddLevel(2u, level, "DEBUG");
            ret += AddLevel(16u, level, "INFO");
            ret += AddLevel(32u, level, "WARN");
            ret += AddLevel(64u, level, "ERROR");
            return ret + "]";
        }


        protected override Logger CreateLogger(string name)
        {
            Log4netLogger logger = new Log4netLogger(LogManager.GetLogger(name));
            logger.SetLevel(logLevel);
            return logger;
        }


    }

    public class Log4netLogger : Logger
    {
        private readonly ILog logger;


        public Log4netLogger(ILog logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// 该字典内的值设置彩色输出（级别-颜色）
        /// </summary>
        private static readonly Dictionary<uint, ConsoleColor> logColor = new Dictionary<uint, ConsoleColor>
        {
            { 2u, ConsoleColor.Green },
            { 16u, ConsoleColor.White },
            { 32u, ConsoleColor.Yellow },
            { 64u, ConsoleColor.Red },
        };

        /// <summary>
        /// The colour is reset to white afterwards, so later console output is not tinted. Only the
        /// stack trace of err is printed, not its message.
        /// </summary>
        public void print2Console(uint level, string msg, Exception err = null)
        {
            //将日志打印到控制台
            if (logColor.TryGetValue(level, out ConsoleColor color))
            {
                Console.ForegroundColor = color;
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.White;
            }
            Console.WriteLine(msg);
            if (err != null)
            {
                Console.WriteLine(err.StackTrace);
            }
            Console.ForegroundColor = ConsoleColor.White;           
        }

        public override void LogLevel(uint level, string msg, Exception err = null)
        {
            switch (level)
            {
                case 2u:
                    logger.Debug(msg, err);
                    break;
                case 16u:
                    logger.Info(msg, err);
                    break;
                case 32u:
                    print2Console(level, msg, err);
                    logger.Warn(msg, err);
                    break;
                case 64u:
                    print2Console(level, msg, err);
                    logger.Error(msg, err);
                    break;
                // A level outside the four known bits, for example 8, is printed in white and
                // recorded as an error.
                default:
                    print2Console(level, msg, err);
                    logger.Error(msg, err);
                    break;
            }
        }

        protected override void LogLevelInternal(uint level, object msg, object[] args, Exception exception)
        {
            // The mask check happens before serialization, so a disabled level skips the JSON
            // work.
            if (IsLevelEnable(level))
            {
                if ("monitor".Equals(this.logger.Logger.Name))
                {
                    // The message object itself is serialized, so structured monitor records reach
                    // log4net as JSON strings.
                    string jsonStr = JsonConvert.SerializeObject(msg);
                    msg = jsonStr;
                }
                base.LogLevelInternal(level, msg, args, exception);
            }
            

        }
    }
}
