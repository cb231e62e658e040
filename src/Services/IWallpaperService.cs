/*
 * Declares wallpaper market, local library and runtime operations. Market listing is paged,
 * defaulting to page 1 with 12 items sorted by createdAt, and can filter by category or search
 * text. Downloads can report progress. Purchases return a message, and purchase status can be
 * checked. Local wallpapers are looked up, listed and deleted by id. The running wallpaper is
 * applied, configured, started and stopped, and a separate window embeds notes.
 */
using PelveTor.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Avalonia.Controls.ApplicationLifetimes;

namespace PelveTor.Services
{
    public interface IWallpaperService
    {
        // 壁纸市场相关
        Task<WallpaperResponse?> GetWallpapersAsync(int page = 1, int limit = 12, string? category = null, string? search = null, string sortBy = "createdAt");
        Task<List<string>?> GetCategoriesAsync();
        Task<bool> DownloadWallpaperAsync(Wallpaper wallpaper, string savePath);
        /// <summary>
        /// Overload of the call above that also accepts a nullable progress reporter.
        /// </summary>
        Task<bool> DownloadWallpaperAsync(Wallpaper wallpaper, string savePath, IProgress<double>? progress);
        /// <summary>
        /// Returns a success flag together with a message instead of a bare bool.
        /// </summary>
        Task<(bool Success, string Message)> PurchaseWallpaperAsync(Wallpaper wallpaper);
        Task<bool> CheckPurchaseStatusAsync(Wallpaper wallpaper);
        
        // 本地壁纸库相关
        Task<string?> GetLocalWallpaperPathAsync(string wallpaperId);
        Task<List<string>> GetLocalWallpapersAsync();
        Task<bool> DeleteLocalWallpaperAsync(string wallpaperId);
        
        // 壁纸运行控制
        Task<bool> SetWallpaperAsync(Wallpaper wallpaper);
        WallpaperSettings GetSettings();
        void UpdateSettings(WallpaperSettings settings);
        /// <summary>
        /// Read-only here, so running state changes only through StartWallpaperAsync and
        /// StopWallpaperAsync.
        /// </summary>
        bool IsWallpaperRunning { get; }
        Task StartWallpaperAsync();
        Task StopWallpaperAsync();
        
        void ShowNoteWallpaperWindow(List<Note> embeddedNotes); // 显示壁纸窗口并嵌入笔记
    }
}
