// Stand-in for the maker's CommonLang library (served nowhere): only the logging members Pomelo calls.
using System;

namespace CommonLang.Log
{
    /// <summary>
    /// A logger with a level mask. Level bits: DEBUG 2, INFO 16, WARN 32, ERROR 64; a level logs
    /// when its bit is set in the mask. Every bit is on until SetLevel is called.
    /// </summary>
    public abstract class Logger
    {
        public const uint DEBUG = 2u;
        public const uint INFO = 16u;
        public const uint WARN = 32u;
        public const uint ERROR = 64u;

        private uint levelMask = uint.MaxValue;

        public void SetLevel(uint mask)
        {
            levelMask = mask;
        }

        public bool IsLevelEnable(uint level)
        {
            return (levelMask & level) != 0;
        }

        public void Debug(object msg) { LogLevelInternal(DEBUG, msg, null, null); }
        public void Debug(object msg, Exception err) { LogLevelInternal(DEBUG, msg, null, err); }
        public void Info(object msg) { LogLevelInternal(INFO, msg, null, null); }
        public void Info(object msg, Exception err) { LogLevelInternal(INFO, msg, null, err); }
        public void Warn(object msg) { LogLevelInternal(WARN, msg, null, null); }
        public void Warn(object msg, Exception err) { LogLevelInternal(WARN, msg, null, err); }
        public void Error(object msg) { LogLevelInternal(ERROR, msg, null, null); }
        public void Error(object msg, Exception err) { LogLevelInternal(ERROR, msg, null, err); }

        // Writes one already formatted message at the given level.
        public abstract void LogLevel(uint level, string msg, Exception err = null);

        /// <summary>
        /// Drops the message when its level is off, otherwise formats it (string.Format when args
        /// has items) and passes it to LogLevel.
        /// </summary>
        protected virtual void LogLevelInternal(uint level, object msg, object[] args, Exception exception)
        {
            if (!IsLevelEnable(level))
            {
                return;
            }
            string text;
            if (args != null && args.Length > 0)
            {
                text = string.Format(msg?.ToString() ?? "", args);
            }
            else
            {
                text = msg?.ToString();
            }
            LogLevel(level, text, exception);
        }

    }

    /// <summary>
    /// The logger used before any factory is set: writes "[LEVEL] name - message" to the console.
    /// </summary>
    public class ConsoleLogger : Logger
    {
        private readonly string name;

        public ConsoleLogger(string name)
        {
            this.name = name;
        }

        public override void LogLevel(uint level, string msg, Exception err = null)
        {
            string levelName = level == DEBUG ? "DEBUG" : level == INFO ? "INFO" : level == WARN ? "WARN" : level == ERROR ? "ERROR" : "LEVEL" + level;
            Console.WriteLine("[" + levelName + "] " + name + " - " + msg);
            if (err != null)
            {
                Console.WriteLine(err);
            }
        }
    }

    /// <summary>
    /// Creates loggers through the factory set by SetFactory, or console loggers before that.
    /// </summary>
    public abstract class LoggerFactory
    {
        private static readonly object sync = new object();
        private static LoggerFactory factory;

        public static void SetFactory(LoggerFactory f)
        {
            lock (sync)
            {
                factory = f;
            }
        }

        public static Logger GetLogger(string name)
        {
            LoggerFactory f;
            lock (sync)
            {
                f = factory;
            }
            if (f == null)
            {
                return new ConsoleLogger(name);
            }
            return f.CreateLogger(name);
        }

        protected abstract Logger CreateLogger(string name);
    }
}
