/*
 * Connects the password boxes and avatar controls of the security screen to commands on its
 * SecurityViewModel. Focus-loss events on the three password boxes each report a field name
 * through TouchFieldCommand. Preset avatar taps send a fixed asset path to
 * SelectPresetAvatarCommand. The upload button opens a single-file image picker and passes the
 * chosen file's local path to UploadAvatarCommand.
 */
using Avalonia.Controls;
using Avalonia.Input;
using PelveTor.ViewModels;
using System;

namespace PelveTor.Views
{
    public partial class SecurityView : UserControl
    {
        public SecurityView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which assigns the named text box fields; called
            // earlier, they would still be null and no handler would attach.
            AttachEventHandlers();
        }

        private void AttachEventHandlers()
        {
            // Each box is checked on its own, so a missing one only skips its own handler.
            if (CurrentPasswordTextBox != null)
            {
                CurrentPasswordTextBox.LostFocus += OnCurrentPasswordLostFocus;
            }
            if (NewPasswordTextBox != null)
            {
                NewPasswordTextBox.LostFocus += OnNewPasswordLostFocus;
            }
            if (ConfirmPasswordTextBox != null)
            {
                ConfirmPasswordTextBox.LostFocus += OnConfirmPasswordLostFocus;
            }
        }

        private void OnCurrentPasswordLostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The handler acts only when DataContext is a SecurityViewModel; any other context
            // makes the event a no-op.
            if (DataContext is SecurityViewModel vm)
            {
                // Each box sends its own field name as the command parameter, so the three focus
                // handlers differ only in that string.
                vm.TouchFieldCommand.Execute("CurrentPassword");
            }
        }

        private void OnNewPasswordLostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is SecurityViewModel vm)
            {
                vm.TouchFieldCommand.Execute("NewPassword");
            }
        }

        private void OnConfirmPasswordLostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is SecurityViewModel vm)
            {
                vm.TouchFieldCommand.Execute("ConfirmPassword");
            }
        }

        private void OnDefaultAvatarTapped(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is SecurityViewModel vm)
            {
                // Each preset handler sends a fixed relative asset path to the same command.
                vm.SelectPresetAvatarCommand.Execute("Assets/default.png");
            }
        }

        private void OnManAvatarTapped(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is SecurityViewModel vm)
            {
                vm.SelectPresetAvatarCommand.Execute("Assets/man.png");
            }
        }

        private void OnGirlAvatarTapped(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is SecurityViewModel vm)
            {
                vm.SelectPresetAvatarCommand.Execute("Assets/girl.png");
            }
        }

        private async void OnUploadAvatarClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not SecurityViewModel viewModel)
                return;

            // The storage provider comes from the TopLevel; if none is found, the click is
            // ignored.
            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel == null)
                return;

            var storage = topLevel.StorageProvider;
            var files = await storage.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "选择头像图片",
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new Avalonia.Platform.Storage.FilePickerFileType("图片文件")
                    {
                        // The picker offers only these four image extensions.
                        Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.webp" }
                    }
                }
            });

            // A cancelled dialog returns no files, so nothing is uploaded; because AllowMultiple
            // is false, only the first entry is used.
            if (files.Count >= 1)
            {
                // LocalPath turns the picked file's URI into a file-system path string for the
                // view model.
                var filePath = files[0].Path.LocalPath;
                await viewModel.UploadAvatarCommand.ExecuteAsync(filePath);
            }
        }
    }
}
