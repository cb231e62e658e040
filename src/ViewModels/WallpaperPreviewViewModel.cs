/*
 * Exposes a wallpaper's name, resolution and category for a preview and works out which media
 * source to show. PreviewUrl prefers an existing local file, then an absolute FileUrl, then a
 * relative FileUrl prefixed with the configured server address. IsVideo and IsImage are recomputed
 * from that result on every read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PelveTor.Models;
using PelveTor.Services;
using System;
using System.IO;

namespace PelveTor.ViewModels;

public class WallpaperPreviewViewModel : ObservableObject
{
    private readonly Wallpaper _wallpaper;
    private readonly string? _localFilePath;
    private readonly IConfigService _configService;

    public Wallpaper Wallpaper => _wallpaper;
    public string WallpaperName => _wallpaper.Name;
    public string Resolution => _wallpaper.Resolution;
    public string Category => _wallpaper.Category;

    /// <summary>
    /// An empty PreviewUrl yields false, so a wallpaper with no source at all is shown as an image.
    /// </summary>
    public bool IsVideo => !string.IsNullOrEmpty(PreviewUrl) && 
        (PreviewUrl.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) || 
         PreviewUrl.EndsWith(".webm", StringComparison.OrdinalIgnoreCase) || 
         PreviewUrl.EndsWith(".avi", StringComparison.OrdinalIgnoreCase) || 
         PreviewUrl.EndsWith(".mov", StringComparison.OrdinalIgnoreCase));

    public bool IsImage => !IsVideo;

    public string PreviewUrl
    {
        get
        {
            // File.Exists runs on every read, so a local file deleted later falls back to the
            // remote address.
            if (!string.IsNullOrEmpty(_localFilePath) && File.Exists(_localFilePath))
                return _localFilePath;

            if (!string.IsNullOrEmpty(_wallpaper.FileUrl))
            {
                if (_wallpaper.FileUrl.StartsWith("http://") || _wallpaper.FileUrl.StartsWith("https://"))
                    return _wallpaper.FileUrl;

                // Plain concatenation, so ServerUrl and FileUrl must between them supply the
                // separating slash.
                return _configService.ServerUrl + _wallpaper.FileUrl;
            }
            return string.Empty;
        }
    }

    public WallpaperPreviewViewModel(Wallpaper wallpaper, string? localFilePath, IConfigService configService)
    {
        _wallpaper = wallpaper;
        _localFilePath = localFilePath;
        _configService = configService;
    }
}
