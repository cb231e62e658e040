/*
 * Declares the authentication contract: login, registration, logout, password changes and coin
 * refresh. CurrentUser and IsAuthenticated form the session state, and UserChanged carries a
 * possibly null User.
 */
using PelveTor.Models;
using System;
using System.Threading.Tasks;

namespace PelveTor.Services
{
    public interface IAuthService
    {
        User? CurrentUser { get; }
        bool IsAuthenticated { get; }
        /// <summary>
        /// Returns a nullable LoginResponse rather than a plain success flag.
        /// </summary>
        Task<LoginResponse?> LoginAsync(string email, string password);
        Task<bool> RegisterAsync(string username, string email, string password);
        Task<bool> LogoutAsync();
        Task<bool> ChangePasswordAsync(string currentPassword, string newPassword);
        /// <summary>
        /// Same inputs as ChangePasswordAsync, but also returns a message alongside the result.
        /// </summary>
        Task<(bool Success, string Message)> ChangePasswordWithMessageAsync(string currentPassword, string newPassword);
        Task<bool> RefreshUserCoinsAsync();
        void UpdateUser(User user);
        event EventHandler<User?> UserChanged;
    }
}
