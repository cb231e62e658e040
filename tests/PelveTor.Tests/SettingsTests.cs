/*
 * Saves the settings page's options and checks both the written config file and the current user's
 * Windows Run registry entry that auto-start keeps. The test changes the real registry value named
 * PelveTor under HKCU, so it only runs on Windows.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using PelveTor.Models;
using PelveTor.Services;
using PelveTor.ViewModels;
using System.IO;
using Xunit;

namespace PelveTor.Tests;

[Collection("server")]
public class SettingsTests
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    private static SettingsViewModel NewViewModel(ConfigService config) =>
        new(config, new AutoStartService(), new TrayIconService(), new UpdateService(config));

    private static object? RunEntry()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey);
        return key?.GetValue("PelveTor");
    }

    [Fact]
    public void SavedOptionsComeBackAndAutoStartFollowsTheRunEntry()
    {
        var vm = NewViewModel(new ConfigService());
        vm.AutoStart = true;
        vm.EnableTrayIcon = true;
        vm.MinimizeToTray = false;
        vm.CloseToTray = true;
        vm.ShowMinimizeNotification = false;
        vm.SaveSettingsCommand.Execute(null);

        var saved = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(ConfigService.ConfigPath))!;
        Assert.Equal((true, false, true, false), (saved.EnableTrayIcon, saved.MinimizeToTray, saved.CloseToTray, saved.ShowMinimizeNotification));
        // The expected Run value is the quoted path of the assembly that holds AutoStartService.
        var command = $"\"{typeof(AutoStartService).Assembly.Location}\"";
        Assert.Equal(command, RunEntry());

        var again = NewViewModel(new ConfigService());
        Assert.Equal((true, true, false, true, false),
            (again.AutoStart, again.EnableTrayIcon, again.MinimizeToTray, again.CloseToTray, again.ShowMinimizeNotification));

        // Plants a stale entry that points elsewhere; Initialize must rewrite it to the current
        // path while auto-start stays on.
        using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            key.SetValue("PelveTor", "\"/old/place/PelveTor.exe\"");
        new AutoStartService().Initialize();
        Assert.Equal(command, RunEntry());

        again.AutoStart = false;
        again.SaveSettingsCommand.Execute(null);
        // Turning auto-start off deletes the value, and a fresh view model then reads AutoStart as
        // false.
        Assert.Null(RunEntry());
        Assert.False(NewViewModel(new ConfigService()).AutoStart);
    }
}
