// Stand-in for WMI (System.Management), which Mono does not implement: a PnP device query lists
// the devices of the stand-in station, the prober on COM3 among them (Captions).
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        readonly string caption;

        public ManagementObject(string caption)
        {
            this.caption = caption;
        }
        public object this[string name]
        {
            get { return name == "Caption" ? caption : null; }
        }
    }

    public class ManagementObjectSearcher
    {
        public static readonly List<string> Captions = new List<string> { "Communications Port (COM1)", "HS-20USB (COM3)" };

        public ManagementObjectSearcher(string scope, string query)
        {
        }
        public IEnumerable<ManagementObject> Get()
        {
            foreach (var caption in Captions)
            {
                yield return new ManagementObject(caption);
            }
        }
    }

    public class ManagementException : Exception
    {
    }
}
