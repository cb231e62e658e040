/*
 * Entry point. It sets up daily rolling file logging under the app data folder and runs the
 * Avalonia desktop lifetime. Any fatal exception is logged and rethrown, and the log is flushed on
 * the way out.
 */
using Avalonia;
using PelveTor.Services;
using Serilog;
using System;
using System.IO;

namespace PelveTor;

internal static class Program
{
    /// <summary>
    /// Marks the main thread as a single-threaded apartment, as Windows UI and COM code expects.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(Path.Combine(ConfigService.AppDataFolder, "logs", "pelvetor-.log"), rollingInterval: RollingInterval.Day)
            .CreateLogger();
        try
        {
            Log.Information("PelveTor {Version} 启动", ConfigService.RunningVersion);
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "程序异常退出");
            throw;
        }
        finally
        {
            // Flushes buffered log events on both normal and fatal exit.
            Log.CloseAndFlush();
        }
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}
