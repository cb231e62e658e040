using Avalonia.Controls;
using PelveTor.ViewModels;

namespace PelveTor.Views;

public partial class DownloadProgressDialog : Window
{
    private DownloadProgressViewModel _viewModel;
    
    /// <summary>
    /// Raised with this dialog as the argument, just before it closes, when the view model asks to
    /// set the wallpaper.
    /// </summary>
    public event System.Action<object> SetWallpaperRequested;
    
    public DownloadProgressDialog(DownloadProgressViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;
        
        // The view model decides when the dialog ends, and both of its requests finish in Close().
        _viewModel.CloseRequested += ViewModel_CloseRequested;
        _viewModel.SetWallpaperRequested += ViewModel_SetWallpaperRequested;
    }
    
    private void ViewModel_CloseRequested(object? arg)
    {
        Close();
    }
    
    private void ViewModel_SetWallpaperRequested(object? arg)
    {
        // 触发设置壁纸事件
        SetWallpaperRequested?.Invoke(this);
        // Subscribers run first, while the window is still open.
        Close();
    }
}
