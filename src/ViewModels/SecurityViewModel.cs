using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelveTor.Models;
using PelveTor.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelveTor.ViewModels;

public partial class SecurityViewModel : FieldValidationViewModel
{
    private static readonly string[] ValidatedProperties = { nameof(CurrentPassword), nameof(NewPassword), nameof(ConfirmPassword) };
    private static readonly string[] ErrorProperties =
    {
        nameof(CurrentPasswordError), nameof(ShowCurrentPasswordError), nameof(NewPasswordError),
        nameof(ShowNewPasswordError), nameof(ConfirmPasswordError), nameof(ShowConfirmPasswordError)
    };

    private readonly IAuthService _authService;
    private readonly IApiService _apiService;
    private readonly ILogger _logger = Log.ForContext<SecurityViewModel>();

    [ObservableProperty] private string? _selectedPresetAvatar;
    [ObservableProperty] private bool _isUploading;
    [ObservableProperty] private double _uploadProgress;
    [ObservableProperty] private bool _isAvatarMessageSuccess;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAvatarMessage))]
    private string? _avatarMessage;

    [ObservableProperty] private string _currentPassword = string.Empty;
    [ObservableProperty] private string _newPassword = string.Empty;
    [ObservableProperty] private string _confirmPassword = string.Empty;
    [ObservableProperty] private bool _isPasswordMessageSuccess;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPasswordMessage))]
    private string? _passwordMessage;

    public SecurityViewModel(IAuthService authService, IApiService apiService)
        : base(ValidatedProperties, ErrorProperties)
    {
        _authService = authService;
        _apiService = apiService;
        _authService.UserChanged += (_, _) => OnPropertyChanged(nameof(CurrentAvatarPath));
    }

    public List<string> PresetAvatars { get; } = new() { "Assets/default.png", "Assets/man.png", "Assets/girl.png" };

    public string? CurrentAvatarPath => _authService.CurrentUser?.Avatar ?? PresetAvatars[0];

    public bool HasAvatarMessage => !string.IsNullOrEmpty(AvatarMessage);
    public bool HasPasswordMessage => !string.IsNullOrEmpty(PasswordMessage);

    public string? CurrentPasswordError => string.IsNullOrEmpty(CurrentPassword) ? "请输入当前密码" : null;

    public string? NewPasswordError =>
        NewPassword.Length < 8 ? "新密码至少需要8位" :
        NewPassword == CurrentPassword ? "新密码不能与当前密码相同" : null;

    public string? ConfirmPasswordError => ConfirmPassword != NewPassword ? "两次输入的密码不一致" : null;

    public bool ShowCurrentPasswordError => TouchedFields.Contains(nameof(CurrentPassword)) && CurrentPasswordError != null;
    public bool ShowNewPasswordError => TouchedFields.Contains(nameof(NewPassword)) && NewPasswordError != null;
    public bool ShowConfirmPasswordError => TouchedFields.Contains(nameof(ConfirmPassword)) && ConfirmPasswordError != null;

    [RelayCommand]
    private void SelectPresetAvatar(string path) => SelectedPresetAvatar = path;

    [RelayCommand]
    private async Task ApplyPresetAvatarAsync()
    {
        if (string.IsNullOrEmpty(SelectedPresetAvatar))
            return;
        var (user, error) = await _apiService.PutWithErrorAsync<User>("users/avatar", new { avatar = SelectedPresetAvatar });
        ShowAvatarResult(user, error);
    }

    [RelayCommand]
    private async Task UploadAvatarAsync(string filePath)
    {
        IsUploading = true;
        UploadProgress = 0;
        try
        {
            var user = await _apiService.UploadAvatarAsync<User>(filePath, new Progress<double>(p => UploadProgress = p));
            ShowAvatarResult(user, null);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "上传头像失败");
            ShowAvatarResult(null, ex.Message);
        }
        finally
        {
            IsUploading = false;
        }
    }

    private void ShowAvatarResult(User? user, string? error)
    {
        if (user != null)
            _authService.UpdateUser(user);
        IsAvatarMessageSuccess = user != null;
        AvatarMessage = user != null ? "头像已更新" : $"头像更新失败：{error}";
    }

    [RelayCommand]
    private async Task ChangePasswordAsync()
    {
        TouchedFields.UnionWith(ValidatedProperties);
        RefreshErrors();
        if ((CurrentPasswordError ?? NewPasswordError ?? ConfirmPasswordError) != null)
            return;

        var (success, message) = await _authService.ChangePasswordWithMessageAsync(CurrentPassword, NewPassword);
        IsPasswordMessageSuccess = success;
        PasswordMessage = message;
        if (success)
        {
            TouchedFields.Clear();
            CurrentPassword = NewPassword = ConfirmPassword = string.Empty;
        }
    }
}
