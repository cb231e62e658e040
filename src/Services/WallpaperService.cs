/*
 * Handles the wallpaper catalogue on the server, the local library of downloaded files, and the
 * desktop wallpaper window. Catalogue calls go through ApiService; failures are logged and turned
 * into null or false. Downloads use ApiService's shared HttpClient, so they carry the login token.
 * Local files are found by their Id in LocalFolder. SetWallpaperAsync records the chosen file in
 * wallpaper_settings.json, and the window rereads those settings each time it is shown. The window
 * is created on the Avalonia UI thread, reused while open, and forgotten when it closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelveTor.Models;
using PelveTor.Views;
using Serilog;

namespace PelveTor.Services
{
    public class WallpaperService : IWallpaperService
    {
        private readonly IApiService _apiService;
        private readonly IConfigService _configService;
        private readonly ILogger _logger = Log.ForContext<WallpaperService>();
        /// <summary>
        /// Set and cleared only on the UI thread; null means no wallpaper window is open.
        /// </summary>
        private WallpaperWindow? _window;

        public WallpaperService(IApiService apiService, IConfigService configService)
        {
            _apiService = apiService;
            _configService = configService;
        }

        /// <summary>
        /// 本地壁纸库：每张壁纸一个以其 Id 命名的文件
        /// </summary>
        public static string LocalFolder => Path.Combine(ConfigService.AppDataFolder, "Wallpapers");

        private static string SettingsPath => Path.Combine(ConfigService.AppDataFolder, "wallpaper_settings.json");

        /// <summary>
        /// Empty filters are left out and values are URL-escaped. For example, page 2 with category
        /// Nature gives wallpapers?page=2&amp;limit=12&amp;sortBy=createdAt&amp;category=Nature.
        /// </summary>
        public async Task<WallpaperResponse?> GetWallpapersAsync(int page = 1, int limit = 12, string? category = null, string? search = null, string sortBy = "createdAt")
        {
            var query = $"wallpapers?page={page}&limit={limit}&sortBy={Uri.EscapeDataString(sortBy)}";
            if (!string.IsNullOrEmpty(category))
                query += "&category=" + Uri.EscapeDataString(category);
            if (!string.IsNullOrEmpty(search))
                query += "&search=" + Uri.EscapeDataString(search);
            try
            {
                return await _apiService.GetAsync<WallpaperResponse>(query);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "获取壁纸列表失败");
                return null;
            }
        }

        public async Task<List<string>?> GetCategoriesAsync()
        {
            try
            {
                return await _apiService.GetAsync<List<string>>("wallpapers/categories");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "获取壁纸分类失败");
                return null;
            }
        }

        public Task<bool> DownloadWallpaperAsync(Wallpaper wallpaper, string savePath) =>
            DownloadWallpaperAsync(wallpaper, savePath, null);

        public async Task<bool> DownloadWallpaperAsync(Wallpaper wallpaper, string savePath, IProgress<double>? progress)
        {
            var url = wallpaper.FileUrl.StartsWith("http://") || wallpaper.FileUrl.StartsWith("https://")
                ? wallpaper.FileUrl
                : _configService.ServerUrl + wallpaper.FileUrl;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(savePath)!);
                // Completing at the headers lets the body be streamed to disk instead of buffered
                // in memory.
                using var response = await _apiService.GetHttpClient().GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                // Without a Content-Length, the total stays 0 and no progress is reported.
                var totalBytes = response.Content.Headers.ContentLength ?? 0;
                var downloadedBytes = 0L;
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = File.Create(savePath))
                {
                    var buffer = new byte[8192];
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        downloadedBytes += bytesRead;
                        // For example, 4,096 of 16,384 bytes reports 25.
                        if (totalBytes > 0)
                            progress?.Report((double)downloadedBytes / totalBytes * 100);
                    }
                }
                _logger.Information("壁纸已下载: {Path}", savePath);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "下载壁纸失败: {Url}", url);
                // By this point the file stream is closed, and a partly written file is removed so
                // it cannot pass for a finished download.
                if (File.Exists(savePath))
                    File.Delete(savePath);
                return false;
            }
        }

        public async Task<(bool Success, string Message)> PurchaseWallpaperAsync(Wallpaper wallpaper)
        {
            try
            {
                // Posts an empty object as the body; a server error comes back as the exception
                // message for display.
                var result = await _apiService.PostAsync<JObject>($"wallpapers/{wallpaper.Id}/purchase", new { });
                return (true, (string?)result["message"] ?? "购买成功");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "购买壁纸失败");
                return (false, ex.Message);
            }
        }

        public async Task<bool> CheckPurchaseStatusAsync(Wallpaper wallpaper)
        {
            try
            {
                var result = await _apiService.GetAsync<JObject>($"wallpapers/{wallpaper.Id}/purchase-status");
                // Anything other than a true purchased field, including a missing one, counts as
                // not purchased.
                return (bool?)result["purchased"] == true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "查询购买状态失败");
                return false;
            }
        }

        /// <summary>
        /// Matches any extension and takes the first file named Id.*; returns null if the folder or
        /// the file is missing.
        /// </summary>
        public Task<string?> GetLocalWallpaperPathAsync(string wallpaperId) =>
            Task.FromResult(Directory.Exists(LocalFolder)
                ? Directory.GetFiles(LocalFolder, wallpaperId + ".*").FirstOrDefault()
                : null);

        public Task<List<string>> GetLocalWallpapersAsync() =>
            Task.FromResult(Directory.Exists(LocalFolder) ? Directory.GetFiles(LocalFolder).ToList() : new List<string>());

        /// <summary>
        /// Returns false when no local file exists; deletion errors are not caught here.
        /// </summary>
        public async Task<bool> DeleteLocalWallpaperAsync(string wallpaperId)
        {
            var path = await GetLocalWallpaperPathAsync(wallpaperId);
            if (path == null)
                return false;
            File.Delete(path);
            return true;
        }

        /// <summary>
        /// The wallpaper must already be downloaded. The settings are saved before the window is
        /// shown, because ShowWindow reads them back from disk.
        /// </summary>
        public async Task<bool> SetWallpaperAsync(Wallpaper wallpaper)
        {
            var path = await GetLocalWallpaperPathAsync(wallpaper.Id);
            if (path == null)
                return false;
            var settings = GetSettings();
            settings.CurrentWallpaperId = wallpaper.Id;
            settings.WallpaperPath = path;
            UpdateSettings(settings);
            await StartWallpaperAsync();
            return true;
        }

        /// <summary>
        /// Read from disk on every call; a missing or unreadable file gives default settings.
        /// </summary>
        public WallpaperSettings GetSettings()
        {
            try
            {
                if (File.Exists(SettingsPath))
                    return JsonConvert.DeserializeObject<WallpaperSettings>(File.ReadAllText(SettingsPath)) ?? new WallpaperSettings();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "读取壁纸设置失败");
            }
            return new WallpaperSettings();
        }

        public void UpdateSettings(WallpaperSettings settings)
        {
            Directory.CreateDirectory(ConfigService.AppDataFolder);
            File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        /// <summary>
        /// Changes only once the posted UI work has run, so it can lag behind a start or stop call
        /// that was just made.
        /// </summary>
        public bool IsWallpaperRunning => _window != null;

        public Task StartWallpaperAsync() => ShowWindow(null);

        /// <summary>
        /// Closing raises Closed, which clears _window.
        /// </summary>
        public Task StopWallpaperAsync()
        {
            Dispatcher.UIThread.Post(() => _window?.Close());
            return Task.CompletedTask;
        }

        /// <summary>
        /// The returned task is discarded; the window appears later on the UI thread.
        /// </summary>
        public void ShowNoteWallpaperWindow(List<Note> embeddedNotes) => ShowWindow(embeddedNotes);

        /// <summary>
        /// 在界面线程上打开（或刷新）壁纸窗口
        /// </summary>
        private Task ShowWindow(List<Note>? notes)
        {
            // The settings are read on the calling thread, so the window shows the path saved at
            // the time of the call.
            var settings = GetSettings();
            if (string.IsNullOrEmpty(settings.WallpaperPath) || !File.Exists(settings.WallpaperPath))
            {
                _logger.Warning("没有可显示的壁纸");
                return Task.CompletedTask;
            }
            Dispatcher.UIThread.Post(() =>
            {
                if (_window == null)
                {
                    _window = new WallpaperWindow();
                    // Clearing the field on close lets the next call create a new window.
                    _window.Closed += (_, _) => _window = null;
                }
                // Calling again while the window is open updates it in place; StartWallpaperAsync
                // passes null notes.
                _window.ShowWallpaper(settings.WallpaperPath!, settings.Alignment, notes);
            });
            // Completes once the work is queued, not when the window appears.
            return Task.CompletedTask;
        }
    }
}
