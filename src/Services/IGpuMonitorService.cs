using System.Threading.Tasks;
using System.Threading;

namespace PelveTor.Services
{
    /// <summary>
    /// There is no stop method; cancelling the token passed to StartMonitoringAsync ends
    /// monitoring.
    /// </summary>
    public interface IGpuMonitorService
    {
        /// <summary>
        /// 启动 GPU 监控
        /// </summary>
        Task StartMonitoringAsync(CancellationToken cancellationToken);
        
        /// <summary>
        /// 获取当前 GPU 使用率
        /// </summary>
        float GetCurrentGpuUsage();
        
        /// <summary>
        /// 设置视频质量等级
        /// </summary>
        void SetVideoQuality(int qualityLevel);
    }
}
