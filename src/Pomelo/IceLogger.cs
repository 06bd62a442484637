/*
 * Adapts Ice's logger interface to the log4net logger named "Ice". print, warning and error map to
 * Info, Warn and Error, and both prefix operations throw NotSupportedException.
 */
using System;
using System.Collections.Concurrent;
using CommonLang;
using log4net;

namespace Pomelo
{
    public class IceLogger : Ice.Logger
    {
        ILog logger;
        public IceLogger()
        {
            logger = LogManager.GetLogger("Ice");
        }
        public Ice.Logger cloneWithPrefix(string prefix)
        {
            throw new NotSupportedException();
        }

        public void error(string message)
        {
            logger.Error(message);
        }

        public string getPrefix()
        {
            throw new NotSupportedException();
        }

        public void print(string message)
        {
            logger.Info(message);
        }

        /// <summary>
        /// Both category and message are ignored, so Ice trace output never reaches the log.
        /// </summary>
        public void trace(string category, string message)
        {
            
        }

        public void warning(string message)
        {
            logger.Warn(message);
        }
    }
} // namespace Pomelo
