/*
 * Hosts the wallpapers page. Whenever its data context becomes a WallpapersViewModel, each
 * download that view model requests opens a modal progress dialog over the window that holds the
 * view.
 */
using Avalonia.Controls;
using PelveTor.ViewModels;
using System;

namespace PelveTor.Views;

public partial class WallpapersView : UserControl
{
    public WallpapersView()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is WallpapersViewModel viewModel)
            viewModel.DownloadRequested += OnDownloadRequested;
    }

    private void OnDownloadRequested(DownloadProgressViewModel download)
    {
        if (TopLevel.GetTopLevel(this) is Window owner)
            _ = new DownloadProgressDialog(download).ShowDialog(owner);
    }
}
