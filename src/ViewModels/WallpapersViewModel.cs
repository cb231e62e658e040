using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelveTor.Models;
using PelveTor.Services;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace PelveTor.ViewModels;

public partial class WallpapersViewModel : ObservableObject
{
    private readonly IWallpaperService _wallpaperService;
    private readonly IConfigService _configService;

    [ObservableProperty] private string _statusText = string.Empty;

    public WallpapersViewModel(IWallpaperService wallpaperService, IConfigService configService)
    {
        _wallpaperService = wallpaperService;
        _configService = configService;
    }

    public ObservableCollection<WallpaperPreviewViewModel> Wallpapers { get; } = new();

    /// <summary>
    /// 页面据此打开下载进度对话框
    /// </summary>
    public event Action<DownloadProgressViewModel>? DownloadRequested;

    [RelayCommand]
    private async Task LoadAsync()
    {
        StatusText = "正在加载壁纸...";
        var response = await _wallpaperService.GetWallpapersAsync();
        Wallpapers.Clear();
        if (response == null)
        {
            StatusText = "壁纸加载失败";
            return;
        }
        foreach (var wallpaper in response.Wallpapers)
            await AddPreviewAsync(wallpaper, Wallpapers.Count);
        StatusText = $"共 {response.Total} 张壁纸";
    }

    private async Task AddPreviewAsync(Wallpaper wallpaper, int index)
    {
        var preview = new WallpaperPreviewViewModel(wallpaper, await _wallpaperService.GetLocalWallpaperPathAsync(wallpaper.Id), _configService);
        Wallpapers.Insert(index, preview);
    }

    [RelayCommand]
    private async Task DownloadAsync(WallpaperPreviewViewModel preview)
    {
        var wallpaper = preview.Wallpaper;
        var savePath = Path.Combine(WallpaperService.LocalFolder, wallpaper.Id + Path.GetExtension(wallpaper.FileUrl));
        var download = new DownloadProgressViewModel(_wallpaperService, wallpaper, savePath);
        download.SetWallpaperRequested += _ => _ = _wallpaperService.SetWallpaperAsync(wallpaper);
        DownloadRequested?.Invoke(download);
        await download.StartDownloadAsync();
        if (download.IsCompleted && Wallpapers.IndexOf(preview) is var index and >= 0)
        {
            Wallpapers.RemoveAt(index);
            await AddPreviewAsync(wallpaper, index);
        }
    }
}
