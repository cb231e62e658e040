using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelveTor.Services;
using Serilog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PelveTor.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private readonly IConfigService _configService;
    private readonly IAutoStartService _autoStartService;
    private readonly ITrayIconService _trayIconService;
    private readonly IUpdateService _updateService;
    private readonly ILogger _logger = Log.ForContext<SettingsViewModel>();
    private UpdateInfo? _updateInfo;
    private CancellationTokenSource? _downloadCts;
    private string? _downloadedFile;

    [ObservableProperty] private bool _autoStart;
    [ObservableProperty] private bool _enableTrayIcon;
    [ObservableProperty] private bool _minimizeToTray;
    [ObservableProperty] private bool _closeToTray;
    [ObservableProperty] private bool _showMinimizeNotification;

    [ObservableProperty] private string _availableVersion = string.Empty;
    [ObservableProperty] private string _releaseNotes = string.Empty;
    [ObservableProperty] private bool _isUpdateAvailable;
    [ObservableProperty] private string _updateStatus = string.Empty;
    [ObservableProperty] private bool _isCheckingUpdate;
    [ObservableProperty] private bool _isDownloading;
    [ObservableProperty] private double _downloadProgress;

    public SettingsViewModel(IConfigService configService, IAutoStartService autoStartService,
        ITrayIconService trayIconService, IUpdateService updateService)
    {
        _configService = configService;
        _autoStartService = autoStartService;
        _trayIconService = trayIconService;
        _updateService = updateService;

        var config = configService.GetConfig();
        AutoStart = autoStartService.GetAutoStart();
        EnableTrayIcon = config.EnableTrayIcon;
        MinimizeToTray = config.MinimizeToTray;
        CloseToTray = config.CloseToTray;
        ShowMinimizeNotification = config.ShowMinimizeNotification;
        CurrentVersion = updateService.GetCurrentVersion();
    }

    public string CurrentVersion { get; }

    [RelayCommand]
    private void SaveSettings()
    {
        _autoStartService.SetAutoStart(AutoStart);
        var config = _configService.GetConfig();
        config.EnableTrayIcon = EnableTrayIcon;
        config.MinimizeToTray = MinimizeToTray;
        config.CloseToTray = CloseToTray;
        config.ShowMinimizeNotification = ShowMinimizeNotification;
        _configService.SaveConfig(config);
        if (EnableTrayIcon)
            _trayIconService.ShowTrayIcon();
        else
            _trayIconService.HideTrayIcon();
        _logger.Information("设置已保存");
    }

    [RelayCommand]
    private async Task CheckUpdateAsync()
    {
        IsCheckingUpdate = true;
        UpdateStatus = "正在检查更新...";
        _updateInfo = await _updateService.CheckForUpdatesAsync();
        IsCheckingUpdate = false;

        IsUpdateAvailable = _updateInfo?.IsAvailable == true;
        AvailableVersion = _updateInfo?.Version ?? string.Empty;
        ReleaseNotes = IsUpdateAvailable ? _updateInfo!.ReleaseNotes : string.Empty;
        UpdateStatus = _updateInfo == null ? "检查更新失败"
            : IsUpdateAvailable ? $"发现新版本 {AvailableVersion}" : "当前已是最新版本";
    }

    [RelayCommand]
    private async Task DownloadUpdateAsync()
    {
        if (_updateInfo is not { IsAvailable: true } info)
            return;
        _downloadCts = new CancellationTokenSource();
        IsDownloading = true;
        DownloadProgress = 0;
        UpdateStatus = "正在下载更新...";
        var success = await _updateService.DownloadUpdateAsync(info, new Progress<double>(p => DownloadProgress = p), _downloadCts.Token);
        IsDownloading = false;
        if (success)
            _downloadedFile = Path.Combine(Path.GetTempPath(), "PelveTor", "Updates", Path.GetFileName(info.DownloadUrl));
        UpdateStatus = success ? "下载完成，可以安装更新"
            : _downloadCts.IsCancellationRequested ? "下载已取消" : "下载失败";
    }

    [RelayCommand]
    private void CancelDownload() => _downloadCts?.Cancel();

    [RelayCommand]
    private void InstallUpdate()
    {
        if (_downloadedFile == null)
        {
            UpdateStatus = "请先下载更新";
            return;
        }
        try
        {
            _updateService.ApplyUpdate(_downloadedFile);
        }
        catch (Exception ex)
        {
            UpdateStatus = $"安装更新失败：{ex.Message}";
        }
    }
}
