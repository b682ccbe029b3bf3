/*
 * Keeps named network settings (DHCP flag, address, subnet, gateway, adapter name) in a dictionary
 * that is stored as one indented JSON object keyed by name. The constructor loads the file at
 * once. AddConfiguration and a successful RemoveConfiguration each rewrite the whole file
 * immediately. A failed load leaves an empty dictionary and records the error, and every save then
 * throws until LoadConfigurations succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace IPSetTool
{
    public class SavedConfiguration
    {
        [JsonProperty("dhcp")]
        public bool DHCP { get; set; }

        [JsonProperty("ip")]
        public string IP { get; set; }

        [JsonProperty("subnet")]
        public string Subnet { get; set; }

        [JsonProperty("gateway")]
        public string Gateway { get; set; }

        [JsonProperty("adapter_name")]
        public string AdapterName { get; set; }
    }

    public class ConfigManager
    {
        private string configFilePath;
        private Dictionary<string, SavedConfiguration> configurations;
        private Exception loadError;

        /// <summary>
        /// Returns the live dictionary, so edits made through it reach the file only when
        /// SaveConfigurations is next called.
        /// </summary>
        public Dictionary<string, SavedConfiguration> Configurations => configurations;

        public ConfigManager(string filePath)
        {
            configFilePath = filePath;
            configurations = new Dictionary<string, SavedConfiguration>();
            LoadConfigurations();
        }

        public void LoadConfigurations()
        {
            try
            {
                loadError = null;
                // A missing file is not an error: loadError stays null, so the first save creates
                // the file.
                if (File.Exists(configFilePath))
                {
                    string json = File.ReadAllText(configFilePath);
                    // A file holding just JSON null deserializes to null and is replaced by an
                    // empty dictionary.
                    configurations = JsonConvert.DeserializeObject<Dictionary<string, SavedConfiguration>>(json) ?? new Dictionary<string, SavedConfiguration>();
                }
                else
                {
                    configurations = new Dictionary<string, SavedConfiguration>();
                }
            }
            catch (Exception ex)
            {
                configurations = new Dictionary<string, SavedConfiguration>();
                // The error is kept so that SaveConfigurations refuses to replace the unreadable
                // file with this empty dictionary.
                loadError = ex;
            }
        }

        public void SaveConfigurations()
        {
            try
            {
                // Never write over a file whose configurations could not be read
                if (loadError != null)
                    throw new IOException($"Could not read {configFilePath}: {loadError.Message}", loadError);
                string json = JsonConvert.SerializeObject(configurations, Formatting.Indented);
                File.WriteAllText(configFilePath, json);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void AddConfiguration(string name, SavedConfiguration config)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Configuration name cannot be empty", nameof(name));
            }
            // The indexer replaces any entry with the same name, and the entry stays in memory
            // even if the save below throws.
            configurations[name] = config;
            SaveConfigurations();
        }

        public bool RemoveConfiguration(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            
            // Remove returns false for an unknown name, so nothing is written in that case.
            if (configurations.Remove(name))
            {
                SaveConfigurations();
                return true;
            }
            return false;
        }

        public SavedConfiguration GetConfiguration(string name)
        {
            // Empty or unknown names give null rather than throwing, so callers must check the
            // result.
            if (string.IsNullOrEmpty(name) || !configurations.ContainsKey(name))
            {
                return null;
            }
            return configurations[name];
        }
    }
}
