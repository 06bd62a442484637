// Stand-in for the maker's CommonLang library (served nowhere): only the small helpers Pomelo calls.
using System;
using System.Collections.Generic;

namespace CommonLang
{
    /// <summary>
    /// A Dictionary whose Get gives default(V) for a missing key.
    /// </summary>
    public class HashMap<K, V> : Dictionary<K, V>
    {
        public V Get(K key)
        {
            V value;
            return TryGetValue(key, out value) ? value : default(V);
        }

        public void Put(K key, V value)
        {
            this[key] = value;
        }
    }

    public static class TimeUtil
    {
        /// <summary>
        /// Current Unix time in milliseconds.
        /// </summary>
        public static long GetTimestampMS()
        {
            return (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
        }
    }

    public static class ByteOrder
    {
        /// <summary>
        /// Little-endian reads that move pos past the bytes read (the spelling is what callers use).
        /// </summary>
        public static class LittleEdian
        {
            public static short GetS16(byte[] buf, ref int pos)
            {
                short value = (short)(buf[pos] | (buf[pos + 1] << 8));
                pos += 2;
                return value;
            }

            public static int GetS32(byte[] buf, ref int pos)
            {
                int value = buf[pos] | (buf[pos + 1] << 8) | (buf[pos + 2] << 16) | (buf[pos + 3] << 24);
                pos += 4;
                return value;
            }
        }
    }
}
