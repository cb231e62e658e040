using System;
using Avalonia.Controls.ApplicationLifetimes;
using System.Windows.Forms;

namespace PelveTor.Services
{
    /// <summary>
    /// 托盘图标状态
    /// </summary>
    public enum TrayStatus
    {
        /// <summary>
        /// 正常状态
        /// </summary>
        Normal,
        /// <summary>
        /// 有未读通知
        /// </summary>
        HasNotification,
        /// <summary>
        /// 离线状态
        /// </summary>
        Offline
    }

    /// <summary>
    /// 任务栏图标服务接口
    /// </summary>
    public interface ITrayIconService : IDisposable
    {
        /// <summary>
        /// 初始化任务栏图标
        /// </summary>
        /// <param name="lifetime">应用程序生命周期</param>
        void Initialize(IClassicDesktopStyleApplicationLifetime lifetime);

        /// <summary>
        /// 显示任务栏图标
        /// </summary>
        void ShowTrayIcon();

        /// <summary>
        /// 隐藏任务栏图标
        /// </summary>
        void HideTrayIcon();

        /// <summary>
        /// 更新托盘图标状态
        /// </summary>
        /// <param name="status">图标状态</param>
        void UpdateStatus(TrayStatus status);

        /// <summary>
        /// 显示气泡提示
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="message">消息内容</param>
        /// <param name="icon">提示图标</param>
        void ShowNotification(string title, string message, ToolTipIcon icon = ToolTipIcon.Info);
    }
}
