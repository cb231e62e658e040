/*
 * Loads the app configuration from config.json in the per-user app data folder on first use and
 * caches it, so later reads and saves share one AppConfig instance. A missing or unreadable file
 * gives defaults stamped with the running version, and those are written straight back.
 * CheckForUpdate compares the stored version with the running one, and PerformMigration overwrites
 * it.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using PelveTor.Models;
using Serilog;

namespace PelveTor.Services
{
    public class ConfigService : IConfigService
    {
        private readonly ILogger _logger = Log.ForContext<ConfigService>();
        private AppConfig? _config;

        /// <summary>
        /// 应用数据目录（配置、日志、凭据和壁纸都在这里）
        /// </summary>
        public static string AppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PelveTor");

        public static string ConfigPath => Path.Combine(AppDataFolder, "config.json");

        public static string RunningVersion => typeof(ConfigService).Assembly.GetName().Version!.ToString();

        public string ServerUrl => GetConfig().ServerUrl.TrimEnd('/');
        public string ApiBaseUrl => ServerUrl + "/api";

        /// <summary>
        /// If the file exists but is corrupt, the defaults also replace it on disk.
        /// </summary>
        public AppConfig GetConfig()
        {
            if (_config != null)
                return _config;
            try
            {
                if (File.Exists(ConfigPath))
                    _config = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(ConfigPath));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "读取配置失败，使用默认配置");
            }
            if (_config == null)
            {
                _config = new AppConfig { Version = RunningVersion };
                SaveConfig(_config);
            }
            return _config;
        }

        public void SaveConfig(AppConfig config)
        {
            // Replaces the cached instance as well, so a different object passed here becomes what
            // GetConfig returns.
            _config = config;
            Directory.CreateDirectory(AppDataFolder);
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(config, Formatting.Indented));
        }

        public bool CheckForUpdate(out AppConfig config)
        {
            config = GetConfig();
            return config.Version != RunningVersion;
        }

        public void PerformMigration(AppConfig config)
        {
            _logger.Information("配置迁移: {From} -> {To}", config.Version, RunningVersion);
            config.Version = RunningVersion;
            SaveConfig(config);
        }
    }
}
