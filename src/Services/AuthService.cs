/*
 * Keeps the signed-in user and the API token in step. Login posts the credentials, stores the
 * returned token on the shared ApiService and publishes the user; logout clears both. UserChanged
 * fires whenever the current user changes, with null after logout. Password change and coin
 * refresh go through the same ApiService, and registering does not sign the user in.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelveTor.Models;
using Serilog;

namespace PelveTor.Services
{
    public class AuthService : IAuthService
    {
        private readonly IApiService _apiService;
        private readonly ILogger _logger = Log.ForContext<AuthService>();

        public AuthService(IApiService apiService)
        {
            _apiService = apiService;
        }

        public User? CurrentUser { get; private set; }
        public bool IsAuthenticated => CurrentUser != null;
        public event EventHandler<User?>? UserChanged;

        /// <summary>
        /// 登录失败时抛出带服务器消息的异常
        /// </summary>
        public async Task<LoginResponse?> LoginAsync(string email, string password)
        {
            // Failures are thrown here, before the token or the user changes, so a failed login
            // leaves the previous state as it was.
            var response = await _apiService.PostAsync<LoginResponse>("auth/login", new { email, password });
            _apiService.SetToken(response.Token);
            _logger.Information("用户已登录: {Email}", email);
            UpdateUser(response.User);
            return response;
        }

        /// <summary>
        /// 注册失败时抛出带服务器消息的异常
        /// </summary>
        public async Task<bool> RegisterAsync(string username, string email, string password)
        {
            // The reply is parsed but not used; true only means that no exception was thrown.
            await _apiService.PostAsync<JObject>("auth/register", new { username, email, password });
            _logger.Information("用户已注册: {Email}", email);
            return true;
        }

        /// <summary>
        /// Runs synchronously, and clears the token first so that no later request carries it.
        /// </summary>
        public Task<bool> LogoutAsync()
        {
            _apiService.SetToken(string.Empty);
            CurrentUser = null;
            UserChanged?.Invoke(this, null);
            return Task.FromResult(true);
        }

        public async Task<bool> ChangePasswordAsync(string currentPassword, string newPassword) =>
            (await ChangePasswordWithMessageAsync(currentPassword, newPassword)).Success;

        public async Task<(bool Success, string Message)> ChangePasswordWithMessageAsync(string currentPassword, string newPassword)
        {
            // Server errors come back as a message rather than an exception. The fallback texts
            // are used when the server sends no message.
            var (result, error) = await _apiService.PutWithErrorAsync<JObject>("auth/password", new { currentPassword, newPassword });
            if (result == null)
                return (false, error ?? "修改密码失败");
            return (true, (string?)result["message"] ?? "密码修改成功");
        }

        /// <summary>
        /// Only the coin count is copied onto the existing user object, so subscribers receive the
        /// same instance with a new balance. Without a current user, nothing is requested.
        /// </summary>
        public async Task<bool> RefreshUserCoinsAsync()
        {
            if (CurrentUser == null)
                return false;
            try
            {
                var user = await _apiService.GetAsync<User>("auth/me");
                CurrentUser.Coins = user.Coins;
                UserChanged?.Invoke(this, CurrentUser);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "刷新金币失败");
                return false;
            }
        }

        public void UpdateUser(User user)
        {
            CurrentUser = user;
            UserChanged?.Invoke(this, user);
        }
    }
}
