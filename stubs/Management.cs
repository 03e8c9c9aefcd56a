// Stand-in for Windows' WMI (System.Management), compiled into the program on Linux builds only,
// since Mono's ManagementObjectSearcher.Get() throws NotImplementedException. It has only the
// members ComManager calls, and answers "SELECT * FROM Win32_PnPEntity" with one object per USB
// serial device of this machine (/dev/ttyUSB*), named "USB Serial Port (<device path>)".
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private string mQuery;

        public ManagementObjectSearcher(string queryString)
        {
            mQuery = queryString;
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection objects = new ManagementObjectCollection();
            if (mQuery.Contains("Win32_PnPEntity"))
                foreach (string device in Directory.GetFiles("/dev", "ttyUSB*"))
                    objects.Add(new ManagementObject("USB Serial Port (" + device + ")"));
            return objects;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        public readonly Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>();

        internal ManagementObject(string name)
        {
            Properties["Name"] = new PropertyData { Value = name };
        }
    }

    public class PropertyData
    {
        public object Value;
    }
}
