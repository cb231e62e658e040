using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelveTor.Services;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PelveTor.ViewModels;

public partial class AuthViewModel : FieldValidationViewModel
{
    private static readonly Regex EmailRegex = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    private static readonly string[] ValidatedProperties = { nameof(Username), nameof(Email), nameof(Password), nameof(ConfirmPassword), nameof(IsLoginMode) };
    private static readonly string[] ErrorProperties =
    {
        nameof(UsernameError), nameof(HasUsernameError), nameof(EmailError), nameof(HasEmailError),
        nameof(PasswordError), nameof(HasPasswordError), nameof(ConfirmPasswordError), nameof(HasConfirmPasswordError)
    };

    private readonly IAuthService _authService;
    private readonly ISecureStorageService _secureStorage;
    private readonly IConfigService _configService;
    private readonly ILogger _logger = Log.ForContext<AuthViewModel>();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRegisterMode), nameof(Title), nameof(Subtitle))]
    private bool _isLoginMode = true;

    [ObservableProperty] private string _username = string.Empty;
    [ObservableProperty] private string _email = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PasswordStrength))]
    private string _password = string.Empty;

    [ObservableProperty] private string _confirmPassword = string.Empty;
    [ObservableProperty] private bool _rememberMe;
    [ObservableProperty] private bool _isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? _errorMessage;

    public AuthViewModel(IAuthService authService, ISecureStorageService secureStorage, IConfigService configService)
        : base(ValidatedProperties, ErrorProperties)
    {
        _authService = authService;
        _secureStorage = secureStorage;
        _configService = configService;

        if (_secureStorage.GetCredentials() is { } saved)
        {
            Email = saved.Email;
            Password = saved.Password;
            RememberMe = true;
        }
    }

    public bool IsRegisterMode => !IsLoginMode;
    public string Title => IsLoginMode ? "欢迎回来" : "创建账号";
    public string Subtitle => IsLoginMode ? "登录你的 PelveTor 账号" : "注册一个新的 PelveTor 账号";
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    public string? UsernameError => IsRegisterMode && string.IsNullOrWhiteSpace(Username) ? "请输入用户名" : null;

    public string? EmailError =>
        string.IsNullOrWhiteSpace(Email) ? "请输入邮箱" :
        !EmailRegex.IsMatch(Email.Trim()) ? "邮箱格式不正确" : null;

    public string? PasswordError =>
        string.IsNullOrEmpty(Password) ? "请输入密码" :
        IsRegisterMode && Password.Length < 8 ? "密码至少需要8位" : null;

    public string? ConfirmPasswordError => IsRegisterMode && ConfirmPassword != Password ? "两次输入的密码不一致" : null;

    public bool HasUsernameError => TouchedFields.Contains(nameof(Username)) && UsernameError != null;
    public bool HasEmailError => TouchedFields.Contains(nameof(Email)) && EmailError != null;
    public bool HasPasswordError => TouchedFields.Contains(nameof(Password)) && PasswordError != null;
    public bool HasConfirmPasswordError => TouchedFields.Contains(nameof(ConfirmPassword)) && ConfirmPasswordError != null;

    /// <summary>
    /// 密码强度 0-5：长度 8 位、12 位，大小写字母、数字、符号各加一分
    /// </summary>
    public int PasswordStrength
    {
        get
        {
            if (string.IsNullOrEmpty(Password))
                return 0;
            var score = 0;
            if (Password.Length >= 8) score++;
            if (Password.Length >= 12) score++;
            if (Password.Any(char.IsLower) && Password.Any(char.IsUpper)) score++;
            if (Password.Any(char.IsDigit)) score++;
            if (Password.Any(c => !char.IsLetterOrDigit(c))) score++;
            return score;
        }
    }

    [RelayCommand]
    private void ToggleMode()
    {
        TouchedFields.Clear();
        ErrorMessage = null;
        IsLoginMode = !IsLoginMode;
    }

    [RelayCommand]
    private async Task SubmitAsync()
    {
        TouchedFields.UnionWith(new[] { nameof(Username), nameof(Email), nameof(Password), nameof(ConfirmPassword) });
        RefreshErrors();
        if ((UsernameError ?? EmailError ?? PasswordError ?? ConfirmPasswordError) != null)
            return;

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var email = Email.Trim();
            if (IsLoginMode)
            {
                await _authService.LoginAsync(email, Password);
                _secureStorage.SaveCredentials(email, Password, RememberMe);
            }
            else
            {
                await _authService.RegisterAsync(Username.Trim(), email, Password);
                TouchedFields.Clear();
                Password = ConfirmPassword = string.Empty;
                IsLoginMode = true;
            }
        }
        catch (HttpRequestException ex)
        {
            _logger.Warning(ex, "登录或注册失败");
            ErrorMessage = ex.InnerException == null ? ex.Message : "无法连接到服务器，请稍后重试";
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "登录或注册失败");
            ErrorMessage = "无法连接到服务器，请稍后重试";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ClearSavedCredentials()
    {
        _secureStorage.ClearCredentials();
        TouchedFields.Clear();
        Email = Password = string.Empty;
        RememberMe = false;
    }

    [RelayCommand]
    private void ForgotPassword()
    {
        try
        {
            Process.Start(new ProcessStartInfo($"{_configService.ServerUrl}/forgot-password") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "打开找回密码页面失败");
            ErrorMessage = "无法打开浏览器";
        }
    }
}
