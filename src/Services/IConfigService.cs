/*
 * Declares loading and saving AppConfig, an update check that also returns a config through an out
 * parameter, a migration step, and server and API URL properties.
 */
using Newtonsoft.Json;
using System.Net.Http;
using PelveTor.Models;

namespace PelveTor.Services
{
    public interface IConfigService
    {
        AppConfig GetConfig();
        void SaveConfig(AppConfig config);
        bool CheckForUpdate(out AppConfig config);
        void PerformMigration(AppConfig config);
        string ServerUrl { get; }
        string ApiBaseUrl { get; }
    }
}
