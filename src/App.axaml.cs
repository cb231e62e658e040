/*
 * Builds the desktop app's object graph once the framework is ready. It loads or creates the
 * configuration and re-stamps its stored version when that differs from the running one. It then
 * creates the API, auto-start and tray services and passes them, with the auth, secure storage,
 * update and wallpaper services, to the main window. The config and API instances are shared by
 * several of those services.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using PelveTor.Services;
using PelveTor.Views;

namespace PelveTor;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Services are built only under the classic desktop lifetime; under any other lifetime no
        // main window is set.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var configService = new ConfigService();
            // CheckForUpdate also returns the loaded config, which is reused below for the tray
            // setting.
            if (configService.CheckForUpdate(out var config))
                configService.PerformMigration(config);

            var apiService = new ApiService(configService);
            var autoStartService = new AutoStartService();
            autoStartService.Initialize();
            var trayIconService = new TrayIconService();
            trayIconService.Initialize(desktop);
            if (config.EnableTrayIcon)
                trayIconService.ShowTrayIcon();
            // Disposing the tray service on exit ends its separate message-loop thread.
            desktop.Exit += (_, _) => trayIconService.Dispose();

            desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
            desktop.MainWindow = new MainWindow(configService, new AuthService(apiService), apiService,
                new SecureStorageService(), autoStartService, trayIconService,
                new UpdateService(configService), new WallpaperService(apiService, configService));
        }
        base.OnFrameworkInitializationCompleted();
    }
}
