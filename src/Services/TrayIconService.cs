/*
 * Runs a WinForms tray icon on its own background STA thread with a WinForms message loop,
 * separate from the Avalonia UI thread. Initialize must be called first and blocks until that
 * thread has built the icon and captured its synchronization context. Later calls are posted to
 * that context, and menu actions are posted back to the Avalonia dispatcher. Before Initialize,
 * every public call does nothing. Dispose hides and frees the icon, then ends the tray thread's
 * loop.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Serilog;

namespace PelveTor.Services
{
    /// <summary>
    /// WinForms NotifyIcon，运行在自己的消息循环线程上
    /// </summary>
    public class TrayIconService : ITrayIconService
    {
        private readonly ILogger _logger = Log.ForContext<TrayIconService>();
        private NotifyIcon? _notifyIcon;
        private SynchronizationContext? _trayContext;
        private IClassicDesktopStyleApplicationLifetime? _lifetime;

        public void Initialize(IClassicDesktopStyleApplicationLifetime lifetime)
        {
            _lifetime = lifetime;
            // Signals that _notifyIcon and _trayContext are set, so nothing is posted before the
            // tray thread can receive it.
            using var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                var menu = new ContextMenuStrip();
                menu.Items.Add("显示主窗口", null, (_, _) => ShowMainWindow());
                // Shutdown must run on the Avalonia UI thread, not on the tray thread.
                menu.Items.Add("退出", null, (_, _) => Dispatcher.UIThread.Post(() => _lifetime.Shutdown()));
                _notifyIcon = new NotifyIcon { Icon = SystemIcons.Application, Text = "PelveTor", ContextMenuStrip = menu };
                _notifyIcon.DoubleClick += (_, _) => ShowMainWindow();
                // The context is installed before Application.Run, so actions posted to it run
                // inside this thread's message loop.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                _trayContext = SynchronizationContext.Current;
                ready.Set();
                Application.Run();
            }) { IsBackground = true, Name = "TrayIcon" };
            // WinForms controls need an STA thread; as a background thread, it does not keep the
            // process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            _logger.Information("托盘图标已初始化");
        }

        /// <summary>
        /// Restores a minimised or hidden main window and brings it to the front.
        /// </summary>
        private void ShowMainWindow() => Dispatcher.UIThread.Post(() =>
        {
            if (_lifetime?.MainWindow is { } window)
            {
                window.Show();
                window.WindowState = Avalonia.Controls.WindowState.Normal;
                window.Activate();
            }
        });

        /// <summary>
        /// Work is queued rather than run at once, so callers return before the icon changes; if
        /// Initialize has not run, the action is dropped.
        /// </summary>
        private void OnTrayThread(Action<NotifyIcon> action)
        {
            if (_notifyIcon is { } icon)
                _trayContext?.Post(_ => action(icon), null);
        }

        public void ShowTrayIcon() => OnTrayThread(icon => icon.Visible = true);

        public void HideTrayIcon() => OnTrayThread(icon => icon.Visible = false);

        /// <summary>
        /// Any status other than the two named ones restores the default icon and text.
        /// </summary>
        public void UpdateStatus(TrayStatus status) => OnTrayThread(icon =>
        {
            (icon.Icon, icon.Text) = status switch
            {
                TrayStatus.HasNotification => (SystemIcons.Information, "PelveTor - 有新通知"),
                TrayStatus.Offline => (SystemIcons.Warning, "PelveTor - 离线"),
                _ => (SystemIcons.Application, "PelveTor")
            };
        });

        /// <summary>
        /// Asks for a balloon timeout of 3000 ms.
        /// </summary>
        public void ShowNotification(string title, string message, ToolTipIcon icon = ToolTipIcon.Info) =>
            OnTrayThread(notifyIcon => notifyIcon.ShowBalloonTip(3000, title, message, icon));

        public void Dispose()
        {
            OnTrayThread(icon =>
            {
                icon.Visible = false;
                icon.Dispose();
                // Ends Application.Run on the tray thread so that the thread can finish.
                Application.ExitThread();
            });
        }
    }
}
