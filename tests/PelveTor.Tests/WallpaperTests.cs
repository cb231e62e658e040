/*
 * Lists wallpapers from the test server, downloads one to the local folder, sets it as the
 * wallpaper and deletes it. It then checks that a failed download leaves nothing behind. The xUnit
 * collection fixture passes in the running StandInServer so that remote URLs can be compared.
 */
using PelveTor.Models;
using PelveTor.Services;
using PelveTor.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PelveTor.Tests;

[Collection("server")]
public class WallpaperTests
{
    private readonly StandInServer _server;
    private readonly ConfigService _config = new();
    private readonly WallpaperService _service;

    public WallpaperTests(StandInServer server)
    {
        _server = server;
        _service = new WallpaperService(new ApiService(_config), _config);
    }

    [Fact]
    public async Task ListedWallpaperDownloadsPreviewsLocallyAndIsSet()
    {
        var page = new WallpapersViewModel(_service, _config);
        await page.LoadCommand.ExecuteAsync(null);
        Assert.Equal(new[] { "极光", "日落", "森林" }, page.Wallpapers.Select(w => w.WallpaperName));
        Assert.Equal("共 3 张壁纸", page.StatusText);
        var remote = _server.Url + "/files/wallpapers/aurora.png";
        // The server lists a relative file URL, and the preview shows it resolved against the
        // server address until a local copy exists.
        Assert.Equal(remote, page.Wallpapers[0].PreviewUrl);

        DownloadProgressViewModel? download = null;
        Func<bool>? full = null;
        // Takes the place of the view's dialog: the handler keeps the progress view model and
        // starts watching its Progress before the download runs.
        page.DownloadRequested += d => full = ProgressReports.ReachesFull(download = d, nameof(d.Progress), () => d.Progress);
        await page.DownloadCommand.ExecuteAsync(page.Wallpapers[0]);
        Assert.True(download!.IsCompleted);
        Assert.True(SpinWait.SpinUntil(full!, 2000));
        var local = await _service.GetLocalWallpaperPathAsync("aurora");
        Assert.Equal(Path.Combine(WallpaperService.LocalFolder, "aurora.png"), local);
        Assert.Equal(local, page.Wallpapers[0].PreviewUrl);
        Assert.True(page.Wallpapers[0].IsImage);

        download.SetWallpaperCommand.Execute(null);
        // Polled for up to two seconds because Execute does not await the command.
        Assert.True(SpinWait.SpinUntil(() => _service.GetSettings().WallpaperPath == local, 2000));
        Assert.Equal("aurora", _service.GetSettings().CurrentWallpaperId);

        Assert.True(await _service.DeleteLocalWallpaperAsync("aurora"));
        // Deleting the local copy switches the preview back to the remote URL.
        Assert.Equal(remote, page.Wallpapers[0].PreviewUrl);
    }

    [Fact]
    public async Task FailedDownloadShowsErrorAndLeavesNoFile()
    {
        var wallpaper = new Wallpaper { Id = "missing", Name = "缺失", FileUrl = "/files/wallpapers/missing.png" };
        var download = new DownloadProgressViewModel(_service, wallpaper, Path.Combine(WallpaperService.LocalFolder, "missing.png"));
        // Relies on the server having no missing.png, which it answers with 404.
        await download.StartDownloadAsync();
        Assert.True(download.HasError);
        Assert.False(download.IsCompleted || download.IsDownloading);
        Assert.Null(await _service.GetLocalWallpaperPathAsync("missing"));
        Assert.False(await _service.SetWallpaperAsync(wallpaper));
    }
}
