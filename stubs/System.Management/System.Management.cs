// Stand-in for System.Management, the client of Windows Management Instrumentation (WMI), a Windows host
// service that Mono does not implement. SiteStatus uses it on non-Windows builds only (on Windows the
// framework's own assembly stays). It holds just what SiteStatus calls, and answers from this machine:
//   Win32_NetworkAdapterConfiguration  an instance for each network interface; IPEnabled where it has a unicast address
//   Win32_Processor                    an instance for each processor in /proc/cpuinfo; ProcessorId from its identifying values, in hex
//   Win32_LogicalDisk.DeviceID="C:"    the root file system; VolumeSerialNumber from /etc/machine-id
// Names of classes and properties match without regard to case, as in WMI; another class, key or
// property throws ManagementException, as WMI does.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        readonly string name;
        readonly PropertyData property;

        internal PropertyDataCollection(string name, object value)
        {
            this.name = name;
            property = new PropertyData(value);
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                if (!Wmi.Is(propertyName, name))
                {
                    throw new ManagementException("Not found");
                }
                return property;
            }
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal PropertyDataCollection properties;

        public virtual PropertyDataCollection Properties
        {
            get { return properties; }
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName].Value;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal readonly string path;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        internal ManagementObject(string name, object value)
        {
            properties = new PropertyDataCollection(name, value);
        }

        public override PropertyDataCollection Properties
        {
            get
            {
                if (properties == null)
                {
                    Get();
                }
                return properties;
            }
        }

        /// <summary>Binds the object to the instance that its path names: ClassName.Key="value".</summary>
        public void Get()
        {
            int dot = path.IndexOf('.');
            if (dot < 0 || !Wmi.Is(path.Substring(0, dot), "Win32_LogicalDisk"))
            {
                throw new ManagementException("Invalid object path");
            }
            if (!Wmi.Is(path.Substring(dot + 1).Replace("\"", ""), "DeviceID=C:"))
            {
                throw new ManagementException("Not found");
            }
            string machineId = File.ReadAllText("/etc/machine-id").Trim();
            properties = new PropertyDataCollection("VolumeSerialNumber", machineId.Length < 8 ? null : machineId.Substring(0, 8).ToUpperInvariant());
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) : base(path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementBaseObject> instances = new List<ManagementBaseObject>();
            if (Wmi.Is(path, "Win32_NetworkAdapterConfiguration"))
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    instances.Add(new ManagementObject("IPEnabled", adapter.GetIPProperties().UnicastAddresses.Count > 0));
                }
            }
            else if (Wmi.Is(path, "Win32_Processor"))
            {
                foreach (Dictionary<string, string> processor in Wmi.Processors())
                {
                    instances.Add(new ManagementObject("ProcessorId",
                        Wmi.Hex(processor, "cpu family", "model", "stepping") ?? Wmi.Hex(processor, "CPU implementer", "CPU variant", "CPU part", "CPU revision")));
                }
            }
            else
            {
                throw new ManagementException("Invalid class");
            }
            return new ManagementObjectCollection(instances);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementBaseObject> instances;

        internal ManagementObjectCollection(List<ManagementBaseObject> instances)
        {
            this.instances = instances;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator
        {
            IEnumerator<ManagementBaseObject> instances;

            internal ManagementObjectEnumerator(IEnumerator<ManagementBaseObject> instances)
            {
                this.instances = instances;
            }

            public ManagementBaseObject Current
            {
                get { return instances.Current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return instances.MoveNext();
            }

            public void Reset()
            {
                instances.Reset();
            }
        }
    }

    static class Wmi
    {
        internal static bool Is(string name, string wmiName)
        {
            return string.Equals(name, wmiName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The fields of each processor in /proc/cpuinfo ("name : value" lines, each processor starting at its "processor" line).</summary>
        internal static IEnumerable<Dictionary<string, string>> Processors()
        {
            Dictionary<string, string> fields = null;
            foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string name = line.Substring(0, colon).Trim();
                if (name == "processor")
                {
                    if (fields != null)
                    {
                        yield return fields;
                    }
                    fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                if (fields != null)
                {
                    fields[name] = line.Substring(colon + 1).Trim();
                }
            }
            if (fields != null)
            {
                yield return fields;
            }
        }

        /// <summary>The named values (decimal, or hex with 0x) as hex digits, two at least for each; null when one is missing.</summary>
        internal static string Hex(Dictionary<string, string> fields, params string[] names)
        {
            string hex = "";
            foreach (string name in names)
            {
                string value;
                if (!fields.TryGetValue(name, out value))
                {
                    return null;
                }
                hex += (value.StartsWith("0x") ? Convert.ToInt64(value.Substring(2), 16) : Convert.ToInt64(value)).ToString("X2");
            }
            return hex;
        }
    }
}
