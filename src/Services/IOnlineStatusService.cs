using System;
using System.Threading.Tasks;

namespace PelveTor.Services
{
    /// <summary>
    /// StartAsync takes the auth token and base URL as arguments, so both must be known before
    /// connecting. Other services call TriggerUpdateAvailable to raise UpdateAvailable.
    /// </summary>
    public interface IOnlineStatusService
    {
        /// <summary>
        /// 是否已连接
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// 连接状态变化事件
        /// </summary>
        event EventHandler<bool>? ConnectionStateChanged;

        /// <summary>
        /// 收到更新通知事件
        /// </summary>
        event EventHandler<UpdateNotificationEventArgs>? UpdateAvailable;

        /// <summary>
        /// 启动服务
        /// </summary>
        Task StartAsync(string token, string baseUrl);

        /// <summary>
        /// 停止服务
        /// </summary>
        Task StopAsync();

        /// <summary>
        /// 发送心跳
        /// </summary>
        Task SendHeartbeatAsync();

        /// <summary>
        /// 触发更新通知（用于其他服务调用）
        /// </summary>
        void TriggerUpdateAvailable(string version, string changelog);
    }
}
