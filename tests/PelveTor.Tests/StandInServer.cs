using PelveTor.Services;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PelveTor.Tests;

/// <summary>
/// Starts the stand-in server on a free loopback port and points the program's config at it;
/// the program's data folder is a fresh temporary one.
/// </summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process _process;

    public StandInServer()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "pelvetor-tests-" + Guid.NewGuid().ToString("N")));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs")))
            root = Path.GetDirectoryName(root)!;
        var dll = Path.Combine(root, "stubs", "PelveTorServer", "bin", "Debug", "net10.0", "PelveTorServer.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --latest-version 1.1.0.0") { UseShellExecute = false })!;

        var configService = new ConfigService();
        var config = configService.GetConfig();
        config.ServerUrl = Url;
        configService.SaveConfig(config);
        var api = new ApiService(configService);
        for (var i = 0; !api.CheckHealthAsync().Result; i++)
        {
            Assert.True(i < 100, "stand-in server did not start");
            Thread.Sleep(200);
        }
    }

    public string Url { get; }

    public void Dispose() => _process.Kill();
}

/// <summary>
/// Without a UI thread, progress reports run on the thread pool and may arrive out of order,
/// so the tests wait until one of them set the progress to 100 rather than for it to stay there.
/// </summary>
public static class ProgressReports
{
    public static Func<bool> ReachesFull(INotifyPropertyChanged source, string property, Func<double> read)
    {
        var reached = false;
        source.PropertyChanged += (_, e) => reached |= e.PropertyName == property && read() == 100;
        return () => reached;
    }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<StandInServer>
{
}
