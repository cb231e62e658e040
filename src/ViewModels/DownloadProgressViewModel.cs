using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelveTor.Models;
using PelveTor.Services;
using System;
using System.Threading.Tasks;

namespace PelveTor.ViewModels;

public partial class DownloadProgressViewModel : ObservableObject
{
    private readonly IWallpaperService _wallpaperService;
    private readonly string _savePath;

    [ObservableProperty] private string _statusText = "准备下载...";
    [ObservableProperty] private double _progress;
    [ObservableProperty] private bool _isDownloading;
    [ObservableProperty] private bool _isCompleted;
    [ObservableProperty] private bool _hasError;
    [ObservableProperty] private string _errorMessage = string.Empty;

    public DownloadProgressViewModel(IWallpaperService wallpaperService, Wallpaper wallpaper, string savePath)
    {
        _wallpaperService = wallpaperService;
        Wallpaper = wallpaper;
        _savePath = savePath;
    }

    public Wallpaper Wallpaper { get; }
    public string Title => $"下载壁纸：{Wallpaper.Name}";

    public event Action<object?>? CloseRequested;
    public event Action<object?>? SetWallpaperRequested;

    public async Task StartDownloadAsync()
    {
        IsDownloading = true;
        StatusText = "正在下载...";
        var success = await _wallpaperService.DownloadWallpaperAsync(Wallpaper, _savePath,
            new Progress<double>(p =>
            {
                Progress = p;
                if (IsDownloading)
                    StatusText = $"正在下载... {p:0}%";
            }));
        IsDownloading = false;
        IsCompleted = success;
        HasError = !success;
        ErrorMessage = success ? string.Empty : "下载失败，请检查网络后重试";
        StatusText = success ? "下载完成" : "下载失败";
    }

    [RelayCommand]
    private void SetWallpaper() => SetWallpaperRequested?.Invoke(Wallpaper);

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke(null);
}
