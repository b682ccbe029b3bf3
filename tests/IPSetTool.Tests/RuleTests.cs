/*
 * Checks the rules under the window directly: ConfigManager on a temporary JSON file,
 * NetworkAdapter on the first IP-enabled adapter a WMI query returns, and Logger's level filter.
 * xUnit builds a new instance per test, so each test gets its own GUID-named file, which Dispose
 * deletes. Logger is static and shared by the whole process, so the level test restores a setting
 * afterwards and the not-yet-initialized case runs in a separate AppDomain.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using Xunit;

namespace IPSetTool.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: saved configurations, NetworkAdapter's own codes, the log's level.
    /// </summary>
    public class RuleTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public void Dispose()
        {
            File.Delete(path);
        }

        /// <summary>
        /// Runs a new query each call; the DNS test calls it again to see the change through a
        /// newly read adapter.
        /// </summary>
        private static NetworkAdapter FirstAdapter() =>
            new NetworkAdapter(new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE")
                .Get().Cast<ManagementObject>().First());

        [Fact]
        public void ConfigManagerGivesNoConfigurationsForAMissingOrUnreadableFile()
        {
            // A missing file and malformed JSON both yield an empty set rather than an exception.
            Assert.Empty(new ConfigManager(path).Configurations);
            File.WriteAllText(path, "{ not json");
            Assert.Empty(new ConfigManager(path).Configurations);
        }

        [Fact]
        public void ConfigManagerRefusesAnEmptyNameAndAnUnknownRemoval()
        {
            var configs = new ConfigManager(path);
            Assert.Throws<ArgumentException>(() => configs.AddConfiguration("", new SavedConfiguration()));
            Assert.False(configs.RemoveConfiguration("office"));
            // Neither the refused add nor the failed removal writes a file.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ConfigManagerReadsBackWhatItSaved()
        {
            new ConfigManager(path).AddConfiguration("office", new SavedConfiguration
            {
                DHCP = false, IP = "198.51.100.5", Subnet = "255.255.255.0", Gateway = "198.51.100.1", AdapterName = "eth0"
            });

            SavedConfiguration read = new ConfigManager(path).GetConfiguration("office");
            Assert.Equal(new object[] { false, "198.51.100.5", "255.255.255.0", "198.51.100.1", "eth0" },
                new object[] { read.DHCP, read.IP, read.Subnet, read.Gateway, read.AdapterName });
            // The file stores the adapter under the key adapter_name, not the property's name.
            Assert.Contains("\"adapter_name\": \"eth0\"", File.ReadAllText(path));
        }

        [Fact]
        public void NetworkAdapterRefusesMalformedAddressesWithItsOwnCodes()
        {
            NetworkAdapter adapter = FirstAdapter();
            // Per these asserts, -2 marks a malformed address (256 is past an octet's range) and
            // -3 a malformed mask, both negative codes of NetworkAdapter's own.
            Assert.Equal(-2, adapter.EnableStatic("198.51.100.256", "255.255.255.0"));
            Assert.Equal(-3, adapter.EnableStatic("198.51.100.5", "255.255.255"));
            Assert.Equal(-2, adapter.SetGateways("198.51.100"));
            // One bad entry refuses the whole list.
            Assert.Equal(-2, adapter.SetDNSServers(new[] { "198.51.100.53", "dns" }));
        }

        [Fact]
        public void WmiReturnValueOneIsASuccessThatNeedsAReboot()
        {
            Assert.Equal("Successful completion, reboot required", NetworkAdapter.GetErrorMessage(1));
        }

        [Fact]
        public void SetDNSServersSetsTheSearchOrder()
        {
            NetworkAdapter adapter = FirstAdapter();
            string[] servers = { "198.51.100.53", "198.51.100.54" };

            Assert.Equal(0, adapter.SetDNSServers(servers));
            Assert.Equal(servers, adapter.DNSServerSearchOrder);
            // The second, freshly queried adapter sees the new order too.
            Assert.Equal(servers, FirstAdapter().DNSServerSearchOrder);
        }

        [Fact]
        public void LoggerKeepsOnlyTheMinimumLevelAndAbove()
        {
            try
            {
                Logger.Initialize(path, Logger.LogLevel.Warning);
                Logger.Log("an info line");
                Logger.Debug("a debug line");
                Logger.Warning("a warning line");

                string log = File.ReadAllText(path);
                Assert.Contains("Log Level: Warning", log);
                // With the warning line removed, no other logged line may remain, so the info and
                // debug lines were dropped.
                Assert.DoesNotContain("line", log.Replace("[WARNING] a warning line", ""));
                Assert.Contains("[WARNING] a warning line", log);
            }
            finally
            {
                // Points the shared static logger back at ip_debug.log at Info level for the tests
                // that follow.
                Logger.Initialize(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ip_debug.log"), Logger.LogLevel.Info);
            }
        }

        [Fact]
        public void LoggerKeepsAMinimumLevelSetBeforeItsFirstLine()
        {
            // a domain of its own, where Logger has not been initialized yet
            AppDomain domain = AppDomain.CreateDomain("log", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback runs in the other domain and reads the path from that domain's
                // data.
                domain.SetData("path", path);
                domain.DoCallBack(LogDebugLinesWithoutInitialize);
            }
            finally
            {
                // Unloaded in finally so the domain does not outlive a failed callback.
                AppDomain.Unload(domain);
            }
            Assert.Contains("[DEBUG] a second debug line", File.ReadAllText(path));
        }

        private static void LogDebugLinesWithoutInitialize()
        {
            // The properties are set directly, without Initialize, which is the case under test.
            Logger.LogFilePath = (string)AppDomain.CurrentDomain.GetData("path");
            Logger.MinimumLogLevel = Logger.LogLevel.Debug;
            Logger.Debug("a first debug line");
            Logger.Debug("a second debug line");
        }
    }
}
