using System;
using System.Threading.Tasks;

namespace PelveTor.Services
{
    /// <summary>
    /// 更新服务接口
    /// </summary>
    public interface IUpdateService
    {
        /// <summary>
        /// 检查更新
        /// </summary>
        /// <returns>更新信息</returns>
        Task<UpdateInfo?> CheckForUpdatesAsync();

        /// <summary>
        /// 下载更新
        /// </summary>
        /// <param name="updateInfo">更新信息</param>
        /// <param name="progress">下载进度回调</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>下载是否成功</returns>
        Task<bool> DownloadUpdateAsync(UpdateInfo updateInfo, IProgress<double> progress, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// 安装更新
        /// </summary>
        /// <param name="updatePath">更新文件路径</param>
        void ApplyUpdate(string updatePath);

        /// <summary>
        /// 获取当前版本
        /// </summary>
        string GetCurrentVersion();

        /// <summary>
        /// 检查版本是否兼容
        /// </summary>
        bool IsVersionCompatible(string version);
    }
}
