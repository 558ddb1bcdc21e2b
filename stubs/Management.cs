// Stand-in for WMI (System.Management), which Mono does not implement: a PnP device query lists
// the devices of the stand-in station, the prober on COM3 among them.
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
        public ManagementObjectSearcher(string scope, string query)
        {
        }
        public IEnumerable<ManagementObject> Get()
        {
            yield return new ManagementObject("Communications Port (COM1)");
            yield return new ManagementObject("HS-20USB (COM3)");
        }
    }

    public class ManagementException : Exception
    {
    }
}
