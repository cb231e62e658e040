namespace PelveTor.Services
{
    /// <summary>
    /// 安全凭据管理接口
    /// </summary>
    public interface ISecureStorageService
    {
        /// <summary>
        /// 保存登录凭据
        /// </summary>
        /// <param name="email">邮箱/用户名</param>
        /// <param name="password">密码</param>
        /// <param name="rememberMe">是否记住我</param>
        void SaveCredentials(string email, string password, bool rememberMe);

        /// <summary>
        /// 获取保存的凭据
        /// </summary>
        /// <returns>邮箱和密码元组，如果没有保存则返回null</returns>
        (string Email, string Password)? GetCredentials();

        /// <summary>
        /// 清除所有保存的凭据
        /// </summary>
        void ClearCredentials();

        /// <summary>
        /// 检查是否有保存的凭据
        /// </summary>
        /// <returns>是否存在保存的凭据</returns>
        bool HasSavedCredentials();
    }
}
