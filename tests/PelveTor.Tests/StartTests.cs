/*
 * Writes a config stamped with an older version and checks four things: ConfigService reports that
 * it needs migration, keeps the server URL, stamps the running version on save, and builds the API
 * base URL by appending /api.
 */
using Newtonsoft.Json;
using PelveTor.Models;
using PelveTor.Services;
using System.IO;
using Xunit;

namespace PelveTor.Tests;

[Collection("server")]
public class StartTests
{
    [Fact]
    public void ConfigWrittenByAnotherVersionIsMigrated()
    {
        var config = new ConfigService().GetConfig();
        var serverUrl = config.ServerUrl;
        config.Version = "0.9.0.0";
        new ConfigService().SaveConfig(config);

        var configService = new ConfigService();
        Assert.True(configService.CheckForUpdate(out var loaded));
        Assert.Equal(serverUrl, loaded.ServerUrl);
        configService.PerformMigration(loaded);

        var saved = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(ConfigService.ConfigPath))!;
        Assert.Equal(ConfigService.RunningVersion, saved.Version);
        // After migration, a fresh ConfigService no longer sees a version mismatch.
        Assert.False(new ConfigService().CheckForUpdate(out _));
        Assert.Equal(serverUrl + "/api", configService.ApiBaseUrl);
    }
}
