/*
 * Stores a remembered email and password as JSON in credentials.dat under the app data folder,
 * encrypted with DPAPI for the current Windows user. Saving without remember-me deletes the file
 * instead. Reading decrypts and parses the file; any failure there, such as a file from another
 * account, is logged and treated as no saved credentials.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Serilog;

namespace PelveTor.Services
{
    /// <summary>
    /// 用 DPAPI（当前用户范围）加密保存登录凭据
    /// </summary>
    public class SecureStorageService : ISecureStorageService
    {
        private readonly ILogger _logger = Log.ForContext<SecureStorageService>();

        private static string CredentialsPath => Path.Combine(ConfigService.AppDataFolder, "credentials.dat");

        private class Credentials
        {
            public string Email { get; set; } = string.Empty;
            public string Password { get; set; } = string.Empty;
        }

        public void SaveCredentials(string email, string password, bool rememberMe)
        {
            if (!rememberMe)
            {
                ClearCredentials();
                return;
            }
            var plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Credentials { Email = email, Password = password }));
            Directory.CreateDirectory(ConfigService.AppDataFolder);
            // Each save overwrites any earlier file in full.
            File.WriteAllBytes(CredentialsPath, ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser));
        }

        public (string Email, string Password)? GetCredentials()
        {
            if (!File.Exists(CredentialsPath))
                return null;
            try
            {
                var plain = ProtectedData.Unprotect(File.ReadAllBytes(CredentialsPath), null, DataProtectionScope.CurrentUser);
                var credentials = JsonConvert.DeserializeObject<Credentials>(Encoding.UTF8.GetString(plain));
                // A JSON null gives null rather than an empty pair.
                return credentials == null ? null : (credentials.Email, credentials.Password);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "读取保存的凭据失败");
                return null;
            }
        }

        public void ClearCredentials()
        {
            if (File.Exists(CredentialsPath))
                File.Delete(CredentialsPath);
        }

        /// <summary>
        /// Decrypts the file to check it, so a file that cannot be read counts as absent.
        /// </summary>
        public bool HasSavedCredentials() => GetCredentials() != null;
    }
}
