/*
 * Checks a remote update server, downloads the offered package and hands control to it.
 * CheckForUpdatesAsync reads the running version from the config service and queries the server's
 * check endpoint. It keeps the reply only if the major version matches. DownloadUpdateAsync
 * streams the file from the reply's DownloadUrl into a fixed temp folder and reports progress.
 * ApplyUpdate then launches the saved file elevated and ends this process. All three share one
 * HttpClient, the base address read at construction and one logger.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PelveTor.Services;
using Serilog;
using System.Text.Json;
using Newtonsoft.Json;
using System.Diagnostics;
using PelveTor.Models;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace PelveTor.Services
{
    public class UpdateService : IUpdateService
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger _logger;
        private readonly string _baseUrl;
        private const string API_PREFIX = "/api";
        private readonly IConfigService _configService;

        public UpdateService(IConfigService configService)
        {
            _configService = configService;
            // ServerUrl is read once here, so later changes to it are not seen by this instance.
            // It is joined to API_PREFIX by plain concatenation, so a trailing slash would give
            // "//api".
            _baseUrl = configService.ServerUrl; // 使用服务器地址
            _logger = Log.ForContext<UpdateService>();
            // One client serves both the check and the download. The 30-second timeout applies to
            // each request.
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        /// <summary>
        /// 获取当前应用版本
        /// </summary>
        public string GetCurrentVersion()
        {
            try
            {
                return _configService.GetConfig().Version;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get current version");
                // This fallback also feeds the check query and the compatibility test, so a config
                // failure makes the app present itself as major version 1.
                return "1.0.0.0"; // 默认版本
            }
        }

        /// <summary>
        /// 检查版本兼容性
        /// </summary>
        public bool IsVersionCompatible(string version)
        {
            try
            {
                // 获取当前版本
                var currentVersion = GetCurrentVersion();
                _logger.Information($"Checking version compatibility: {currentVersion} -> {version}");

                // 解析版本号
                var currentParts = currentVersion.Split('.');
                var targetParts = version.Split('.');

                if (currentParts.Length < 1 || targetParts.Length < 1)
                {
                    _logger.Warning($"版本号格式不正确: current={currentVersion}, target={version}");
                    return false;
                }

                // 检查主版本号是否匹配
                var currentMajor = int.Parse(currentParts[0]);
                var targetMajor = int.Parse(targetParts[0]);

                if (currentMajor != targetMajor)
                {
                    _logger.Warning($"版本不兼容: {currentVersion} -> {version}");
                    return false;
                }

                _logger.Information($"版本兼容: {currentVersion} -> {version}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "检查版本兼容性失败");
                return false;
            }
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        public async Task<UpdateInfo?> CheckForUpdatesAsync()
        {
            try
            {
                var currentVersion = GetCurrentVersion();
                _logger.Information("Current version: {Version}", currentVersion);

                // The version string is inserted into the query as is, without URL escaping.
                var url = $"{_baseUrl}{API_PREFIX}/updates/check?version={currentVersion}";
                _logger.Information("Checking for updates at: {Url}", url);

                var response = await _httpClient.GetAsync(url);
                _logger.Information("Update check response status: {StatusCode}", response.StatusCode);

                // A non-success status returns null. Exceptions and incompatible updates also
                // return null, so callers cannot tell these cases apart.
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Warning("Update check failed with status code: {StatusCode}", response.StatusCode);
                    return null;
                }

                var content = await response.Content.ReadAsStringAsync();
                _logger.Information("Update check response content: {Content}", content);

                // This uses System.Text.Json with default options, so property names must match
                // the model's casing exactly. A JSON "null" body yields null.
                var updateInfo = JsonSerializer.Deserialize<UpdateInfo>(content);
                // When IsAvailable is false, the deserialized object is still returned rather than
                // null. Callers must therefore check IsAvailable themselves.
                if (updateInfo != null && updateInfo.IsAvailable)
                {
                    _logger.Information("Update available: {Version}", updateInfo.Version);
                    
                    // 检查版本兼容性
                    var isCompatible = IsVersionCompatible(updateInfo.Version);
                    _logger.Information("Version compatibility check: {IsCompatible}", isCompatible);
                    
                    if (!isCompatible)
                    {
                        _logger.Warning("版本不兼容，跳过更新: {Version}", updateInfo.Version);
                        return null;
                    }
                    
                    _logger.Information("Update available and compatible: {Version}", updateInfo.Version);
                }
                else
                {
                    _logger.Information("No update available");
                }

                return updateInfo;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to check for updates");
                return null;
            }
        }

        /// <summary>
        /// 下载更新
        /// </summary>
        public async Task<bool> DownloadUpdateAsync(UpdateInfo updateInfo , IProgress<double> progress , CancellationToken cancellationToken)
        {
            try
            {
                _logger.Information("Starting download of update: {Version}", updateInfo.Version);
                
                // 创建临时目录
                var tempDir = Path.Combine(Path.GetTempPath(), "PelveTor", "Updates");
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(tempDir);
                
                // 下载文件
                var fileName = Path.GetFileName(updateInfo.DownloadUrl);
                var downloadPath = Path.Combine(tempDir, fileName);
                
                // ResponseHeadersRead lets the body be streamed in chunks instead of buffered in
                // memory. EnsureSuccessStatusCode throws on an error status, and the general catch
                // turns that into false.
                using (var response = await _httpClient.GetAsync(updateInfo.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    
                    // If the server sends no Content-Length, totalBytes is 0 and no progress is
                    // ever reported.
                    var totalBytes = response.Content.Headers.ContentLength ?? 0;
                    var downloadedBytes = 0L;
                    
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(downloadPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var buffer = new byte[8192];
                        int bytesRead;
                        
                        // The token is passed to every read and write. Cancelling throws
                        // OperationCanceledException, which is reported as false, and the partly
                        // written file stays on disk.
                        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                            downloadedBytes += bytesRead;
                            
                            if (totalBytes > 0)
                            {
                                // The progress value is a percentage from 0 to 100. For example,
                                // 8192 bytes of a 1,048,576-byte file reports 0.78125.
                                var percentage = (double)downloadedBytes / totalBytes * 100;
                                progress.Report(percentage);
                            }
                        }
                    }
                }
                
                _logger.Information("Update downloaded successfully to: {Path}", downloadPath);
                return true;
            }
            catch (OperationCanceledException)
            {
                _logger.Information("Download canceled");
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to download update");
                return false;
            }
        }

        /// <summary>
        /// 应用更新
        /// </summary>
        public void ApplyUpdate(string updatePath)
        {
            try
            {
                _logger.Information("Applying update from: {Path}", updatePath);
                
                // 启动更新程序
                Process.Start(new ProcessStartInfo
                {
                    FileName = updatePath,
                    UseShellExecute = true,
                    Verb = "runas" // 请求管理员权限
                });
                
                // 退出当前应用
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to apply update");
                throw;
            }
        }
    }
}
