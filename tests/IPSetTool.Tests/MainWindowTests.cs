/*
 * Drives the main window the way a user would, opening a fresh IPSetToolForm per test and reading
 * back the status label, the info box, the saved list and the configurations file. Press starts a
 * Dialogs helper before each click, so every modal box the click opens is answered from the given
 * queue and its caption recorded; most tests assert that caption list. Saved configurations live
 * in ipset_configs.json beside the test assembly, deleted by the constructor and Dispose so each
 * test starts without it. Tests run one at a time because they share that file and the open-forms
 * list Dialogs searches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPSetTool.Tests
{
    /// <summary>
    /// The jobs of the main window, through IPSetToolForm as Program builds it, on the WMI stand-in.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// The tests rely on the window using this same file: SaveCurrent reopens the form and
        /// finds its entry again, and the Save helper's entries appear in the list at start.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ipset_configs.json");
        /// <summary>
        /// Form of the running test; Open disposes the previous one before replacing it, and
        /// Dispose releases the last.
        /// </summary>
        private IPSetToolForm form;

        public MainWindowTests()
        {
            // File.Delete does not throw when the file is absent, so this works whether or not an
            // earlier test left one.
            File.Delete(ConfigPath);
        }

        public void Dispose()
        {
            form?.Dispose();
            File.Delete(ConfigPath);
        }

        private IPSetToolForm Open()
        {
            form?.Dispose();
            form = new IPSetToolForm();
            // Showing the form runs its load-time work, such as listing adapters and saved
            // configurations, before any assertion reads them.
            form.Show();
            return form;
        }

        /// <summary>
        /// Depth-first walk over every descendant, each parent before its children, so lookups
        /// reach controls inside nested containers.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Matches either Name or visible Text and takes the first in walk order; First throws
        /// InvalidOperationException when nothing matches, failing the test.
        /// </summary>
        private T Find<T>(string nameOrText) where T : Control =>
            All(form).OfType<T>().First(c => c.Name == nameOrText || c.Text == nameOrText);

        private string Status => All(form).OfType<StatusStrip>().First().Items["statusLabel"].Text;

        private ListBox Adapters => Find<ListBox>("adapterListBox");

        private ListBox SavedConfigs => Find<ListBox>("savedConfigsListBox");

        private string Info => Find<TextBox>("infoTextBox").Text;

        private string InfoIP => Regex.Match(Info, @"IP: (\S+)").Groups[1].Value;

        /// <summary>
        /// The answerer is armed before the click because PerformClick returns only after any modal
        /// box it opens is closed, and the timer keeps ticking inside that box's message loop.
        /// Returns every caption seen, empty when the click opened no box.
        /// </summary>
        private List<string> Press(string button, params string[] answers)
        {
            using (var dialogs = new Dialogs(answers))
            {
                Find<Button>(button).PerformClick();
                // Disposing only stops the timer, so the returned list stays usable after the
                // using block ends.
                return dialogs.Captions;
            }
        }

        private void SetFields(string ip, string subnet, string gateway)
        {
            // Unchecked first: unchecking DHCP refills the fields from the adapter, as the DHCP
            // test shows, and would overwrite text typed before it.
            Find<CheckBox>("dhcpCheckBox").Checked = false;
            Find<TextBox>("ipTextBox").Text = ip;
            Find<TextBox>("subnetTextBox").Text = subnet;
            Find<TextBox>("gatewayTextBox").Text = gateway;
        }

        /// <summary>
        /// Writes an entry straight to the file before Open so the window lists it at start; each
        /// call adds exactly one configuration.
        /// </summary>
        private static void Save(string name, bool dhcp, string ip, string subnet = "255.255.255.0", string gateway = "198.51.100.1")
        {
            new ConfigManager(ConfigPath).AddConfiguration(name,
                new SavedConfiguration { DHCP = dhcp, IP = ip, Subnet = subnet, Gateway = gateway, AdapterName = "lo" });
        }

        [Fact]
        public void ListsThisMachinesAdaptersAndShowsTheSelectedOne()
        {
            // Taken from .NET's own view of the host, so the window's list is checked against the
            // real machine.
            string loopback = NetworkInterface.GetAllNetworkInterfaces()
                .First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback).Description;
            Open();

            Assert.Contains(loopback, Adapters.Items.Cast<string>());
            Assert.Equal(0, Adapters.SelectedIndex);
            // The status counts the listed items, e.g. three adapters give "Found 3 network
            // adapters".
            Assert.Equal($"Found {Adapters.Items.Count} network adapters", Status);

            Adapters.SelectedItem = loopback;
            // Info lines are joined with \r\n, so these checks spell out the exact separators.
            Assert.StartsWith($"Adapter: {loopback}\r\n", Info);
            Assert.Matches(@"IP: \d+\.\d+\.\d+\.\d+\r\nSubnet: \d+\.\d+\.\d+\.\d+\r\n", Info);
        }

        [Fact]
        public void ShowDetailedInfoOpensTheAdaptersInformation()
        {
            Open();
            Assert.Equal(new[] { "Current Adapter Information" }, Press("Show Detailed Info", "OK"));
        }

        [Fact]
        public void DhcpBoxDisablesTheFieldsAndUncheckedFillsThemFromTheAdapter()
        {
            Open();
            CheckBox dhcp = Find<CheckBox>("dhcpCheckBox");
            TextBox ip = Find<TextBox>("ipTextBox");

            dhcp.Checked = true;
            Assert.False(ip.Enabled);
            // Cleared while disabled, so a matching address afterwards shows that unchecking
            // refilled the field.
            ip.Text = "";

            dhcp.Checked = false;
            Assert.True(ip.Enabled);
            Assert.Equal(InfoIP, ip.Text);
        }

        [Fact]
        public void ActivateDhcpEnablesItAndKeepsTheSelection()
        {
            Open();
            int last = Adapters.Items.Count - 1;
            // The last adapter is chosen so that a selection reset to the first entry after
            // applying would fail the check below.
            Adapters.SelectedIndex = last;

            Assert.Equal(new[] { "Success" }, Press("Activate DHCP", "OK"));
            Assert.Equal(last, Adapters.SelectedIndex);
            Assert.Contains("DHCP: Enabled", Info);
            Assert.True(Find<CheckBox>("dhcpCheckBox").Checked);
        }

        [Fact]
        public void SetStaticIpAppliesAddressMaskAndGateway()
        {
            Open();
            int last = Adapters.Items.Count - 1;
            Adapters.SelectedIndex = last;
            SetFields("198.51.100.10", "255.255.255.128", "198.51.100.1");

            Assert.Equal(new[] { "Success" }, Press("Set Static IP", "OK"));
            Assert.Equal(last, Adapters.SelectedIndex);
            // The blank line after the DHCP line and the order IP, Subnet, Gateway are part of
            // what is matched.
            Assert.Contains("DHCP: Disabled\r\n\r\nIP: 198.51.100.10\r\nSubnet: 255.255.255.128\r\nGateway: 198.51.100.1\r\n", Info);
        }

        /// <summary>
        /// Each row expects one box: a blank address gives Warning, malformed values Error, e.g.
        /// 300 is past an octet's 0-255 range and "255.255" has two parts instead of four.
        /// </summary>
        [Theory]
        [InlineData("", "255.255.255.0", "", "Warning")]
        [InlineData("198.51.100.300", "255.255.255.0", "", "Error")]
        [InlineData("198.51.100.10", "255.255", "", "Error")]
        [InlineData("198.51.100.10", "255.255.255.0", "198.51.100", "Error")]
        public void SetStaticIpRefusesAMissingOrMalformedField(string ip, string subnet, string gateway, string caption)
        {
            Open();
            string before = Info;
            SetFields(ip, subnet, gateway);

            Assert.Equal(new[] { caption }, Press("Set Static IP", "OK"));
            // An unchanged info box shows nothing was applied after the refusal.
            Assert.Equal(before, Info);
        }

        [Fact]
        public void SaveCurrentStoresTheAdapterUnderTheNameGiven()
        {
            Open();
            // Cancelling the name prompt stores nothing, and no file is written.
            Assert.Equal(new[] { "Save Configuration" }, Press("Save Current", "Cancel"));
            Assert.False(File.Exists(ConfigPath));

            bool dhcp = Find<CheckBox>("dhcpCheckBox").Checked;
            // "office|OK" types the name and presses OK; the second answer closes the Success box.
            Assert.Equal(new[] { "Save Configuration", "Success" }, Press("Save Current", "office|OK", "OK"));
            // List entries read "name - DHCP" or "name - Static", following the DHCP box at save
            // time.
            string listed = "office - " + (dhcp ? "DHCP" : "Static");
            Assert.Equal(new[] { listed }, SavedConfigs.Items.Cast<string>());
            SavedConfiguration saved = new ConfigManager(ConfigPath).GetConfiguration("office");
            Assert.Equal(InfoIP, saved.IP);
            Assert.Equal(Adapters.SelectedItem, saved.AdapterName);

            // Reopening proves the entry is read back from the file, not only kept in the first
            // form's list.
            Open();
            Assert.Equal(new[] { listed }, SavedConfigs.Items.Cast<string>());
        }

        [Fact]
        public void SaveCurrentWritesNotOverAFileItCouldNotRead()
        {
            // Truncated JSON the window cannot parse at start.
            File.WriteAllText(ConfigPath, "{ \"home\": ");
            Open();

            Assert.Equal(new[] { "Save Configuration", "Error" }, Press("Save Current", "office|OK", "OK"));
            // The unreadable file is left exactly as it was rather than replaced by the new entry.
            Assert.Equal("{ \"home\": ", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void SelectingAConfigurationNamesItInTheStatus()
        {
            // A DHCP entry is saved with an empty address.
            Save("home", true, "");
            Save("office", false, "198.51.100.20");
            Open();

            SavedConfigs.SelectedIndex = 0;
            Assert.Equal("Selected: home - DHCP", Status);
            SavedConfigs.SelectedIndex = 1;
            Assert.Equal("Selected: office - Static IP: 198.51.100.20", Status);
        }

        [Fact]
        public void LoadSelectedFillsTheFieldsAndAppliesThem()
        {
            Save("office", false, "198.51.100.30", "255.255.255.0", "");
            Open();
            // With nothing selected, Load Selected shows a Warning.
            Assert.Equal(new[] { "Warning" }, Press("Load Selected", "OK"));

            SavedConfigs.SelectedIndex = 0;
            // A successful load opens no box at all.
            Assert.Empty(Press("Load Selected"));
            Assert.False(Find<CheckBox>("dhcpCheckBox").Checked);
            Assert.Equal("198.51.100.30", Find<TextBox>("ipTextBox").Text);
            Assert.Equal("198.51.100.30", InfoIP);
        }

        [Fact]
        public void ApplySelectedSetsAStaticOrADhcpConfiguration()
        {
            Save("home", true, "");
            Save("office", false, "198.51.100.40", "255.255.255.0", "198.51.100.1");
            Open();

            SavedConfigs.SelectedIndex = 1;
            Assert.Empty(Press("Apply Selected"));
            Assert.Contains("DHCP: Disabled\r\n\r\nIP: 198.51.100.40\r\nSubnet: 255.255.255.0\r\nGateway: 198.51.100.1\r\n", Info);

            SavedConfigs.SelectedIndex = 0;
            Assert.Empty(Press("Apply Selected"));
            Assert.Contains("DHCP: Enabled", Info);
            // Switching to DHCP replaces the static address applied just before.
            Assert.NotEqual("198.51.100.40", InfoIP);
        }

        [Fact]
        public void ApplySelectedNamesABadValueInTheStatus()
        {
            // A gateway that is not an address: the error goes to the status label, no box opens,
            // and the info box stays as it was.
            Save("office", false, "198.51.100.40", "255.255.255.0", "gateway");
            Open();
            string before = Info;

            SavedConfigs.SelectedIndex = 0;
            Assert.Empty(Press("Apply Selected"));
            Assert.Equal("Error: Invalid gateway format: gateway", Status);
            Assert.Equal(before, Info);
        }

        [Fact]
        public void DeleteSelectedAsksFirst()
        {
            Save("home", true, "");
            Open();
            SavedConfigs.SelectedIndex = 0;

            // Answering No keeps the entry.
            Assert.Equal(new[] { "Confirm Delete" }, Press("Delete Selected", "No"));
            Assert.Single(SavedConfigs.Items);

            Assert.Equal(new[] { "Confirm Delete", "Success" }, Press("Delete Selected", "Yes", "OK"));
            Assert.Empty(SavedConfigs.Items);
            // The entry is removed from the file as well as the list.
            Assert.Empty(new ConfigManager(ConfigPath).Configurations);
        }

        [Fact]
        public void StayOnTopFollowsTheBox()
        {
            Open();
            // Found by its text, since Find matches Name or Text.
            CheckBox stayOnTop = Find<CheckBox>("Stay on Top");

            stayOnTop.Checked = true;
            Assert.True(form.TopMost);
            Assert.Equal("Stay on top enabled", Status);

            stayOnTop.Checked = false;
            Assert.False(form.TopMost);
            Assert.Equal("Stay on top disabled", Status);
        }

        [Theory]
        [InlineData("Open CMD", "Command prompt opened")]
        [InlineData("Network Config", "Network configuration opened")]
        [InlineData("IPConfig", "IPConfig command executed")]
        public void BottomButtonsStartTheirPrograms(string button, string status)
        {
            Open();
            // Process IDs taken before the click, so only windows this click opened are killed.
            var before = Process.GetProcessesByName("xterm").Select(p => p.Id).ToList();

            Assert.Empty(Press(button));
            Assert.Equal(status, Status);

            // close the window that the stand-in in stubs/bin opened
            for (int i = 0; i < 50; i++)
            {
                // Polls up to 50 times at 100 ms, about five seconds, as the window starts after
                // the click returns; stops after the first round that finds and kills any.
                var opened = Process.GetProcessesByName("xterm").Where(p => !before.Contains(p.Id)).ToList();
                opened.ForEach(p => p.Kill());
                if (opened.Count > 0)
                    break;
                Thread.Sleep(100);
            }
        }
    }
}
