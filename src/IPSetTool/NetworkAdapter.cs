using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;

namespace IPSetTool
{
    /// <summary>
    /// Wraps one WMI adapter configuration object; address, subnet and gateway lists keep IPv4
    /// entries only, DNS keeps every entry.
    /// </summary>
    public class NetworkAdapter
    {
        private ManagementObject adapter;
        
        public string Description { get; private set; }
        public string MACAddress { get; private set; }
        public List<string> IPAddress { get; private set; }
        public List<string> IPSubnet { get; private set; }
        public List<string> DefaultIPGateway { get; private set; }
        public List<string> DNSServerSearchOrder { get; private set; }
        public bool DHCPEnabled { get; private set; }

        public NetworkAdapter(ManagementObject adapterObj)
        {
            adapter = adapterObj;
            LoadProperties();
        }

        /// <summary>
        /// Any failure is swallowed, so properties assigned before it keep new values and later
        /// ones keep prior values, or null on the first load.
        /// </summary>
        private void LoadProperties()
        {
            try
            {
                Description = adapter["Description"] as string;
                MACAddress = adapter["MACAddress"] as string;
                // A null DHCPEnabled value is read as false.
                DHCPEnabled = adapter["DHCPEnabled"] != null && (bool)adapter["DHCPEnabled"];
                
                // Load IP address - filter to only get IPv4 addresses
                IPAddress = new List<string>();
                string[] ipAddresses = adapter["IPAddress"] as string[];
                if (ipAddresses != null)
                {
                    Logger.Debug($"LoadProperties - Found {ipAddresses.Length} IP addresses in WMI");
                    foreach (string ip in ipAddresses)
                    {
                        // Only add IPv4 addresses (not IPv6)
                        if (ip.Contains(".") && !ip.Contains(":"))
                        {
                            IPAddress.Add(ip);
                            Logger.Debug($"LoadProperties - Added IPv4 address: {ip}");
                        }
                    }
                }
                else
                {
                    Logger.Debug("LoadProperties - No IP addresses found in WMI");
                }

                IPSubnet = new List<string>();
                string[] subnets = adapter["IPSubnet"] as string[];
                if (subnets != null)
                {
                    foreach (string ip in subnets)
                    {
                        // Subnet entries without a dot, such as a bare prefix length, are dropped
                        // by the same test.
                        if (ip.Contains(".") && !ip.Contains(":"))
                        {
                            IPSubnet.Add(ip);
                        }
                    }
                }

                DefaultIPGateway = new List<string>();
                string[] gateways = adapter["DefaultIPGateway"] as string[];
                if (gateways != null)
                {
                    foreach (string ip in gateways)
                    {
                        if (ip.Contains(".") && !ip.Contains(":"))
                        {
                            DefaultIPGateway.Add(ip);
                        }
                    }
                }

                DNSServerSearchOrder = new List<string>();
                string[] dns = adapter["DNSServerSearchOrder"] as string[];
                if (dns != null)
                {
                    foreach (string ip in dns)
                    {
                        DNSServerSearchOrder.Add(ip); // DNS servers can be IPv4 or IPv6
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public int EnableDHCP()
        {
            try
            {
                // Unlike the other setters, WMI exceptions here propagate to the caller instead of
                // becoming -1.
                var result = adapter.InvokeMethod("EnableDHCP", null, null);
                int ret = Convert.ToInt32(result["ReturnValue"]);
                // Code 1 is success with a restart pending; folding it into 0 lets callers test
                // for 0 alone.
                if (ret == 1) // Success, reboot required
                    ret = 0;

                if (ret == 0) // Success
                {
                    // Update internal state
                    DHCPEnabled = true;
                    // The refresh rereads DHCPEnabled from WMI, so the value reported there
                    // replaces the true set above.
                    RefreshProperties();
                }
                return ret;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Enable static IP configuration
        /// </summary>
        /// <param name="ipAddress">Static IP address</param>
        /// <param name="subnetMask">Subnet mask to be used with static IP</param>
        /// <returns>0 for success, non-zero for failure</returns>
        public int EnableStatic(string ipAddress, string subnetMask)
        {
            // Returns -2 for a bad address, -3 for a bad mask, -1 for any exception, otherwise the
            // WMI code with 1 mapped to 0.
            try
            {
                // Get current IP configuration before change for comparison
                string beforeIp = IPAddress.Count > 0 ? IPAddress[0] : "None";
                Logger.Debug($"EnableStatic method called with IP: {ipAddress}, Subnet: {subnetMask}");
                Logger.Debug($"Current adapter state - Description: {Description}, Current IP: {beforeIp}, DHCP: {DHCPEnabled}");
                
                // Validate input parameters
                if (!IsValidIPAddress(ipAddress))
                {
                    Logger.Warning($"Invalid IP address format: {ipAddress}");
                    return -2; // Special error code for invalid parameter
                }
                
                if (!IsValidIPAddress(subnetMask))
                {
                    Logger.Warning($"Invalid subnet mask format: {subnetMask}");
                    return -3; // Special error code for invalid subnet
                }
                
                var inParams = adapter.GetMethodParameters("EnableStatic");
                
                // Format validation has been done in the validate method
                inParams["IPAddress"] = new string[] { ipAddress };
                // One address and one mask are sent; the two arrays pair by index and must keep
                // the same length.
                inParams["SubnetMask"] = new string[] { subnetMask };
                
                // Log the actual values being sent to WMI
                Logger.Debug($"Setting inParams[\"IPAddress\"] to: {ipAddress}");
                Logger.Debug($"Setting inParams[\"SubnetMask\"] to: {subnetMask}");
                Logger.Debug($"inParams[\"IPAddress\"] contains: {string.Join(", ", (string[])inParams["IPAddress"])}");
                Logger.Debug($"inParams[\"SubnetMask\"] contains: {string.Join(", ", (string[])inParams["SubnetMask"])}");
                
                // Log the WMI method call
                Logger.Debug($"About to invoke WMI EnableStatic method with IP: {ipAddress}, Subnet: {subnetMask}");
                
                // Check if we're targeting the right adapter
                Logger.Debug($"Adapter Path: {adapter.Path}");
                Logger.Debug($"Adapter Class: {adapter.ClassPath}");
                
                // Dump all properties of the adapter
                Logger.Debug("Adapter properties before WMI call:");
                // This dump only feeds the log; a property that fails to format is logged and
                // skipped without stopping the call.
                foreach (PropertyData prop in adapter.Properties)
                {
                    try
                    {
                        string propValue = "null";
                        if (prop.Value != null)
                        {
                            if (prop.Value is string[] strArray)
                            {
                                propValue = string.Join(", ", strArray);
                            }
                            else
                            {
                                propValue = prop.Value.ToString();
                            }
                        }
                        Logger.Debug($"{prop.Name}: {propValue}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Error getting property {prop.Name}: {ex.Message}");
                    }
                }
                
                // Check method parameters in detail
                Logger.Debug("WMI method parameters:");
                foreach (PropertyData param in inParams.Properties)
                {
                    try
                    {
                        string paramValue = "null";
                        if (param.Value != null)
                        {
                            if (param.Value is string[] strArray)
                            {
                                paramValue = string.Join(", ", strArray);
                            }
                            else
                            {
                                paramValue = param.Value.ToString();
                            }
                        }
                        Logger.Debug($"Parameter {param.Name}: {paramValue}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Error getting parameter {param.Name}: {ex.Message}");
                    }
                }
                
                // Perform the actual change with more details
                uint result;
                try
                {
                    Logger.Debug("Calling WMI method EnableStatic...");
                    ManagementBaseObject output = adapter.InvokeMethod("EnableStatic", inParams, null);
                    result = Convert.ToUInt32(output["ReturnValue"]);
                    Logger.Debug($"EnableStatic WMI method returned: {result}");
                    Logger.Debug($"Return value meaning: {GetErrorMessage(result)}");
                    // Mapping happens after the raw code and its meaning are logged, so the log
                    // still shows 1.
                    if (result == 1) // Success, reboot required
                        result = 0;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Exception during WMI method call", ex);
                    // The rethrow reaches the outer catch, which turns it into -1.
                    throw;
                }

                // On success this blocks the calling thread 2 s, plus 3 s once more if the first
                // IPv4 still differs; a mismatch after that still returns 0.
                if (result == 0) // Success
                {
                    // Force a longer delay to allow Windows to apply the changes
                    Thread.Sleep(2000);
                    
                    // Update internal state
                    RefreshProperties();
                    
                    // Check if values actually changed as requested
                    string actualIp = IPAddress.Count > 0 ? IPAddress[0] : "None";
                    Logger.Debug($"After EnableStatic - Requested IP: {ipAddress}, Actual IP: {actualIp}");
                    
                    // Sometimes there's a delay before WMI reports the change
                    if (actualIp != ipAddress)
                    {
                        Thread.Sleep(3000); // Wait longer
                        RefreshProperties();
                        actualIp = IPAddress.Count > 0 ? IPAddress[0] : "None";
                    }
                }
                
                // In the default unchecked context codes above int.MaxValue wrap negative:
                // 0x80004005 (2147500037) becomes -2147467259.
                return (int)result;
            }
            catch (Exception)
            {
                return -1; // Return error code
            }
        }
        
        /// <summary>
        /// Validates if a string is a valid IPv4 address
        /// </summary>
        /// <param name="ipAddress">The IP address to validate</param>
        /// <returns>True if valid, false otherwise</returns>
        private bool IsValidIPAddress(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
                return false;
                
            // Simple IPv4 validation
            string[] octets = ipAddress.Split('.');
            
            // Must have 4 octets
            if (octets.Length != 4)
                return false;
                
            // Each octet must be a number between 0-255
            foreach (string octet in octets)
            {
                if (!int.TryParse(octet, out int value) || value < 0 || value > 255)
                    return false;
            }
            
            return true;
        }

        public int SetGateways(string gateway)
        {
            try
            {
                // Validate gateway format
                if (!IsValidIPAddress(gateway))
                {
                    return -2; // Invalid parameter
                }
                
                var inParams = adapter.GetMethodParameters("SetGateways");
                inParams["DefaultIPGateway"] = new string[] { gateway };
                // One cost metric per gateway; this array must match the gateway array in length.
                inParams["GatewayCostMetric"] = new int[] { 1 };

                var result = adapter.InvokeMethod("SetGateways", inParams, null);
                int returnCode = Convert.ToInt32(result["ReturnValue"]);
                if (returnCode == 1) // Success, reboot required
                    returnCode = 0;

                if (returnCode == 0) // Success
                {
                    // Force a longer delay to allow Windows to apply the changes
                    Thread.Sleep(2000);
                    
                    // Update internal state
                    RefreshProperties();
                    
                    // Check if the change was actually applied
                    string actualGateway = DefaultIPGateway.Count > 0 ? DefaultIPGateway[0] : "None";
                    // The retry runs only when WMI reports a different gateway; if none is
                    // reported yet there is no second wait.
                    if (actualGateway != gateway && actualGateway != "None")
                    {
                        Thread.Sleep(3000);
                        RefreshProperties();
                        actualGateway = DefaultIPGateway.Count > 0 ? DefaultIPGateway[0] : "None";
                    }
                }

                return returnCode;
            }
            catch (Exception)
            {
                return -1; // Return error code
            }
        }

        public int SetDNSServers(string[] dnsServers)
        {
            try
            {
                // Validate DNS server formats if not null or empty
                if (dnsServers != null && dnsServers.Length > 0)
                {
                    // Every entry must pass the dotted-quad check, so an IPv6 server returns -2
                    // before any WMI call.
                    foreach (string dns in dnsServers)
                    {
                        // DNS servers can be IPv4 or IPv6, so this is a simplified check
                        if (!IsValidIPAddress(dns))
                        {
                            return -2; // Invalid parameter
                        }
                    }
                }
                
                var inParams = adapter.GetMethodParameters("SetDNSServerSearchOrder");
                // A null or empty array skips validation and is passed to WMI unchanged.
                inParams["DNSServerSearchOrder"] = dnsServers;

                var result = adapter.InvokeMethod("SetDNSServerSearchOrder", inParams, null);
                int returnCode = Convert.ToInt32(result["ReturnValue"]);
                if (returnCode == 1) // Success, reboot required
                    returnCode = 0;

                if (returnCode == 0) // Success
                {
                    // Force a longer delay to allow Windows to apply the changes
                    Thread.Sleep(2000);
                    
                    // Update internal state
                    RefreshProperties();
                    
                    // Check if the change was actually applied
                    // Sometimes there's a delay before WMI reports the change
                    if (DNSServerSearchOrder.Count == 0 && dnsServers != null && dnsServers.Length > 0)
                    {
                        Thread.Sleep(3000);
                        RefreshProperties();
                    }
                }

                return returnCode;
            }
            catch (Exception)
            {
                return -1; // Return error code
            }
        }

        /// <summary>
        /// Refreshes the network adapter properties from the system
        /// </summary>
        public void RefreshProperties()
        {
            try
            {
                // Store current adapter path for retrieval
                string adapterPath = adapter.Path.Path;
                
                // First try retrieving a fresh instance
                try {
                    // A new object bound to the same path rereads current values; if that fails,
                    // Get refreshes the old object in place.
                    ManagementObject newInstance = new ManagementObject(adapterPath);
                    newInstance.Get();
                    
                    // Replace the adapter object
                    adapter = newInstance;
                } catch (Exception) {
                    // If that fails, update the current object
                    adapter.Get();
                }
                
                // Load properties again from potentially refreshed object
                LoadProperties();
                
                string postIp = IPAddress.Count > 0 ? IPAddress[0] : "None";
                // Failures anywhere in the refresh are swallowed, leaving the previously loaded
                // values.
                Logger.Debug($"RefreshProperties - After refresh - IP: {postIp}, DHCP: {DHCPEnabled}");
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Performs a more thorough check of network adapter configuration
        /// </summary>
        /// <returns>True if adapter is properly configured, false if configuration is invalid</returns>
        public bool VerifyIpConfiguration()
        {
            // Any exception, including one from the refresh, yields false.
            try
            {
                // Refresh data first
                RefreshProperties();
                
                // Check for at least one IP address assigned
                if (IPAddress.Count == 0)
                {
                    return false;
                }
                
                // For static configurations, we should have IP and subnet
                if (!DHCPEnabled)
                {
                    // With DHCP off, at least one IPv4 subnet must also be reported.
                    if (IPAddress.Count == 0 || IPSubnet.Count == 0)
                    {
                        return false;
                    }
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Derives human-readable error message from WMI return codes
        /// </summary>
        public static string GetErrorMessage(uint returnCode)
        {
            // The codes follow the WMI method return values; 1 is kept distinct because callers
            // log before folding it into 0.
            switch (returnCode)
            {
                case 0:
                    return "Success";
                case 1:
                    return "Successful completion, reboot required";
                case 2:
                    return "Invalid parameter";
                case 3:
                    return "Unsupported parameter";
                case 4:
                    return "Unknown error";
                case 5:
                    return "Invalid class";
                case 6:
                    return "Object not found";
                case 7:
                    return "Operation timed out";
                case 8:
                    return "Failed";
                case 9:
                    return "Invalid namespace";
                case 10:
                    return "Provider not found";
                case 11:
                    return "Invalid provider";
                case 12:
                    return "Provider load failure";
                case 13:
                    return "Initialization failure";
                case 14:
                    return "Transport failure";
                case 15:
                    return "Invalid operation";
                case 16:
                    return "Invalid query";
                case 17:
                    return "Invalid query type";
                case 18:
                    return "Already exists";
                case 19:
                    return "Override not allowed";
                case 20:
                    return "Propagated method";
                case 21:
                    return "Unsupported parameter";
                case 22:
                    return "Missing parameter";
                case 23:
                    return "Invalid parameter type";
                case 24:
                    return "Out of memory";
                default:
                    // Only raw unsigned codes match here; a code already cast to int by
                    // EnableStatic would not.
                    if (returnCode == 0x80004005)
                        return "Access denied (0x80004005)";
                    return $"Unknown error code: {returnCode}";
            }
        }
    }
}
