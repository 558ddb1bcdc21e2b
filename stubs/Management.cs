// Stand-in for WMI (System.Management), which Mono does not implement: a PnP device query lists
// the devices of the stand-in station, the prober on COM3 among them.
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }
        public object this[string name]
        {
            get { return properties[name]; }
        }
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string scope, string query)
        {
        }
        public IEnumerable<ManagementObject> Get()
        {
            foreach (var caption in new[] { "Communications Port (COM1)", "HS-20USB (COM3)" })
            {
                yield return new ManagementObject(new Dictionary<string, object> { { "Caption", caption } });
            }
        }
    }

    public class ManagementException : Exception
    {
    }
}
