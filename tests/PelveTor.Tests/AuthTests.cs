/*
 * Tests the sign-in view model against the shared test server: registering, signing in,
 * remembering credentials, and showing server and field errors. Each test instance has one
 * ConfigService and one SecureStorageService, so a second view model built over them sees what the
 * first one saved. Other test classes call RegisterAndSignInAsync to get an AuthService with a
 * signed-in user.
 */
using PelveTor.Models;
using PelveTor.Services;
using PelveTor.ViewModels;
using System;
using System.Threading.Tasks;
using Xunit;

namespace PelveTor.Tests;

[Collection("server")]
public class AuthTests
{
    private readonly ConfigService _config = new();
    private readonly SecureStorageService _storage = new();

    private AuthViewModel NewViewModel(AuthService auth) => new(auth, _storage, _config);

    /// <summary>
    /// A fresh GUID email on each call keeps registrations apart. The server keeps accounts for as
    /// long as it runs and answers a reused email with 409. The default password has nine
    /// characters, above the server's minimum of eight.
    /// </summary>
    internal static async Task<AuthService> RegisterAndSignInAsync(IApiService api, string password = "Passw0rd!")
    {
        var auth = new AuthService(api);
        var email = $"{Guid.NewGuid():N}@example.com";
        Assert.True(await auth.RegisterAsync("tester", email, password));
        await auth.LoginAsync(email, password);
        return auth;
    }

    [Fact]
    public async Task RegisterThenSignInKeepsUserAndRememberedCredentials()
    {
        var auth = new AuthService(new ApiService(_config));
        var vm = NewViewModel(auth);
        vm.ToggleModeCommand.Execute(null);
        Assert.True(vm.IsRegisterMode);
        var email = $"{Guid.NewGuid():N}@example.com";
        vm.Username = "小明";
        vm.Email = email;
        vm.Password = vm.ConfirmPassword = "Secret1234!!";
        Assert.Equal(5, vm.PasswordStrength);
        await vm.SubmitCommand.ExecuteAsync(null);
        Assert.Null(vm.ErrorMessage);
        // After a successful registration the view model switches back to login mode and keeps the
        // email, so only the password has to be filled in again before signing in.
        Assert.True(vm.IsLoginMode);
        Assert.Equal(email, vm.Email);

        User? changed = null;
        auth.UserChanged += (_, user) => changed = user;
        vm.Password = "Secret1234!!";
        vm.RememberMe = true;
        await vm.SubmitCommand.ExecuteAsync(null);
        Assert.Null(vm.ErrorMessage);
        Assert.Equal("小明", auth.CurrentUser!.Username);
        Assert.Same(auth.CurrentUser, changed);

        // A new view model over the same storage and config must prefill the remembered email and
        // password.
        var next = NewViewModel(new AuthService(new ApiService(_config)));
        Assert.Equal((email, "Secret1234!!"), (next.Email, next.Password));
        Assert.True(next.RememberMe);

        next.ClearSavedCredentialsCommand.Execute(null);
        Assert.Null(_storage.GetCredentials());
        Assert.Equal("", NewViewModel(auth).Email);

        // Registering again with the same email makes the server answer 409, and its message
        // reaches ErrorMessage unchanged.
        vm.ToggleModeCommand.Execute(null);
        vm.Username = "小红";
        vm.Password = vm.ConfirmPassword = "Secret1234!!";
        await vm.SubmitCommand.ExecuteAsync(null);
        Assert.Equal("该邮箱已被注册", vm.ErrorMessage);
    }

    [Fact]
    public async Task WrongPasswordShowsServerMessage()
    {
        var auth = await RegisterAndSignInAsync(new ApiService(_config));
        var vm = NewViewModel(new AuthService(new ApiService(_config)));
        vm.Email = auth.CurrentUser!.Email;
        vm.Password = "wrong-password";
        await vm.SubmitCommand.ExecuteAsync(null);
        Assert.Equal("邮箱或密码错误", vm.ErrorMessage);
        Assert.True(vm.HasError);
        Assert.False(vm.IsLoading);
    }

    [Fact]
    public void FieldErrorsShowOnceTouched()
    {
        var vm = NewViewModel(new AuthService(new ApiService(_config)));
        // Cleared first so that no remembered email prefills the field and hides the empty-field
        // message.
        vm.ClearSavedCredentialsCommand.Execute(null);
        Assert.False(vm.HasEmailError);
        vm.TouchFieldCommand.Execute("Email");
        Assert.True(vm.HasEmailError);
        Assert.Equal("请输入邮箱", vm.EmailError);
        vm.Email = "not-an-email";
        Assert.Equal("邮箱格式不正确", vm.EmailError);
        vm.Email = "a@b.cd";
        Assert.False(vm.HasEmailError);

        vm.ToggleModeCommand.Execute(null);
        vm.Password = "short";
        vm.ConfirmPassword = "other";
        Assert.False(vm.HasPasswordError);
        // Not awaited, because the assertions right after it expect the field errors to be set
        // before the command does anything asynchronous.
        vm.SubmitCommand.Execute(null);
        Assert.Equal(("请输入用户名", "密码至少需要8位", "两次输入的密码不一致"), (vm.UsernameError, vm.PasswordError, vm.ConfirmPasswordError));
        Assert.True(vm.HasUsernameError && vm.HasPasswordError && vm.HasConfirmPasswordError);
    }
}
