using System.Diagnostics;

namespace PelveTor.Services
{
    /// <summary>
    /// 单实例服务接口
    /// 用于防止应用程序多开
    /// </summary>
    public interface ISingleInstanceService
    {
        /// <summary>
        /// 检查是否已有实例在运行
        /// </summary>
        /// <returns>是否已有实例运行</returns>
        bool IsAlreadyRunning();

        /// <summary>
        /// 激活已存在的实例
        /// </summary>
        void ActivateExistingInstance();

        /// <summary>
        /// 强制关闭已存在的实例
        /// </summary>
        void CloseExistingInstance();

        /// <summary>
        /// 获取已存在的进程
        /// </summary>
        /// <returns>已存在的进程，如果没有则返回null</returns>
        Process? GetExistingProcess();
    }
}
