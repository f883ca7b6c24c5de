using System.Collections.Generic;

namespace QuaveTo
{
    /// <summary>
    /// Gives each (site, channel, function) its item handle, the same one every time, and back.
    /// Safe for the refresh thread and the host's threads at once.
    /// </summary>
    public class HandleToSite
    {
        /// <summary>What an item of a channel shows; the AO items are the second naming scheme.</summary>
        public enum Function
        {
            CURRENT = 1,
            HIGH = 2,
            LOW = 3,
            HIGH_CURRENT = 4,
            LOW_CURRENT = 5,
            HIGH_ENABLED = 6,
            LOW_ENABLED = 7,
            TIMESTAMP_UNIX = 9,
            AOCUR = 10,
            AOHIGH = 11,
            AOLOW = 12,
            AOHIGH_CURRENT = 13,
            AOLOW_CURRENT = 14,
            AOHIGH_ENABLED = 15,
            AOLOW_ENABLED = 16,
            LASTREADTIME = 18
        }

        public class Details
        {
            readonly uint site;
            readonly int channel;
            readonly int function;

            internal Details(uint site, int channel, int function)
            {
                this.site = site;
                this.channel = channel;
                this.function = function;
            }

            public uint GetSiteID() { return site; }
            public int GetChannel() { return channel; }
            public int GetFunction() { return function; }
        }

        readonly Dictionary<string, int> handles = new Dictionary<string, int>();
        readonly List<Details> details = new List<Details>();

        /// <summary>Handles count from 1 in the order they are first asked for.</summary>
        public int GetHandle(uint site, int channel, int function)
        {
            string key = site + "_" + channel + "_" + function;
            lock (handles)
            {
                int handle;
                if (!handles.TryGetValue(key, out handle))
                {
                    details.Add(new Details(site, channel, function));
                    handle = details.Count;
                    handles.Add(key, handle);
                }
                return handle;
            }
        }

        /// <summary>The site, channel and function of a handle; null for one never given.</summary>
        public Details GetDetails(int handle)
        {
            lock (handles)
                return handle > 0 && handle <= details.Count ? details[handle - 1] : null;
        }
    }
}
