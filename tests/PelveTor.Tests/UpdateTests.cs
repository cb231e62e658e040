using PelveTor.Services;
using PelveTor.ViewModels;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PelveTor.Tests;

[Collection("server")]
public class UpdateTests
{
    private readonly ConfigService _config = new();

    /// <summary>
    /// Sets the version on the object that GetConfig returns, then builds the view model over the
    /// same ConfigService.
    /// </summary>
    private SettingsViewModel RunningVersion(string version)
    {
        _config.GetConfig().Version = version;
        return new SettingsViewModel(_config, new AutoStartService(), new TrayIconService(), new UpdateService(_config));
    }

    [Fact]
    public async Task CheckTellsNewerSameAndIncompatibleVersionsApart()
    {
        var vm = RunningVersion("1.0.0.0");
        await vm.CheckUpdateCommand.ExecuteAsync(null);
        Assert.True(vm.IsUpdateAvailable);
        Assert.Equal(("1.1.0.0", "发现新版本 1.1.0.0"), (vm.AvailableVersion, vm.UpdateStatus));
        Assert.Contains("1.1.0.0", vm.ReleaseNotes);
        Assert.False(vm.IsCheckingUpdate);

        vm = RunningVersion("1.1.0.0");
        await vm.CheckUpdateCommand.ExecuteAsync(null);
        Assert.False(vm.IsUpdateAvailable);
        Assert.Equal("当前已是最新版本", vm.UpdateStatus);

        vm = RunningVersion("0.9.0.0");
        await vm.CheckUpdateCommand.ExecuteAsync(null);
        Assert.False(vm.IsUpdateAvailable);
        Assert.Equal("检查更新失败", vm.UpdateStatus);
    }

    [Fact]
    public async Task DownloadReportsProgressWritesTheFileAndCanBeCancelled()
    {
        var vm = RunningVersion("1.0.0.0");
        await vm.CheckUpdateCommand.ExecuteAsync(null);
        var file = Path.Combine(Path.GetTempPath(), "PelveTor", "Updates", "PelveTor-Setup-1.1.0.0.exe");
        // Deleted first so that the size check proves this run wrote the file. 2 MiB is the size
        // of the installer the server generates.
        File.Delete(file);

        var full = ProgressReports.ReachesFull(vm, nameof(vm.DownloadProgress), () => vm.DownloadProgress);
        await vm.DownloadUpdateCommand.ExecuteAsync(null);
        Assert.Equal("下载完成，可以安装更新", vm.UpdateStatus);
        Assert.True(SpinWait.SpinUntil(full, 2000));
        Assert.Equal(2 * 1024 * 1024, new FileInfo(file).Length);

        // Started without awaiting and cancelled at once; awaiting it afterwards must end in the
        // cancelled status with IsDownloading cleared.
        var download = vm.DownloadUpdateCommand.ExecuteAsync(null);
        vm.CancelDownloadCommand.Execute(null);
        await download;
        Assert.Equal("下载已取消", vm.UpdateStatus);
        Assert.False(vm.IsDownloading);
    }

    [Fact]
    public void NoticeClosesWithTheChosenAnswer()
    {
        var vm = new UpdateNotificationViewModel(new UpdateInfo { Version = "1.1.0.0", ReleaseNotes = "说明" });
        var closed = 0;
        vm.CloseRequested += (_, _) => closed++;
        vm.UpdateCommand.Execute(null);
        Assert.True(vm.Result);
        vm.LaterCommand.Execute(null);
        Assert.False(vm.Result);
        Assert.Equal(2, closed);
    }
}
