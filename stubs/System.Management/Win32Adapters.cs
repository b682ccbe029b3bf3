// Stand-in for Windows' WMI (System.Management) where Windows is not the host: see README.md.
// This machine's network interfaces as Win32_NetworkAdapterConfiguration and Win32_NetworkAdapter
// instances, read once per process; the methods change this copy only.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    internal static class Win32Adapters
    {
        private const string Namespace = @"\\.\root\cimv2:";
        private static readonly object lockObject = new object();
        private static Dictionary<string, Dictionary<string, object>> instances;
        private static Dictionary<string, Dictionary<string, object>> machine;

        internal static IEnumerable<string> Paths(string className)
        {
            lock (lockObject)
            {
                Load();
                return instances.Keys.Where(p => p.StartsWith(Namespace + className + ".")).ToList();
            }
        }

        internal static Dictionary<string, object> Read(string path)
        {
            lock (lockObject)
            {
                Load();
                // A path that is not found throws ArgumentException here, where WMI throws a
                // ManagementException.
                if (!instances.TryGetValue(path, out var values))
                    throw new ArgumentException("Not found: " + path);
                return new Dictionary<string, object>(values);
            }
        }

        internal static void Invoke(string path, string methodName, Dictionary<string, object> inParameters)
        {
            lock (lockObject)
            {
                Load();
                var values = instances[path];
                switch (methodName)
                {
                    // Instead of asking a DHCP server for a lease, this restores the addresses,
                    // subnets and gateways read at first load.
                    case "EnableDHCP":
                        values["DHCPEnabled"] = true;
                        foreach (string name in new[] { "IPAddress", "IPSubnet", "DefaultIPGateway" })
                            values[name] = machine[path][name];
                        break;
                    case "EnableStatic":
                        values["DHCPEnabled"] = false;
                        values["IPAddress"] = inParameters["IPAddress"];
                        values["IPSubnet"] = inParameters["SubnetMask"];
                        break;
                    case "SetGateways":
                        // GatewayCostMetric is ignored here, while WMI sets each gateway's metric
                        // from it.
                        values["DefaultIPGateway"] = inParameters["DefaultIPGateway"];
                        break;
                    case "SetDNSServerSearchOrder":
                        values["DNSServerSearchOrder"] = inParameters["DNSServerSearchOrder"];
                        break;
                    default:
                        throw new ArgumentException("Invalid method: " + methodName);
                }
            }
        }

        private static void Load()
        {
            if (instances != null)
                return;
            instances = new Dictionary<string, Dictionary<string, object>>();
            machine = new Dictionary<string, Dictionary<string, object>>();
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            for (int index = 0; index < nics.Length; index++)
            {
                NetworkInterface nic = nics[index];
                IPInterfaceProperties ip = nic.GetIPProperties();
                // IPv4 only: Mono does not implement an IPv6 address's prefix length, which WMI gives as its IPSubnet
                UnicastIPAddressInformation[] addresses = ip.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                string macAddress = mac.Any(b => b != 0) ? string.Join(":", mac.Select(b => b.ToString("X2"))) : null;

                // Index is the position in GetAllNetworkInterfaces' result, not the adapter number
                // Windows assigns.
                string configPath = Namespace + "Win32_NetworkAdapterConfiguration.Index=" + index;
                instances[configPath] = new Dictionary<string, object>
                {
                    { "Index", (uint)index },
                    { "Description", nic.Description },
                    { "MACAddress", macAddress },
                    { "IPEnabled", addresses.Length > 0 },
                    { "DHCPEnabled", ip.GetIPv4Properties().IsDhcpEnabled },
                    { "IPAddress", addresses.Select(a => a.Address.ToString()).ToArray() },
                    { "IPSubnet", addresses.Select(a => a.IPv4Mask.ToString()).ToArray() },
                    { "DefaultIPGateway", ip.GatewayAddresses.Select(g => g.Address.ToString()).ToArray() },
                    { "DNSServerSearchOrder", ip.DnsAddresses.Select(d => d.ToString()).ToArray() }
                };
                machine[configPath] = new Dictionary<string, object>(instances[configPath]);

                instances[Namespace + "Win32_NetworkAdapter.DeviceID=\"" + index + "\""] = new Dictionary<string, object>
                {
                    { "DeviceID", index.ToString() },
                    { "Description", nic.Description },
                    { "MACAddress", macAddress },
                    { "NetEnabled", nic.OperationalStatus == OperationalStatus.Up }
                };
            }
        }
    }
}
