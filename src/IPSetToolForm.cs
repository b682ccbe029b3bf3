/*
 * Builds a Windows Forms window for viewing network adapters, switching one between DHCP and a
 * static IPv4 address, and keeping named settings in a JSON file. The constructor creates the
 * controls first: the designer's InitializeComponent calls InitializeControls. It then opens a
 * ConfigManager on the file, fills the adapter list from WMI and fills the saved-configuration
 * list. Controls are held only in local variables, so every handler finds them again by Name
 * through Controls.Find. Choosing an adapter row sets selectedAdapter, which the apply, save and
 * detail actions all read. After a change is applied, the adapter list is reloaded and the
 * previous row is selected again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Management;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Drawing;

namespace IPSetTool
{
    public partial class IPSetToolForm : Form
    {
        /// <summary>
        /// Holds one NetworkAdapter per row of adapterListBox, in the same order, so a list-box
        /// index is used directly as an index into this list. LoadNetworkAdapters replaces it with
        /// a new list on each reload.
        /// </summary>
        private List<NetworkAdapter> adapters;
        /// <summary>
        /// The adapter every action works on. Only AdapterListBox_SelectedIndexChanged sets it, and
        /// it stays null until a row has been selected, which is why each action checks it before
        /// doing anything.
        /// </summary>
        private NetworkAdapter selectedAdapter;
        /// <summary>
        /// Owns the named saved configurations. Its Configurations dictionary is keyed by the text
        /// shown before " - " in the saved list.
        /// </summary>
        private ConfigManager configManager;
        /// <summary>
        /// Keeps the last message passed to UpdateStatus. It is written even when the status label
        /// cannot be found.
        /// </summary>
        private string statusText = "Ready";

        public IPSetToolForm()
        {
            // InitializeComponent ends by calling InitializeControls, so every named control
            // exists before the steps below search for them.
            InitializeComponent();
            // Set explicit path in the executable directory
            string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ipset_configs.json");
            // The JSON file is placed in the application's base directory, so its location follows
            // the executable rather than the current working directory.
            configManager = new ConfigManager(configPath);
            // Must run after the controls exist because it finds adapterListBox by name. If the
            // list box is missing, it only logs and leaves adapters empty.
            LoadNetworkAdapters();
            // Must follow the ConfigManager creation above, because it enumerates
            // configManager.Configurations.
            UpdateSavedConfigsList();
        }

        /// <summary>
        /// Builds the whole control tree in code. Other methods look controls up by the Name values
        /// set here (adapterListBox, infoTextBox, dhcpCheckBox, ipTextBox, subnetTextBox,
        /// gatewayTextBox, savedConfigsListBox and statusLabel). If one is renamed, its lookup
        /// returns null and the handlers that need it just return without doing anything.
        /// </summary>
        private void InitializeControls()
        {
            this.Text = "IP Set Tool";
            // These settings run after the designer's settings inside InitializeComponent, so they
            // replace its 700x550 client size and 600x450 minimum. The window opens at 650x750 and
            // can be resized between 600x650 and 1200x1000.
            this.Size = new System.Drawing.Size(650, 750);
            this.MinimumSize = new System.Drawing.Size(600, 650);
            this.MaximumSize = new System.Drawing.Size(1200, 1000);
            this.FormBorderStyle = FormBorderStyle.Sizable; // Allow resizing
            this.MaximizeBox = true; // Enable maximize
            this.StartPosition = FormStartPosition.CenterScreen;
            this.WindowState = FormWindowState.Normal; // Start in normal window state
            
            // Create a main panel
            TableLayoutPanel mainPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(5),
                RowCount = 6,
                ColumnCount = 1,
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None
            };
            
            // Set row styles for better space distribution
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f)); // Row for stay on top checkbox
            // The three percentage rows share only the height left after the fixed rows take 30 +
            // 40 + 22 = 92 pixels. For example, 500 spare pixels split into 175, 125 and 200.
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 35f)); // Network adapters and info
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 25f)); // IP Configuration section
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 40f)); // Saved configs
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f)); // Bottom buttons
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 22f)); // Status bar
            
            // Add Stay on Top checkbox at the top
            CheckBox chkStayOnTop = new CheckBox
            {
                Text = "Stay on Top",
                Dock = DockStyle.Left,
                AutoSize = true,
                Margin = new Padding(5, 5, 0, 0)
            };
            // Toggles the form's TopMost flag; the box starts unchecked, so the window starts as a
            // normal window.
            chkStayOnTop.CheckedChanged += StayOnTopCheckBox_CheckedChanged;
            // Goes in column 0, row 0. The other five rows are filled near the end of this method,
            // once their contents are built.
            mainPanel.Controls.Add(chkStayOnTop, 0, 0);
            
            // Main content panel
            TableLayoutPanel contentPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1
            };
            
            // Set column styles for left and right panels
            contentPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
            // Adapter list on the left at 40 percent, information box on the right at 60 percent.
            contentPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));
            
            // Left panel - Network adapters
            GroupBox adaptersGroup = new GroupBox
            {
                Text = "Network Adapters",
                Dock = DockStyle.Fill,
                Padding = new Padding(3),
                Margin = new Padding(2)
            };
            
            // Rows are added here in the same order as the adapters list, which is what lets the
            // selection handler index adapters by SelectedIndex.
            ListBox adapterListBox = new ListBox
            {
                Dock = DockStyle.Fill,
                Name = "adapterListBox"
            };
            // Fires on every change of SelectedIndex, including when LoadNetworkAdapters sets it
            // to 0 in code. A reload therefore re-selects and redisplays the first adapter.
            adapterListBox.SelectedIndexChanged += AdapterListBox_SelectedIndexChanged;
            
            Button refreshButton = new Button
            {
                Text = "Refresh Adapters",
                Dock = DockStyle.Bottom,
                Height = 25
            };
            // Reloads from WMI, which also resets the selection to the first row.
            refreshButton.Click += RefreshButton_Click;
            
            // The fill-docked list is added before the bottom-docked button. WinForms lays out
            // docking from the last-added control, so the button takes the bottom strip and the
            // list fills what remains.
            adaptersGroup.Controls.Add(adapterListBox);
            adaptersGroup.Controls.Add(refreshButton);
            
            // Right panel - Adapter info
            GroupBox infoGroup = new GroupBox
            {
                Text = "Adapter Information",
                Dock = DockStyle.Fill,
                Padding = new Padding(3),
                Margin = new Padding(2)
            };
            
            // Read-only box that UpdateAdapterInfo clears and rewrites for each selection.
            TextBox infoTextBox = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                Dock = DockStyle.Fill,
                ScrollBars = ScrollBars.Vertical,
                Name = "infoTextBox"
            };
            
            Button detailsButton = new Button
            {
                Text = "Show Detailed Info",
                Dock = DockStyle.Bottom,
                Height = 25
            };
            // Opens a message box with every address, gateway and DNS entry of the selected
            // adapter.
            detailsButton.Click += DetailsButton_Click;
            
            infoGroup.Controls.Add(infoTextBox);
            infoGroup.Controls.Add(detailsButton);
            
            // Add to content panel
            contentPanel.Controls.Add(adaptersGroup, 0, 0);
            contentPanel.Controls.Add(infoGroup, 1, 0);
            
            // IP Configuration section
            GroupBox ipConfigGroup = new GroupBox
            {
                Text = "IP Configuration",
                Dock = DockStyle.Fill,
                Padding = new Padding(3),
                Margin = new Padding(2)
            };
            
            TableLayoutPanel ipPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1
            };
            
            // Set column styles
            ipPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            ipPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            
            // DHCP section
            GroupBox dhcpGroup = new GroupBox
            {
                Text = "DHCP Configuration",
                Dock = DockStyle.Fill,
                Padding = new Padding(3),
                Margin = new Padding(2)
            };
            
            // Starts checked, but the static fields stay enabled until ToggleDhcp first runs. The
            // selection handler then sets this box to match the chosen adapter.
            CheckBox dhcpCheckBox = new CheckBox
            {
                Text = "Enable DHCP (Automatic IP)",
                Checked = true,
                Name = "dhcpCheckBox",
                AutoSize = true,
                Location = new Point(10, 25)
            };
            // Each change re-runs ToggleDhcp. It enables or disables the static fields and, when
            // switching to static, copies the selected adapter's first address, mask and gateway
            // into them.
            dhcpCheckBox.CheckedChanged += DhcpCheckBox_CheckedChanged;
            
            // Placed with fixed coordinates rather than a layout, because dhcpGroup is a plain
            // GroupBox.
            Button activateDhcpButton = new Button
            {
                Text = "Activate DHCP",
                Width = 130,
                Height = 25,
                Location = new Point(10, 55)
            };
            // Forces the checkbox on and enables DHCP on the selected adapter right away.
            activateDhcpButton.Click += ActivateDhcpButton_Click;
            
            dhcpGroup.Controls.Add(dhcpCheckBox);
            dhcpGroup.Controls.Add(activateDhcpButton);
            
            // Static IP section
            GroupBox staticIpGroup = new GroupBox
            {
                Text = "Static IP Configuration",
                Dock = DockStyle.Fill,
                Padding = new Padding(3),
                Margin = new Padding(2)
            };
            
            TableLayoutPanel staticIpLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 4,
                Padding = new Padding(3)
            };
            
            // Set column styles
            staticIpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
            staticIpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));
            
            Label ipLabel = new Label { Text = "IP Address:", Anchor = AnchorStyles.Left };
            // The text in this box and the two below is what SetStaticIpButton_Click sends to the
            // adapter. ToggleDhcp and the selection handler also overwrite it.
            TextBox ipTextBox = new TextBox { 
                Name = "ipTextBox", 
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Width = 150
            };
            
            Label subnetLabel = new Label { Text = "Subnet Mask:", Anchor = AnchorStyles.Left };
            TextBox subnetTextBox = new TextBox { 
                Name = "subnetTextBox", 
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Width = 150
            };
            
            Label gatewayLabel = new Label { Text = "Default Gateway:", Anchor = AnchorStyles.Left };
            TextBox gatewayTextBox = new TextBox { 
                Name = "gatewayTextBox", 
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Width = 150
            };
            
            Button setStaticButton = new Button
            {
                Text = "Set Static IP",
                Dock = DockStyle.Fill
            };
            // Validates and applies the three boxes, then reads the adapter back to confirm the
            // change.
            setStaticButton.Click += SetStaticIpButton_Click;
            
            staticIpLayout.Controls.Add(ipLabel, 0, 0);
            staticIpLayout.Controls.Add(ipTextBox, 1, 0);
            staticIpLayout.Controls.Add(subnetLabel, 0, 1);
            staticIpLayout.Controls.Add(subnetTextBox, 1, 1);
            staticIpLayout.Controls.Add(gatewayLabel, 0, 2);
            staticIpLayout.Controls.Add(gatewayTextBox, 1, 2);
            staticIpLayout.Controls.Add(setStaticButton, 0, 3);
            // The button spans both columns of the fourth row, under the three label and box
            // pairs.
            staticIpLayout.SetColumnSpan(setStaticButton, 2);
            
            staticIpGroup.Controls.Add(staticIpLayout);
            
            // Add DHCP and Static IP sections
            ipPanel.Controls.Add(dhcpGroup, 0, 0);
            ipPanel.Controls.Add(staticIpGroup, 1, 0);
            
            ipConfigGroup.Controls.Add(ipPanel);
            
            // Saved Configurations section
            GroupBox savedConfigsGroup = new GroupBox
            {
                Text = "Saved Configurations",
                Dock = DockStyle.Fill,
                Padding = new Padding(3),
                Margin = new Padding(2)
            };
            
            TableLayoutPanel savedConfigsPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1
            };
            
            // Give more space to the list box (65/35 split)
            savedConfigsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65f));
            savedConfigsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35f));
            
            // Rows read "name - DHCP" or "name - Static". Handlers recover the dictionary key by
            // cutting the text at the first " - ".
            ListBox savedConfigsListBox = new ListBox
            {
                Dock = DockStyle.Fill,
                Name = "savedConfigsListBox"
            };
            // Only updates the status bar; selecting a row applies nothing.
            savedConfigsListBox.SelectedIndexChanged += SavedConfigsListBox_SelectedIndexChanged;
            
            // Four buttons stacked in one column beside the saved list.
            TableLayoutPanel configButtonsPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 4,
                ColumnCount = 1
            };
            
            Button saveCurrentButton = new Button
            {
                Text = "Save Current",
                Dock = DockStyle.Fill
            };
            // Saves the selected adapter's current live settings under a name the user types in.
            saveCurrentButton.Click += SaveCurrentButton_Click;
            
            Button loadSelectedButton = new Button
            {
                Text = "Load Selected",
                Dock = DockStyle.Fill
            };
            // Load fills the form fields from the saved entry and then applies it to the selected
            // adapter as well.
            loadSelectedButton.Click += LoadSelectedButton_Click;
            
            Button applySelectedButton = new Button
            {
                Text = "Apply Selected",
                Dock = DockStyle.Fill
            };
            // Apply sends the saved entry straight to the selected adapter without changing the
            // form fields.
            applySelectedButton.Click += ApplySelectedButton_Click;
            
            Button deleteSelectedButton = new Button
            {
                Text = "Delete Selected",
                Dock = DockStyle.Fill
            };
            // Asks for confirmation before removing the entry from the manager.
            deleteSelectedButton.Click += DeleteSelectedButton_Click;
            
            configButtonsPanel.Controls.Add(saveCurrentButton, 0, 0);
            configButtonsPanel.Controls.Add(loadSelectedButton, 0, 1);
            configButtonsPanel.Controls.Add(applySelectedButton, 0, 2);
            configButtonsPanel.Controls.Add(deleteSelectedButton, 0, 3);
            
            savedConfigsPanel.Controls.Add(savedConfigsListBox, 0, 0);
            savedConfigsPanel.Controls.Add(configButtonsPanel, 1, 0);
            
            savedConfigsGroup.Controls.Add(savedConfigsPanel);
            
            // Bottom buttons
            TableLayoutPanel bottomButtonsPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 1,
                Margin = new Padding(5, 2, 5, 2)  // Adjust margins for more spacing
            };
            
            // Set column styles for even distribution
            bottomButtonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            bottomButtonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            // The three widths add up to 100 percent.
            bottomButtonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.34f));
            
            Button cmdButton = new Button
            {
                Text = "Open CMD",
                Dock = DockStyle.Fill,
                Margin = new Padding(2)
            };
            cmdButton.Click += CmdButton_Click;
            
            Button networkConfigButton = new Button
            {
                Text = "Network Config",
                Dock = DockStyle.Fill,
                Margin = new Padding(2)
            };
            networkConfigButton.Click += NetworkConfigButton_Click;
            
            Button ipconfigButton = new Button
            {
                Text = "IPConfig",
                Dock = DockStyle.Fill,
                Margin = new Padding(2)
            };
            ipconfigButton.Click += IpconfigButton_Click;
            
            bottomButtonsPanel.Controls.Add(cmdButton, 0, 0);
            bottomButtonsPanel.Controls.Add(networkConfigButton, 1, 0);
            bottomButtonsPanel.Controls.Add(ipconfigButton, 2, 0);
            
            // Status bar at the bottom
            StatusStrip statusBar = new StatusStrip
            {
                Dock = DockStyle.Bottom
            };
            
            // UpdateStatus finds this label through statusBar.Items["statusLabel"], so its Name
            // must stay unchanged.
            ToolStripStatusLabel statusLabel = new ToolStripStatusLabel
            {
                Name = "statusLabel"
            };
            statusBar.Items.Add(statusLabel);
            
            // Add all panels to main layout
            mainPanel.Controls.Add(contentPanel, 0, 1);
            mainPanel.Controls.Add(ipConfigGroup, 0, 2);
            mainPanel.Controls.Add(savedConfigsGroup, 0, 3);
            mainPanel.Controls.Add(bottomButtonsPanel, 0, 4);
            // The status strip sits inside mainPanel rather than directly on the form.
            // UpdateStatus finds it with its second search, which looks inside the form's
            // TableLayoutPanels.
            mainPanel.Controls.Add(statusBar, 0, 5);
            
            // Add main panel to form
            this.Controls.Add(mainPanel);
            
            // Runs only after mainPanel has been added to the form, because UpdateStatus searches
            // the form's controls for the strip.
            UpdateStatus("Ready");
        }
        
        /// <summary>
        /// Rebuilds adapters and adapterListBox from a WMI query of IP-enabled adapter
        /// configurations, logging each step. If one adapter fails, it is logged and skipped. If
        /// the query itself fails, the error is rethrown to the outer handler, which shows a
        /// message box and sets the status. When rows were added, selecting row 0 triggers the
        /// selection handler, so a caller that wants another row must select it again afterwards.
        /// </summary>
        private void LoadNetworkAdapters()
        {
            try
            {
                Logger.Log("Starting LoadNetworkAdapters method");
                // The new list is created before the list box is looked up, so the old adapters
                // are dropped even when the box is missing.
                adapters = new List<NetworkAdapter>();
                
                ListBox adapterListBox = this.Controls.Find("adapterListBox", true).FirstOrDefault() as ListBox;
                if (adapterListBox != null)
                {
                    adapterListBox.Items.Clear();
                    Logger.Log("adapterListBox found and cleared");
                    
                    Logger.Log("Querying WMI for network adapters...");
                    
                    // First try the standard query with IPEnabled
                    try
                    {
                        // Each Win32_NetworkAdapterConfiguration row whose IPEnabled is true
                        // becomes one NetworkAdapter below.
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                            "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE");
                        Logger.Log("Created ManagementObjectSearcher");
                        
                        // Get runs the query; Count and the foreach loop below both work on this
                        // one collection.
                        ManagementObjectCollection queryCollection = searcher.Get();
                        Logger.Log($"Found {queryCollection.Count} network adapters in WMI");
                        
                        if (queryCollection.Count == 0)
                        {
                            Logger.Log("WARNING: No network adapters found in WMI query");
                            // Try an alternative query without IPEnabled filter
                            Logger.Log("Trying alternative WMI query...");
                            ManagementObjectSearcher altSearcher = new ManagementObjectSearcher(
                                "SELECT * FROM Win32_NetworkAdapter WHERE NetEnabled = TRUE");
                            
                            ManagementObjectCollection altCollection = altSearcher.Get();
                            Logger.Log($"Alternative query found {altCollection.Count} adapters");
                        }
                        
                        foreach (ManagementObject adapter in queryCollection)
                        {
                            try
                            {
                                if (adapter == null)
                                {
                                    Logger.Log("ERROR: ManagementObject is null");
                                    continue;
                                }
                                
                                // Rows without a Description property are skipped before any
                                // NetworkAdapter is built, because the list shows that text.
                                if (!adapter.Properties.Cast<PropertyData>().Any(p => p.Name == "Description"))
                                {
                                    Logger.Log("ERROR: Description property not found in adapter");
                                    continue;
                                }
                                
                                string description = adapter["Description"] as string;
                                Logger.Log("Processing adapter: " + description);
                                
                                // Log all available properties for this adapter
                                Logger.Log("Adapter properties:");
                                // Used only for logging. String arrays such as address lists are
                                // joined with commas, and other values use ToString. A property
                                // that throws is logged and does not stop processing of the
                                // adapter.
                                foreach (PropertyData prop in adapter.Properties)
                                {
                                    try
                                    {
                                        string value = "null";
                                        if (prop.Value != null)
                                        {
                                            // Special handling for array properties
                                            if (prop.Value is string[] stringArray)
                                            {
                                                value = string.Join(", ", stringArray);
                                            }
                                            else
                                            {
                                                value = prop.Value.ToString();
                                            }
                                        }
                                        Logger.Log($"{prop.Name}: {value}");
                                    }
                                    catch (Exception propEx)
                                    {
                                        Logger.Log($"Error getting property {prop.Name}: {propEx.Message}");
                                    }
                                }
                                
                                // The adapter goes into both lists in the same step, and only
                                // after construction succeeds, which keeps list-box indexes equal
                                // to adapters indexes.
                                NetworkAdapter netAdapter = new NetworkAdapter(adapter);
                                adapters.Add(netAdapter);
                                
                                adapterListBox.Items.Add(netAdapter.Description);
                                // Only the first address is logged; "None" is written when the
                                // list is empty.
                                string ipAddress = netAdapter.IPAddress.Count > 0 ? netAdapter.IPAddress[0] : "None";
                                Logger.Log($"Added adapter: {netAdapter.Description}, DHCP: {netAdapter.DHCPEnabled}, IP: {ipAddress}");
                            }
                            catch (Exception ex)
                            {
                                // A failure here affects only this adapter; the loop goes on with
                                // the next row.
                                Logger.Log("Error processing adapter: " + ex.Message);
                                Logger.Log("Stack trace: " + ex.StackTrace);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Error querying WMI: " + ex.Message);
                        Logger.Log("Stack trace: " + ex.StackTrace);
                        // Rethrowing skips the row-count check below and reaches the outer catch,
                        // so the user sees one error dialog.
                        throw; // Rethrow to be caught by outer try-catch
                    }
                    
                    if (adapterListBox.Items.Count > 0)
                    {
                        // Setting the index fires AdapterListBox_SelectedIndexChanged immediately.
                        // That sets selectedAdapter to adapters[0] and refills the information box
                        // and IP fields.
                        adapterListBox.SelectedIndex = 0;
                        UpdateStatus($"Found {adapterListBox.Items.Count} network adapters");
                        Logger.Log($"Successfully loaded {adapterListBox.Items.Count} adapters");
                    }
                    else
                    {
                        // With no rows, selectedAdapter keeps the object from before the reload,
                        // since only the selection handler changes it.
                        UpdateStatus("No network adapters found");
                        Logger.Log("No network adapters found");
                    }
                }
                else
                {
                    Logger.Log("ERROR: adapterListBox control not found");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception in LoadNetworkAdapters: " + ex.Message);
                Logger.Log("Stack trace: " + ex.StackTrace);
                // Reached from a rethrown query failure or from any other exception in this
                // method. The list may already be cleared at this point.
                MessageBox.Show($"Failed to load network adapters: {ex.Message}", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                UpdateStatus("Error loading adapters");
            }
        }

        /// <summary>
        /// Shows a short summary. Only the first address, mask and gateway are printed. The subnet
        /// and gateway lines are left out when their lists are empty, while an empty address list
        /// prints "No IP Address".
        /// </summary>
        private void UpdateAdapterInfo(NetworkAdapter adapter)
        {
            if (adapter == null) return;
            
            // If the box cannot be found, the method returns and nothing is shown.
            TextBox infoTextBox = this.Controls.Find("infoTextBox", true).FirstOrDefault() as TextBox;
            if (infoTextBox == null) return;
            
            infoTextBox.Clear();
            infoTextBox.AppendText($"Adapter: {adapter.Description}\r\n");
            infoTextBox.AppendText($"\r\n");
            infoTextBox.AppendText($"DHCP: {(adapter.DHCPEnabled ? "Enabled" : "Disabled")}\r\n");
            
            if (adapter.IPAddress.Count > 0)
            {
                infoTextBox.AppendText($"\r\nIP: {adapter.IPAddress[0]}\r\n");
            }
            else
            {
                infoTextBox.AppendText($"\r\nNo IP Address\r\n");
            }
            
            if (adapter.IPSubnet.Count > 0)
            {
                infoTextBox.AppendText($"Subnet: {adapter.IPSubnet[0]}\r\n");
            }
            
            if (adapter.DefaultIPGateway.Count > 0)
            {
                infoTextBox.AppendText($"Gateway: {adapter.DefaultIPGateway[0]}\r\n");
            }
        }
        
        /// <summary>
        /// Stores the text, then looks for a StatusStrip directly on the form, and after that for
        /// one directly inside any of the form's top-level TableLayoutPanels. The strip built in
        /// InitializeControls is found by the second search. A strip nested any deeper would not be
        /// found, and the label would stay unchanged.
        /// </summary>
        private void UpdateStatus(string status)
        {
            statusText = status;
            
            // Find the status bar
            StatusStrip statusBar = this.Controls.OfType<StatusStrip>().FirstOrDefault()
                ?? this.Controls.OfType<TableLayoutPanel>().SelectMany(p => p.Controls.OfType<StatusStrip>()).FirstOrDefault();
            if (statusBar != null)
            {
                // Get the status label
                ToolStripStatusLabel statusLabel = statusBar.Items["statusLabel"] as ToolStripStatusLabel;
                if (statusLabel != null)
                {
                    // Items["statusLabel"] looks items up by Name, matching the label created in
                    // InitializeControls.
                    statusLabel.Text = status;
                }
            }
        }
        
        /// <summary>
        /// Clears the list and refills it in the dictionary's enumeration order. For example, key
        /// "Office" with DHCP false shows as "Office - Static", and a null entry shows only the
        /// bare key.
        /// </summary>
        private void UpdateSavedConfigsList()
        {
            ListBox savedConfigsListBox = this.Controls.Find("savedConfigsListBox", true).FirstOrDefault() as ListBox;
            if (savedConfigsListBox == null) return;
            
            savedConfigsListBox.Items.Clear();
            
            foreach (var kvp in configManager.Configurations)
            {
                string displayText = kvp.Key;
                var config = kvp.Value;
                
                // Add DHCP/Static status to the display text
                if (config != null)
                {
                    displayText += $" - {(config.DHCP ? "DHCP" : "Static")}";
                }
                
                savedConfigsListBox.Items.Add(displayText);
            }
        }
        
        /// <summary>
        /// Runs from the checkbox event and is also called directly. When DHCP is checked, it
        /// disables the three boxes and keeps their text. When unchecked, it enables them and
        /// overwrites each box with the selected adapter's first value. A box whose matching list
        /// is empty is left unchanged.
        /// </summary>
        private void ToggleDhcp()
        {
            CheckBox dhcpCheckBox = this.Controls.Find("dhcpCheckBox", true).FirstOrDefault() as CheckBox;
            if (dhcpCheckBox == null) return;
            
            TextBox ipTextBox = this.Controls.Find("ipTextBox", true).FirstOrDefault() as TextBox;
            TextBox subnetTextBox = this.Controls.Find("subnetTextBox", true).FirstOrDefault() as TextBox;
            TextBox gatewayTextBox = this.Controls.Find("gatewayTextBox", true).FirstOrDefault() as TextBox;
            
            // All three boxes must exist; otherwise nothing changes, not even the enabled state.
            if (ipTextBox == null || subnetTextBox == null || gatewayTextBox == null) return;
            
            bool isDHCP = dhcpCheckBox.Checked;
            ipTextBox.Enabled = !isDHCP;
            subnetTextBox.Enabled = !isDHCP;
            gatewayTextBox.Enabled = !isDHCP;
            
            if (!isDHCP)
            {
                // When switching to static, populate with current IP if available
                if (selectedAdapter != null)
                {
                    // Fills the boxes from the values stored on selectedAdapter when it was last
                    // loaded or refreshed, not from a new WMI query.
                    if (selectedAdapter.IPAddress.Count > 0)
                        ipTextBox.Text = selectedAdapter.IPAddress[0];
                        
                    if (selectedAdapter.IPSubnet.Count > 0)
                        subnetTextBox.Text = selectedAdapter.IPSubnet[0];
                        
                    if (selectedAdapter.DefaultIPGateway.Count > 0)
                        gatewayTextBox.Text = selectedAdapter.DefaultIPGateway[0];
                }
            }
        }

        /// <summary>
        /// Builds a fuller report than UpdateAdapterInfo. Each address is paired with the subnet at
        /// the same index, every gateway and DNS server is listed, and the MAC address is added
        /// when present.
        /// </summary>
        private void ShowCurrentAdapterInfo()
        {
            if (selectedAdapter == null)
            {
                MessageBox.Show("Please select a network adapter first.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            string infoMessage = $"Adapter: {selectedAdapter.Description}\r\n\r\n";
            infoMessage += $"DHCP Enabled: {selectedAdapter.DHCPEnabled}\r\n";
            
            if (selectedAdapter.IPAddress.Count > 0)
            {
                infoMessage += "\r\nIP Address(es):\r\n";
                for (int i = 0; i < selectedAdapter.IPAddress.Count; i++)
                {
                    // Addresses and subnets are matched by position. When there are fewer subnets,
                    // the extra addresses print alone; for example, two addresses and one subnet
                    // print "a / mask" and then just "b".
                    if (i < selectedAdapter.IPSubnet.Count)
                        infoMessage += $"  {selectedAdapter.IPAddress[i]} / {selectedAdapter.IPSubnet[i]}\r\n";
                    else
                        infoMessage += $"  {selectedAdapter.IPAddress[i]}\r\n";
                }
            }
            else
            {
                infoMessage += "\r\nNo IP Address assigned\r\n";
            }
            
            if (selectedAdapter.DefaultIPGateway.Count > 0)
            {
                infoMessage += "\r\nDefault Gateway(s):\r\n";
                foreach (var gateway in selectedAdapter.DefaultIPGateway)
                {
                    infoMessage += $"  {gateway}\r\n";
                }
            }
            else
            {
                infoMessage += "\r\nNo Default Gateway assigned\r\n";
            }
            
            // DNSServerSearchOrder is checked for null as well as for being empty; the other lists
            // are only checked with Count.
            if (selectedAdapter.DNSServerSearchOrder != null && selectedAdapter.DNSServerSearchOrder.Count > 0)
            {
                infoMessage += "\r\nDNS Server(s):\r\n";
                foreach (var dns in selectedAdapter.DNSServerSearchOrder)
                {
                    infoMessage += $"  {dns}\r\n";
                }
            }
            
            if (!string.IsNullOrEmpty(selectedAdapter.MACAddress))
            {
                infoMessage += $"\r\nMAC Address: {selectedAdapter.MACAddress}\r\n";
            }
            
            MessageBox.Show(infoMessage, "Current Adapter Information", 
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        
        /// <summary>
        /// Copies the chosen adapter's state into the form: the information box, the DHCP checkbox
        /// and the three static fields.
        /// </summary>
        private void AdapterListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox adapterListBox = sender as ListBox;
            // An index of -1 arrives when the list is cleared during a reload. An index past
            // adapters.Count would mean the list box and adapters are out of step. Both cases are
            // ignored.
            if (adapterListBox == null || adapterListBox.SelectedIndex < 0 || adapterListBox.SelectedIndex >= adapters.Count)
                return;
                
            // Works because list-box rows and adapters entries are added together in
            // LoadNetworkAdapters.
            selectedAdapter = adapters[adapterListBox.SelectedIndex];
            UpdateAdapterInfo(selectedAdapter);
            
            CheckBox dhcpCheckBox = this.Controls.Find("dhcpCheckBox", true).FirstOrDefault() as CheckBox;
            TextBox ipTextBox = this.Controls.Find("ipTextBox", true).FirstOrDefault() as TextBox;
            TextBox subnetTextBox = this.Controls.Find("subnetTextBox", true).FirstOrDefault() as TextBox;
            TextBox gatewayTextBox = this.Controls.Find("gatewayTextBox", true).FirstOrDefault() as TextBox;
            
            // Changing Checked fires DhcpCheckBox_CheckedChanged only when the value actually
            // changes.
            if (dhcpCheckBox != null)
                dhcpCheckBox.Checked = selectedAdapter.DHCPEnabled;
                
            // Each box shows the adapter's first value or is cleared, so no text from the
            // previously selected adapter remains.
            if (ipTextBox != null && selectedAdapter.IPAddress.Count > 0)
                ipTextBox.Text = selectedAdapter.IPAddress[0];
            else if (ipTextBox != null)
                ipTextBox.Text = string.Empty;
                
            if (subnetTextBox != null && selectedAdapter.IPSubnet.Count > 0)
                subnetTextBox.Text = selectedAdapter.IPSubnet[0];
            else if (subnetTextBox != null)
                subnetTextBox.Text = string.Empty;
                
            if (gatewayTextBox != null && selectedAdapter.DefaultIPGateway.Count > 0)
                gatewayTextBox.Text = selectedAdapter.DefaultIPGateway[0];
            else if (gatewayTextBox != null)
                gatewayTextBox.Text = string.Empty;
                
            // Needed because the checkbox event may not have fired above. This call makes the
            // boxes' enabled state match the new adapter in every case.
            ToggleDhcp();
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            // After the reload, the first adapter is selected, not the one chosen before.
            LoadNetworkAdapters();
        }
        
        private void DetailsButton_Click(object sender, EventArgs e)
        {
            ShowCurrentAdapterInfo();
        }
        
        private void DhcpCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Triggered by user clicks and by code that assigns Checked, such as the selection
            // handler and the load action.
            ToggleDhcp();
        }
        
        /// <summary>
        /// Enables DHCP on the selected adapter straight away. On success, it reloads the adapter
        /// list and restores the row that was selected.
        /// </summary>
        private void ActivateDhcpButton_Click(object sender, EventArgs e)
        {
            if (selectedAdapter == null)
            {
                MessageBox.Show("Please select a network adapter first.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // Ensure DHCP checkbox is checked and textboxes are disabled
            CheckBox dhcpCheckBox = this.Controls.Find("dhcpCheckBox", true).FirstOrDefault() as CheckBox;
            if (dhcpCheckBox != null)
            {
                // Setting Checked to true fires ToggleDhcp only if the box was unchecked, so
                // ToggleDhcp is called again to disable the boxes either way.
                dhcpCheckBox.Checked = true;
                ToggleDhcp();
            }
            
            // Enable DHCP
            try
            {
                // EnableDHCP returns an int status. This code treats 0 as success and reports any
                // other value to the user as an error code.
                int result = selectedAdapter.EnableDHCP();
                
                if (result == 0) // Success
                {
                    // Show a message box with success result
                    MessageBox.Show("DHCP enabled successfully.", "Success", 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    
                    // Update status
                    UpdateStatus("DHCP enabled successfully");
                    
                    // The row is recorded before reloading because LoadNetworkAdapters resets the
                    // selection to row 0. Setting it back afterwards fires the selection handler
                    // again, so selectedAdapter becomes the refreshed object for the same row. For
                    // example, row 2 goes to 0 during the reload and then back to 2.
                    int selectedIndex = (this.Controls.Find("adapterListBox", true).FirstOrDefault() as ListBox)?.SelectedIndex ?? -1;
                    LoadNetworkAdapters();
                    
                    if (selectedIndex >= 0)
                    {
                        ListBox adapterListBox = this.Controls.Find("adapterListBox", true).FirstOrDefault() as ListBox;
                        // The bound check covers a reload that returned fewer adapters than
                        // before.
                        if (adapterListBox != null && selectedIndex < adapterListBox.Items.Count)
                            adapterListBox.SelectedIndex = selectedIndex;
                    }
                }
                else
                {
                    // Show a message box with error result
                    MessageBox.Show($"Failed to enable DHCP. Error code: {result}", "Error", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    
                    // Update status
                    UpdateStatus($"Failed to enable DHCP. Error code: {result}");
                }
            }
            catch (Exception ex)
            {
                // An exception from EnableDHCP or from the reload ends here; the checkbox stays
                // checked.
                MessageBox.Show($"Failed to enable DHCP: {ex.Message}", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                UpdateStatus("Error enabling DHCP");
            }
        }
        
        /// <summary>
        /// Validates the typed address, mask and optional gateway. It applies them with
        /// EnableStatic and then SetGateways, waits, reads the adapter back, and reports whether
        /// the requested address appears and whether VerifyIpConfiguration passes.
        /// </summary>
        private void SetStaticIpButton_Click(object sender, EventArgs e)
        {
            if (selectedAdapter == null)
            {
                MessageBox.Show("Please select a network adapter first.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            TextBox ipTextBox = this.Controls.Find("ipTextBox", true).FirstOrDefault() as TextBox;
            TextBox subnetTextBox = this.Controls.Find("subnetTextBox", true).FirstOrDefault() as TextBox;
            TextBox gatewayTextBox = this.Controls.Find("gatewayTextBox", true).FirstOrDefault() as TextBox;
            
            if (ipTextBox == null || subnetTextBox == null || gatewayTextBox == null)
                return;
                
            // The boxes are read before the DHCP checkbox is cleared below. Clearing it fires
            // ToggleDhcp, which overwrites the boxes with the adapter's current values, so reading
            // them afterwards would lose what the user typed.
            string ipAddress = ipTextBox.Text.Trim();
            string subnetMask = subnetTextBox.Text.Trim();
            string gateway = gatewayTextBox.Text.Trim();
            
            // Uncheck DHCP checkbox and enable IP text boxes when Static IP is selected
            CheckBox dhcpCheckBox = this.Controls.Find("dhcpCheckBox", true).FirstOrDefault() as CheckBox;
            if (dhcpCheckBox != null)
            {
                // Enabled is also set directly, because CheckedChanged does not fire when the box
                // was already unchecked.
                dhcpCheckBox.Checked = false;
                ipTextBox.Enabled = true;
                subnetTextBox.Enabled = true;
                gatewayTextBox.Enabled = true;
            }
            
            Logger.Log("User entered - IP: " + ipAddress + ", Subnet: " + subnetMask + ", Gateway: " + gateway);
            
            // The gateway may be left blank, but the address and mask may not.
            if (string.IsNullOrEmpty(ipAddress) || string.IsNullOrEmpty(subnetMask))
            {
                MessageBox.Show("IP Address and Subnet Mask are required for static IP configuration.", 
                    "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // Validate IP address
            if (!IsValidIPAddress(ipAddress))
            {
                // Every validation failure returns before any call reaches the adapter, so nothing
                // is changed.
                MessageBox.Show($"Invalid IP address format: {ipAddress}\nPlease enter a valid IP address (e.g., 192.168.1.100)", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            // Validate subnet mask
            if (!IsValidIPAddress(subnetMask))
            {
                MessageBox.Show($"Invalid subnet mask format: {subnetMask}\nPlease enter a valid subnet mask (e.g., 255.255.255.0)", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            // Validate gateway if provided
            if (!string.IsNullOrEmpty(gateway) && !IsValidIPAddress(gateway))
            {
                // A gateway is validated only when one was entered; a blank gateway skips this
                // check and the SetGateways call below.
                MessageBox.Show($"Invalid gateway format: {gateway}\nPlease enter a valid gateway address (e.g., 192.168.1.1)", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            try
            {
                // Get current adapter status before making changes
                string currentIP = selectedAdapter.IPAddress.Count > 0 ? selectedAdapter.IPAddress[0] : "None";
                // These "before" values, and the ones logged below, are used only for the log; the
                // checks further down do not use them.
                string currentSubnet = selectedAdapter.IPSubnet.Count > 0 ? selectedAdapter.IPSubnet[0] : "None";
                string currentGateway = selectedAdapter.DefaultIPGateway.Count > 0 ? selectedAdapter.DefaultIPGateway[0] : "None";
                bool currentDhcp = selectedAdapter.DHCPEnabled;
                
                Logger.Log("===== STATIC IP CONFIGURATION ATTEMPT =====");
                Logger.Log("Adapter before changes - Name: " + selectedAdapter.Description);
                Logger.Log($"Current IP: {currentIP}, Subnet: {currentSubnet}, Gateway: {currentGateway}, DHCP: {currentDhcp}");
                Logger.Log("MAC Address: " + selectedAdapter.MACAddress);
                
                UpdateStatus("Applying static IP configuration...");
                
                // For the assignment to work, DHCP must be disabled first - this happens in EnableStatic
                if (selectedAdapter.DHCPEnabled)
                {
                    Logger.Log("DHCP is currently enabled, will be disabled by EnableStatic");
                }
                
                // Set static IP
                Logger.Log($"IPSetToolForm - Calling EnableStatic with IP: {ipAddress}, Subnet: {subnetMask}");
                Logger.Log("IP value type: " + ipAddress.GetType().FullName);
                Logger.Log("Subnet value type: " + subnetMask.GetType().FullName);
                
                Logger.Log($"IPSetToolForm - IP address before EnableStatic: {ipAddress}");
                Logger.Log($"Adapter object hash code: {selectedAdapter.GetHashCode()}");
                
                // The mask is passed together with the address. The gateway is set in a separate
                // call, and only after this call returns 0.
                int result = selectedAdapter.EnableStatic(ipAddress, subnetMask);
                Logger.Log($"IPSetToolForm - EnableStatic result: {result}");
                Logger.Log("EnableStatic completed");
                
                if (result == 0)
                {
                    Logger.Log("EnableStatic returned success (0)");
                    // Set gateway separately if provided
                    if (!string.IsNullOrEmpty(gateway))
                    {
                        UpdateStatus("Setting gateway...");
                        Logger.Log("Setting gateway: " + gateway);
                        // A nonzero gateway result shows a warning but does not stop the read-back
                        // below, because the address part has already been applied.
                        int gwResult = selectedAdapter.SetGateways(gateway);
                        Logger.Log($"SetGateways result: {gwResult}");
                        
                        if (gwResult != 0)
                        {
                            Logger.Log($"Failed to set gateway. Error code: {gwResult}");
                            MessageBox.Show($"IP set successfully but failed to set gateway. Error code: {gwResult}", 
                                "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            Logger.Log("Gateway set successfully");
                        }
                    }
                    
                    // Force a delay to allow changes to propagate
                    Logger.Log("Waiting for changes to apply (3 seconds)...");
                    // Sleep runs on the UI thread, so the window does not respond during these
                    // three seconds before the adapter is read again.
                    System.Threading.Thread.Sleep(3000);
                    
                    // Refresh adapter properties to check if IP was applied
                    Logger.Log("Refreshing adapter properties...");
                    // RefreshProperties re-reads the adapter, so the lists checked below reflect
                    // the change rather than the values captured when the row was selected.
                    selectedAdapter.RefreshProperties();
                    
                    string newIP = selectedAdapter.IPAddress.Count > 0 ? selectedAdapter.IPAddress[0] : "None";
                    string newSubnet = selectedAdapter.IPSubnet.Count > 0 ? selectedAdapter.IPSubnet[0] : "None";
                    string newGateway = selectedAdapter.DefaultIPGateway.Count > 0 ? selectedAdapter.DefaultIPGateway[0] : "None";
                    bool newDhcp = selectedAdapter.DHCPEnabled;
                    
                    Logger.Log($"After applying changes - New IP: {newIP}, Subnet: {newSubnet}, Gateway: {newGateway}, DHCP: {newDhcp}");
                    
                    // Run the verification method to check IP configuration in detail
                    Logger.Log("Running detailed IP configuration verification...");
                    bool verificationResult = selectedAdapter.VerifyIpConfiguration();
                    Logger.Log($"Verification result: {verificationResult}");
                    
                    if (newIP == ipAddress && verificationResult)
                    {
                        Logger.Log("SUCCESS: IP address was set correctly and verified");
                        MessageBox.Show($"Static IP configuration applied successfully.\nIP Address: {newIP}",
                            "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        UpdateStatus("Static IP configuration applied successfully: " + newIP);
                    }
                    else if (newIP != ipAddress)
                    {
                        Logger.Log($"WARNING: IP address mismatch - Requested: {ipAddress}, Actual: {newIP}");
                        MessageBox.Show($"Warning: IP address may not have been applied correctly.\nRequested: {ipAddress}\nCurrent: {newIP}",
                            "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        UpdateStatus("IP address may not have been applied correctly: " + newIP);
                    }
                    else 
                    {
                        Logger.Log($"WARNING: IP configuration verification failed");
                        MessageBox.Show($"Warning: IP configuration verification failed. Check the logs for details.",
                            "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        UpdateStatus("IP configuration verification failed");
                    }
                    
                    // Refresh adapter list to reflect changes
                    ListBox adapterListBox = this.Controls.Find("adapterListBox", true).FirstOrDefault() as ListBox;
                    // Recorded after the dialogs and before the reload. The same ListBox object
                    // survives the reload, because only its items are replaced.
                    int selectedIndex = adapterListBox?.SelectedIndex ?? -1;
                    
                    // The reload selects row 0 first; the lines below then put back the row that
                    // was selected.
                    LoadNetworkAdapters();
                    
                    if (selectedIndex >= 0)
                    {
                        if (adapterListBox != null && selectedIndex < adapterListBox.Items.Count)
                            adapterListBox.SelectedIndex = selectedIndex;
                    }
                }
                else
                {
                    // Covers any nonzero EnableStatic result. The gateway, the wait and the list
                    // reload are all skipped.
                    MessageBox.Show($"Failed to set static IP. Error code: {result}", "Error", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    UpdateStatus($"Failed to set static IP. Error code: {result}");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step above, including the reload, end here with a dialog and
                // a status message.
                MessageBox.Show($"Failed to set static IP: {ex.Message}", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                UpdateStatus("Error setting static IP");
            }
        }

        /// <summary>
        /// Validates if a string is a valid IP address format
        /// </summary>
        private bool IsValidIPAddress(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
                return false;

            string[] parts = ipAddress.Split('.');
            if (parts.Length != 4)
                return false;

            foreach (string part in parts)
            {
                // int.TryParse fails on an empty part, so input such as "10..0.1" is rejected
                // here.
                if (!int.TryParse(part, out int value) || value < 0 || value > 255)
                    return false;
            }

            return true;
        }

        private void SavedConfigsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox savedConfigsListBox = sender as ListBox;
            // The key is taken from the row text by cutting at the first " - "; for example,
            // "Office - Static" gives "Office".
            if (savedConfigsListBox == null || savedConfigsListBox.SelectedIndex < 0 || savedConfigsListBox.SelectedItem == null)
                return;
                
            // Parse the selected config name from the display text (which may include DHCP/Static status)
            string selectedConfigName = savedConfigsListBox.SelectedItem.ToString().Split(new[] { " - " }, StringSplitOptions.None)[0];
            
            // Show selection in status bar
            if (configManager.Configurations.TryGetValue(selectedConfigName, out var config))
            {
                string statusMessage = $"Selected: {selectedConfigName} - ";
                statusMessage += config.DHCP ? "DHCP" : $"Static IP: {config.IP}";
                UpdateStatus(statusMessage);
            }
        }
        
        /// <summary>
        /// Saves the adapter's live settings as last read into selectedAdapter, not the text in the
        /// IP boxes, together with the adapter's Description.
        /// </summary>
        private void SaveCurrentButton_Click(object sender, EventArgs e)
        {
            if (selectedAdapter == null)
            {
                MessageBox.Show("Please select a network adapter first.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // An empty string comes back both for Cancel and for OK with an empty box, and either
            // one stops the save. The name is not trimmed.
            string configName = ShowInputDialog("Enter a name for this configuration:", "Save Configuration");
            if (string.IsNullOrEmpty(configName))
                return;
                
            // Get current IP settings
            string ipAddress = selectedAdapter.IPAddress.Count > 0 ? selectedAdapter.IPAddress[0] : "";
            // Missing values are stored as empty strings. For a static entry,
            // ApplySelectedConfiguration later refuses an empty IP or subnet.
            string subnet = selectedAdapter.IPSubnet.Count > 0 ? selectedAdapter.IPSubnet[0] : "";
            string gateway = selectedAdapter.DefaultIPGateway.Count > 0 ? selectedAdapter.DefaultIPGateway[0] : "";
            
            SavedConfiguration config = new SavedConfiguration
            {
                DHCP = selectedAdapter.DHCPEnabled,
                IP = ipAddress,
                Subnet = subnet,
                Gateway = gateway,
                AdapterName = selectedAdapter.Description  // Store selected adapter name
            };
            
            try
            {
                // Any exception from the manager is reported here, and the list is left unchanged.
                configManager.AddConfiguration(configName, config);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to save configuration: {ex.Message}", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                UpdateStatus("Error saving configuration");
                return;
            }
            // The list is refreshed only after a successful add, so its rows follow the manager's
            // dictionary.
            UpdateSavedConfigsList();
            
            MessageBox.Show($"Configuration '{configName}' saved successfully.", "Success", 
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            UpdateStatus($"Configuration '{configName}' saved");
        }
        
        /// <summary>
        /// Copies a saved entry into the form fields and then applies it to the selected adapter
        /// through ApplySelectedConfiguration.
        /// </summary>
        private void LoadSelectedButton_Click(object sender, EventArgs e)
        {
            ListBox savedConfigsListBox = this.Controls.Find("savedConfigsListBox", true).FirstOrDefault() as ListBox;
            if (savedConfigsListBox == null || savedConfigsListBox.SelectedIndex < 0 || savedConfigsListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a saved configuration first.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
                
            // Parse the selected config name from the display text (which may include DHCP/Static status)
            string configName = savedConfigsListBox.SelectedItem.ToString().Split(new[] { " - " }, StringSplitOptions.None)[0];
            
            Logger.Log($"Loading configuration: {configName}");
            
            // The lookup uses the exact key; a row whose text no longer matches any key is
            // reported as not found.
            if (!configManager.Configurations.TryGetValue(configName, out SavedConfiguration config))
            {
                Logger.Log($"Error: Configuration '{configName}' not found");
                MessageBox.Show($"Configuration '{configName}' not found.", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            Logger.Log($"Configuration details: DHCP={config.DHCP}, IP={config.IP}, Subnet={config.Subnet}, Gateway={config.Gateway}, AdapterName={config.AdapterName}");
            
            CheckBox dhcpCheckBox = this.Controls.Find("dhcpCheckBox", true).FirstOrDefault() as CheckBox;
            TextBox ipTextBox = this.Controls.Find("ipTextBox", true).FirstOrDefault() as TextBox;
            TextBox subnetTextBox = this.Controls.Find("subnetTextBox", true).FirstOrDefault() as TextBox;
            TextBox gatewayTextBox = this.Controls.Find("gatewayTextBox", true).FirstOrDefault() as TextBox;
            
            if (dhcpCheckBox != null)
            {
                // When this changes the value, ToggleDhcp runs at once, before the three boxes
                // below are filled from the entry.
                dhcpCheckBox.Checked = config.DHCP;
                Logger.Log($"Set DHCP checkbox to: {config.DHCP}");
            }
            
            if (ipTextBox != null)
            {
                ipTextBox.Text = config.IP;
                Logger.Log($"Set IP textbox to: {config.IP}");
            }
            
            if (subnetTextBox != null)
            {
                subnetTextBox.Text = config.Subnet;
                Logger.Log($"Set Subnet textbox to: {config.Subnet}");
            }
            
            if (gatewayTextBox != null)
            {
                gatewayTextBox.Text = config.Gateway;
                Logger.Log($"Set Gateway textbox to: {config.Gateway}");
            }
                
            // Sets the boxes' enabled state from the checkbox. For a static entry, it also refills
            // the boxes from selectedAdapter wherever the adapter has a value.
            ToggleDhcp();
            Logger.Log("Called ToggleDhcp() to update UI");
            
            // AdapterName is only shown here. The settings are applied to whichever adapter is
            // currently selected, not to the adapter they were saved from.
            string adapterInfo = string.IsNullOrEmpty(config.AdapterName) ? "" : $" (Saved for adapter: {config.AdapterName})";
            UpdateStatus($"Loaded configuration '{configName}'{adapterInfo}");
            Logger.Log($"Configuration '{configName}' loaded successfully");
            
            // Automatically apply the configuration to make loading and connecting one action
            ApplySelectedConfiguration(configName, config);
        }
        
        /// <summary>
        /// Uses the same key lookup as the load action but leaves the form fields untouched.
        /// </summary>
        private void ApplySelectedButton_Click(object sender, EventArgs e)
        {
            ListBox savedConfigsListBox = this.Controls.Find("savedConfigsListBox", true).FirstOrDefault() as ListBox;
            if (savedConfigsListBox == null || savedConfigsListBox.SelectedIndex < 0 || savedConfigsListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a saved configuration first.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
                
            // Parse the selected config name from the display text (which may include DHCP/Static status)
            string configName = savedConfigsListBox.SelectedItem.ToString().Split(new[] { " - " }, StringSplitOptions.None)[0];
            
            Logger.Log($"Applying configuration directly: {configName}");
            
            // A missing key is reported and nothing is applied.
            if (!configManager.Configurations.TryGetValue(configName, out SavedConfiguration config))
            {
                Logger.Log($"Error: Configuration '{configName}' not found");
                MessageBox.Show($"Configuration '{configName}' not found.", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            // Immediately apply the configuration
            ApplySelectedConfiguration(configName, config);
        }
        
        // Apply a saved configuration to the selected adapter
        private void ApplySelectedConfiguration(string configName, SavedConfiguration config)
        {
            // After this check, every problem is reported only in the status bar and the log, with
            // no dialogs.
            if (selectedAdapter == null)
            {
                MessageBox.Show("Please select a network adapter first.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
                
            Logger.Log($"===== APPLYING CONFIGURATION: {configName} =====");
            Logger.Log($"Selected adapter: {selectedAdapter.Description}");
            Logger.Log($"Configuration: DHCP={config.DHCP}, IP={config.IP}, Subnet={config.Subnet}, Gateway={config.Gateway}");
            
            try
            {
                // A DHCP entry ignores its IP, Subnet and Gateway values completely.
                if (config.DHCP)
                {
                    Logger.Log("Enabling DHCP...");
                    int result = selectedAdapter.EnableDHCP();
                    Logger.Log($"EnableDHCP result: {result}");
                    
                    if (result == 0) // Success
                    {
                        Logger.Log("DHCP enabled successfully");
                        UpdateStatus("DHCP enabled successfully");
                    }
                    else
                    {
                        Logger.Log($"Failed to enable DHCP. Error code: {result}");
                        UpdateStatus($"Failed to enable DHCP. Error code: {result}");
                    }
                }
                else
                {
                    // Check for empty values
                    if (string.IsNullOrEmpty(config.IP) || string.IsNullOrEmpty(config.Subnet))
                    {
                        // Each validation failure returns before the adapter list refresh at the
                        // end of this method, so the list stays as it was.
                        Logger.Log("Error: IP or Subnet is empty");
                        UpdateStatus("Error: IP Address and Subnet Mask are required");
                        return;
                    }
                    
                    // Validate IP address
                    if (!IsValidIPAddress(config.IP))
                    {
                        Logger.Log($"Error: Invalid IP address format: {config.IP}");
                        UpdateStatus($"Error: Invalid IP address format: {config.IP}");
                        return;
                    }
                    
                    // Validate subnet mask
                    if (!IsValidIPAddress(config.Subnet))
                    {
                        Logger.Log($"Error: Invalid subnet mask format: {config.Subnet}");
                        UpdateStatus($"Error: Invalid subnet mask format: {config.Subnet}");
                        return;
                    }
                    
                    // Validate gateway if provided
                    if (!string.IsNullOrEmpty(config.Gateway) && !IsValidIPAddress(config.Gateway))
                    {
                        Logger.Log($"Error: Invalid gateway format: {config.Gateway}");
                        UpdateStatus($"Error: Invalid gateway format: {config.Gateway}");
                        return;
                    }
                    
                    Logger.Log($"Setting static IP: {config.IP}, Subnet: {config.Subnet}");
                    // Same order as the manual path: address and mask first, and the gateway only
                    // after a 0 result.
                    int result = selectedAdapter.EnableStatic(config.IP, config.Subnet);
                    Logger.Log($"EnableStatic result: {result}");
                    
                    if (result == 0) // Success
                    {
                        Logger.Log("Static IP set successfully");
                        
                        // Set gateway separately if provided
                        if (!string.IsNullOrEmpty(config.Gateway))
                        {
                            Logger.Log($"Setting gateway: {config.Gateway}");
                            int gwResult = selectedAdapter.SetGateways(config.Gateway);
                            Logger.Log($"SetGateways result: {gwResult}");
                            
                            if (gwResult != 0)
                            {
                                Logger.Log($"Failed to set gateway. Error code: {gwResult}");
                                // A gateway failure overwrites the status but does not stop the
                                // wait and read-back below.
                                UpdateStatus($"IP set successfully but failed to set gateway. Error code: {gwResult}");
                            }
                        }
                        
                        // Force a delay to allow changes to propagate
                        Logger.Log("Waiting for changes to apply (3 seconds)...");
                        // Blocks the UI thread for three seconds, as in SetStaticIpButton_Click,
                        // before the adapter is read again.
                        System.Threading.Thread.Sleep(3000);
                        
                        // Refresh adapter properties to check if IP was applied
                        Logger.Log("Refreshing adapter properties...");
                        selectedAdapter.RefreshProperties();
                        
                        string newIP = selectedAdapter.IPAddress.Count > 0 ? selectedAdapter.IPAddress[0] : "None";
                        Logger.Log($"New IP after applying changes: {newIP}");
                        
                        // Only the first address is compared. Unlike SetStaticIpButton_Click, this
                        // path does not call VerifyIpConfiguration.
                        if (newIP == config.IP)
                        {
                            Logger.Log("SUCCESS: IP address was set correctly");
                            UpdateStatus($"Static IP configuration applied successfully: {newIP}");
                        }
                        else
                        {
                            Logger.Log($"WARNING: IP address mismatch - Requested: {config.IP}, Actual: {newIP}");
                            UpdateStatus($"IP address may not have been applied correctly: {newIP}");
                        }
                    }
                    else
                    {
                        Logger.Log($"Failed to set static IP. Error code: {result}");
                        UpdateStatus($"Failed to set static IP. Error code: {result}");
                    }
                }
                
                // Refresh adapter list to reflect changes
                ListBox adapterListBox = this.Controls.Find("adapterListBox", true).FirstOrDefault() as ListBox;
                // Both the DHCP and the static paths reach this refresh, even after a nonzero
                // result, because only validation failures return early.
                int selectedIndex = adapterListBox?.SelectedIndex ?? -1;
                
                // Selects row 0, which fires the selection handler; the code below then selects
                // the recorded row again.
                LoadNetworkAdapters();
                
                if (selectedIndex >= 0)
                {
                    if (adapterListBox != null && selectedIndex < adapterListBox.Items.Count)
                        adapterListBox.SelectedIndex = selectedIndex;
                }
            }
            catch (Exception ex)
            {
                // Errors, including any from the reload, are logged and shown in the status bar
                // only.
                Logger.Log($"Exception in ApplySelectedConfiguration: {ex.Message}");
                Logger.Log($"Stack trace: {ex.StackTrace}");
                
                UpdateStatus("Error applying configuration");
            }
        }
        
        private void DeleteSelectedButton_Click(object sender, EventArgs e)
        {
            ListBox savedConfigsListBox = this.Controls.Find("savedConfigsListBox", true).FirstOrDefault() as ListBox;
            if (savedConfigsListBox == null || savedConfigsListBox.SelectedIndex < 0 || savedConfigsListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a saved configuration first.", "Warning", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
                
            // Parse the selected config name from the display text (which may include DHCP/Static status)
            string configName = savedConfigsListBox.SelectedItem.ToString().Split(new[] { " - " }, StringSplitOptions.None)[0];
            
            // First verify the configuration exists in our dictionary
            if (!configManager.Configurations.ContainsKey(configName))
            {
                // Checked before the confirmation, so the user is not asked about a name that no
                // longer exists.
                MessageBox.Show($"Configuration '{configName}' not found.", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
                
            // Answering No leaves both the manager and the list unchanged.
            DialogResult result = MessageBox.Show($"Are you sure you want to delete the configuration '{configName}'?", 
                "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
            if (result == DialogResult.Yes)
            {
                // When RemoveConfiguration returns false, nothing is refreshed and nothing is
                // shown.
                if (configManager.RemoveConfiguration(configName))
                {
                    UpdateSavedConfigsList();
                    UpdateStatus($"Configuration '{configName}' deleted");
                    MessageBox.Show($"Configuration '{configName}' deleted successfully.", "Success", 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
        
        /// <summary>
        /// Builds a small modal dialog in code. The buttons' DialogResult values make ShowDialog
        /// return OK or Cancel, and Enter and Esc map to them through AcceptButton and
        /// CancelButton. The typed text is returned only on OK.
        /// </summary>
        private string ShowInputDialog(string prompt, string title)
        {
            Form inputForm = new Form
            {
                Width = 400,
                Height = 150,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = title,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false
            };
            
            Label label = new Label
            {
                Left = 20,
                Top = 20,
                Text = prompt,
                Width = 350
            };
            
            TextBox textBox = new TextBox
            {
                Left = 20,
                Top = 50,
                Width = 250
            };
            
            Button okButton = new Button
            {
                Text = "OK",
                Left = 280,
                Width = 80,
                Top = 48,
                DialogResult = DialogResult.OK
            };
            
            Button cancelButton = new Button
            {
                Text = "Cancel",
                Left = 280,
                Width = 80,
                Top = 78,
                DialogResult = DialogResult.Cancel
            };
            
            // The explicit Close matches what the button's DialogResult already does, so the
            // dialog closes with that result.
            okButton.Click += (sender, e) => { inputForm.Close(); };
            cancelButton.Click += (sender, e) => { inputForm.Close(); };
            
            inputForm.Controls.Add(label);
            inputForm.Controls.Add(textBox);
            inputForm.Controls.Add(okButton);
            inputForm.Controls.Add(cancelButton);
            
            inputForm.AcceptButton = okButton;
            inputForm.CancelButton = cancelButton;
            
            // Closing with the title-bar X also gives Cancel, and so an empty string.
            return inputForm.ShowDialog() == DialogResult.OK ? textBox.Text : string.Empty;
        }
        
        private void StayOnTopCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox stayOnTopCheckbox = sender as CheckBox;
            if (stayOnTopCheckbox != null)
            {
                // TopMost keeps the window above non-topmost windows until the box is cleared.
                this.TopMost = stayOnTopCheckbox.Checked;
                UpdateStatus(stayOnTopCheckbox.Checked ? "Stay on top enabled" : "Stay on top disabled");
            }
        }
        
        private void CmdButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Starts a separate console process that is not tracked. A failure appears only in
                // the status bar.
                System.Diagnostics.Process.Start("cmd.exe");
                UpdateStatus("Command prompt opened");
            }
            catch (Exception ex)
            {
                UpdateStatus($"Failed to open command prompt: {ex.Message}");
            }
        }
        
        private void NetworkConfigButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The control panel file name is passed straight to Process.Start; any failure
                // appears only in the status bar.
                System.Diagnostics.Process.Start("ncpa.cpl");
                UpdateStatus("Network configuration opened");
            }
            catch (Exception ex)
            {
                UpdateStatus($"Failed to open network configuration: {ex.Message}");
            }
        }
        
        private void IpconfigButton_Click(object sender, EventArgs e)
        {
            try
            {
                // "/k" makes cmd run ipconfig and then keep the window open so the output can be
                // read. UseShellExecute set to true starts it through the shell in its own console
                // window.
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/k ipconfig",
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(psi);
                UpdateStatus("IPConfig command executed");
            }
            catch (Exception ex)
            {
                UpdateStatus($"Failed to execute IPConfig: {ex.Message}");
            }
        }
    }
}
