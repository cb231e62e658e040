/*
 * Tests the security page against the test server: choosing a preset avatar, uploading an avatar
 * file with progress, and changing the password, where the server rejects a wrong current
 * password. Each test signs in a fresh user through AuthTests.RegisterAndSignInAsync.
 */
using PelveTor.Services;
using PelveTor.ViewModels;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PelveTor.Tests;

[Collection("server")]
public class SecurityTests
{
    [Fact]
    public async Task PresetAndUploadedAvatarsBecomeTheCurrentUsers()
    {
        var api = new ApiService(new ConfigService());
        var auth = await AuthTests.RegisterAndSignInAsync(api);
        var vm = new SecurityViewModel(auth, api);
        // Index 1 is expected to be the man preset. The server accepts only its three preset paths
        // and answers anything else with 400.
        vm.SelectPresetAvatarCommand.Execute(vm.PresetAvatars[1]);
        await vm.ApplyPresetAvatarCommand.ExecuteAsync(null);
        Assert.Equal("Assets/man.png", auth.CurrentUser!.Avatar);
        Assert.Equal("Assets/man.png", vm.CurrentAvatarPath);
        Assert.True(vm.IsAvatarMessageSuccess);

        var file = Path.GetTempFileName();
        File.WriteAllBytes(file, new byte[100_000]);
        // Subscribed before the upload because progress reports may arrive after the command
        // finishes. SpinUntil then waits up to two seconds for one of them to reach 100.
        var full = ProgressReports.ReachesFull(vm, nameof(vm.UploadProgress), () => vm.UploadProgress);
        await vm.UploadAvatarCommand.ExecuteAsync(file);
        Assert.True(SpinWait.SpinUntil(full, 2000));
        Assert.False(vm.IsUploading);
        Assert.StartsWith("http://127.0.0.1:", vm.CurrentAvatarPath);
        // The avatar URL points at the server's uploads route, so fetching it back must give the
        // same 100,000 bytes.
        var served = await api.GetHttpClient().GetByteArrayAsync(vm.CurrentAvatarPath);
        Assert.Equal(100_000, served.Length);
    }

    [Fact]
    public async Task PasswordChangeIsCheckedByTheServer()
    {
        var api = new ApiService(new ConfigService());
        var auth = await AuthTests.RegisterAndSignInAsync(api, "Original1!");
        var vm = new SecurityViewModel(auth, api);
        vm.TouchFieldCommand.Execute("NewPassword");
        Assert.True(vm.ShowNewPasswordError);
        Assert.False(vm.ShowCurrentPasswordError);
        vm.CurrentPassword = "Original1!";
        vm.NewPassword = "Original1!";
        Assert.Equal("新密码不能与当前密码相同", vm.NewPasswordError);

        vm.CurrentPassword = "NotMine123";
        vm.NewPassword = vm.ConfirmPassword = "Changed22!";
        await vm.ChangePasswordCommand.ExecuteAsync(null);
        Assert.Equal("当前密码错误", vm.PasswordMessage);
        Assert.False(vm.IsPasswordMessageSuccess);

        vm.CurrentPassword = "Original1!";
        await vm.ChangePasswordCommand.ExecuteAsync(null);
        Assert.True(vm.IsPasswordMessageSuccess);
        Assert.Equal("", vm.NewPassword);

        var email = auth.CurrentUser!.Email;
        // Signing in with the old password now fails: the server answers 401, and that surfaces
        // here as HttpRequestException.
        await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => auth.LoginAsync(email, "Original1!"));
        Assert.NotNull(await auth.LoginAsync(email, "Changed22!"));
    }
}
