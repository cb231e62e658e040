using CommunityToolkit.Mvvm.Input;
using PelveTor.Services;
using System;

namespace PelveTor.ViewModels;

public partial class UpdateNotificationViewModel
{
    public UpdateNotificationViewModel(UpdateInfo updateInfo)
    {
        NewVersion = updateInfo.Version;
        ReleaseNotes = updateInfo.ReleaseNotes;
    }

    public string NewVersion { get; }
    public string ReleaseNotes { get; }
    public string LaterButtonText => "稍后提醒";
    public string UpdateButtonText => "立即更新";
    public bool Result { get; private set; }

    public event EventHandler? CloseRequested;

    [RelayCommand]
    private void Later() => Close(false);

    [RelayCommand]
    private void Update() => Close(true);

    private void Close(bool result)
    {
        Result = result;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
