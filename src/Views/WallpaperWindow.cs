using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using PelveTor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelveTor.Views;

/// <summary>
/// 铺满屏幕的壁纸窗口；在 Windows 上放到桌面图标之后
/// </summary>
public class WallpaperWindow : Window
{
    private readonly Grid _root = new() { Background = Brushes.Black };

    public WallpaperWindow()
    {
        Title = "PelveTor 壁纸";
        SystemDecorations = SystemDecorations.None;
        ShowInTaskbar = false;
        CanResize = false;
        Content = _root;
        Opened += (_, _) =>
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && TryGetPlatformHandle() is { } handle)
                AttachBehindDesktopIcons(handle.Handle);
        };
    }

    public void ShowWallpaper(string imagePath, WallpaperAlignment alignment, IEnumerable<Note>? notes)
    {
        var bitmap = new Bitmap(imagePath);
        var screens = Screens.All.ToList();
        var primary = Screens.Primary ?? screens.First();
        var bounds = alignment == WallpaperAlignment.Span
            ? screens.Select(s => s.Bounds).Aggregate((a, b) => a.Union(b))
            : primary.Bounds;
        Position = bounds.Position;
        Width = bounds.Width / primary.Scaling;
        Height = bounds.Height / primary.Scaling;

        _root.Children.Clear();
        _root.Children.Add(alignment == WallpaperAlignment.Tile
            ? new Border
            {
                Background = new ImageBrush(bitmap)
                {
                    TileMode = TileMode.Tile,
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top,
                    DestinationRect = new RelativeRect(0, 0, bitmap.Size.Width, bitmap.Size.Height, RelativeUnit.Absolute)
                }
            }
            : new Image
            {
                Source = bitmap,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Stretch = alignment switch
                {
                    WallpaperAlignment.Center => Stretch.None,
                    WallpaperAlignment.Stretch => Stretch.Fill,
                    WallpaperAlignment.Fit => Stretch.Uniform,
                    _ => Stretch.UniformToFill
                }
            });

        var notesLayer = new Canvas();
        foreach (var note in notes ?? Enumerable.Empty<Note>())
        {
            var card = new Border
            {
                Width = note.Width,
                Height = note.Height,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12),
                Background = Brush.Parse(note.Color),
                Child = new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        new TextBlock { Text = note.Title, FontWeight = FontWeight.Bold, FontSize = 16 },
                        new TextBlock { Text = note.Content, TextWrapping = TextWrapping.Wrap }
                    }
                }
            };
            Canvas.SetLeft(card, note.X);
            Canvas.SetTop(card, note.Y);
            notesLayer.Children.Add(card);
        }
        _root.Children.Add(notesLayer);
        Show();
    }

    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string className, string? windowName);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string? windowName);

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, uint flags, uint timeout, out IntPtr result);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern IntPtr SetParent(IntPtr child, IntPtr newParent);

    /// <summary>
    /// 让 Progman 生成桌面图标后面的 WorkerW，再把窗口挂到它下面
    /// </summary>
    private static void AttachBehindDesktopIcons(IntPtr handle)
    {
        var progman = FindWindow("Progman", null);
        SendMessageTimeout(progman, 0x052C, IntPtr.Zero, IntPtr.Zero, 0, 1000, out _);
        var workerW = IntPtr.Zero;
        EnumWindows((topWindow, _) =>
        {
            if (FindWindowEx(topWindow, IntPtr.Zero, "SHELLDLL_DefView", null) != IntPtr.Zero)
                workerW = FindWindowEx(IntPtr.Zero, topWindow, "WorkerW", null);
            return true;
        }, IntPtr.Zero);
        SetParent(handle, workerW != IntPtr.Zero ? workerW : progman);
    }
}
