/*
 * Plain settings holders for zone paths and log output.
 */
namespace Pomelo
{
    public class ZoneConfig
    {
        public string startPath;
        public string assetPath;
    }

    public class LogConfig
    {
        public string serverId;
        public string configFile;
        public string outputPath;
        /// <summary>
        /// A bit mask of enabled levels; PomeloLog treats 0 as 255.
        /// </summary>
        public uint level;
    }
}
