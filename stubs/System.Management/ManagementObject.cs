// Stand-in for Windows' WMI (System.Management) where Windows is not the host: see README.md.
// A Win32_NetworkAdapterConfiguration or Win32_NetworkAdapter instance: Get() reads the stand-in's copy,
// InvokeMethod changes it for the rest of the process, never the machine's own settings.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        // In-parameters of the Win32_NetworkAdapterConfiguration methods that take any
        private static readonly Dictionary<string, string[]> MethodParameters = new Dictionary<string, string[]>
        {
            { "EnableStatic", new[] { "IPAddress", "SubnetMask" } },
            { "SetGateways", new[] { "DefaultIPGateway", "GatewayCostMetric" } },
            { "SetDNSServerSearchOrder", new[] { "DNSServerSearchOrder" } }
        };

        public ManagementObject(string path) : base(new Dictionary<string, object>())
        {
            Path = new ManagementPath(path);
        }

        public ManagementPath Path { get; }

        public ManagementPath ClassPath => new ManagementPath(Path.Path.Substring(0, Path.Path.IndexOf('.')));

        public void Get()
        {
            values = Win32Adapters.Read(Path.Path);
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            var parameters = new Dictionary<string, object>();
            foreach (string name in MethodParameters[methodName])
                parameters[name] = null;
            return new ManagementBaseObject(parameters);
        }

        // options: WMI's InvokeMethodOptions, which the project always leaves null
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            Win32Adapters.Invoke(Path.Path, methodName, inParameters?.values);
            return new ManagementBaseObject(new Dictionary<string, object> { { "ReturnValue", 0u } });
        }
    }
}
