/*
 * Keeps one Config object in memory, filled from the JSON file whose path Utils.GetConfigFile
 * gives once at construction, and written back to that same path by SaveConfig. Loading always
 * starts from a fresh Config and overlays the file's values, so a missing file or unreadable JSON
 * leaves defaults; failures are logged, not thrown. The credential cache methods change only the
 * in-memory Config and reach disk only when SaveConfig runs.
 */
namespace RalbeTec.Core.Services {
    using System.IO;
    using Newtonsoft.Json;
    using RalbeTec.Core.Helpers;
    using RalbeTec.Core.Model;
    using RalbeTec.Core.Services.Interface;

    /// <seealso cref="RalbeTec.Core.Services.Interface.IConfigService" />
    public class ConfigService : IConfigService {
        private Config _config;
        private readonly string _configPath;

        public ConfigService() {
            Logger.LogInfo("Ctor: ConfigService");
            this._configPath = Utils.GetConfigFile();
            // Loading in the constructor means GetConfig returns a Config object right after
            // construction.
            this.LoadAll();
        }

        private void LoadAll() {
            // A new object is created before Load runs, so Reset drops unsaved changes; callers
            // still holding the earlier Config reference keep the old object.
            this._config = new Config();
            try {
                this.Load(this._configPath);
            }
            catch (System.Exception ex) {
                Logger.LogError("Failed: ", ex);
            }

        }

        private void Load(string path) {
            if (File.Exists(path)) {
                try {
                    // PopulateObject sets only the properties present in the JSON, and the others
                    // keep the values Config was constructed with.
                    JsonConvert.PopulateObject(File.ReadAllText(path), this._config);
                    Logger.LogInfo("Config loaded from path " + path);
                }
                catch (System.Exception ex) {
                    Logger.LogError("Failed: ", ex);
                }
            }
            else
                Logger.LogInfo("Config file not found in path " + path);
        }

        private void Save(string path) {
            try {
                string data = JsonConvert.SerializeObject(this._config);
                string DirName = Path.GetDirectoryName(path);
                // The folder is created first because File.WriteAllText does not create missing
                // directories.
                if (!Directory.Exists(DirName)) {
                    Directory.CreateDirectory(DirName);
                }

                // The whole file is overwritten with the current in-memory state.
                File.WriteAllText(path, data);
                Logger.LogInfo("Config saved to path " + path);
            }
            catch (System.Exception ex) {

                Logger.LogError("Error save config to path " + path, ex);
            }
        }

        public Config GetConfig() {
            // This returns the live instance, so edits made through it are what SaveConfig writes.
            return this._config;
        }

        public void Reset() {
            this.LoadAll();
        }

        public void SaveConfig() {
            this.Save(this._configPath);
        }

        public bool HasActiveRalbetecAccount() {
            // A null account counts as not active.
            return this._config.RalbeTecAccount?.IsActive ?? false;
        }

        public bool IsCredentialsCached(string key) {
            return this._config.AccountsCredentials.ContainsKey(key);
        }

        public void AddToCache(string key, string password) {
            // An existing key keeps its stored password, so changing one means removing the key
            // first.
            if (!this.IsCredentialsCached(key)) {
                this._config.AccountsCredentials.Add(key, password);
            }
        }

        public void RemoveFromCache(string key) {
            if (this.IsCredentialsCached(key)) {
                this._config.AccountsCredentials.Remove(key);
            }
        }

        public string GetLocalCacheCreds(string key) {
            // The key is expected to be present; callers check IsCredentialsCached first.
            return this._config.AccountsCredentials[key];
        }
    }
}
