/*
 * Shows an update notice bound to the given view model and closes itself when the view model
 * raises CloseRequested, so callers awaiting ShowDialog get the view model's Result as a bool.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using PelveTor.Models;
using PelveTor.ViewModels;
using System;
using System.Threading.Tasks;

namespace PelveTor.Views;

public partial class UpdateNotificationDialog : Window
{
    private readonly UpdateNotificationViewModel _viewModel;

    public UpdateNotificationDialog(UpdateNotificationViewModel viewModel)
    {
        _viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;

        // 监听关闭请求
        _viewModel.CloseRequested += OnCloseRequested;
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        // The value passed to Close completes the task returned by ShowDialog<bool>.
        Close(_viewModel.Result);
    }

    public Task<bool> ShowDialog(Window owner)
    {
        return ShowDialog<bool>(owner);
    }
}
