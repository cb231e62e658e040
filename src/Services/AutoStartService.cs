/*
 * Manages a per-user Windows Run registry value named PelveTor that starts this program at
 * sign-in. The value holds the quoted assembly path. Initialize, called once at startup, rewrites
 * an existing entry that points to another path, so a moved program still starts; it never creates
 * a new one.
 */
using Microsoft.Win32;
using Serilog;

namespace PelveTor.Services
{
    /// <summary>
    /// 开机自启动：HKCU\Software\Microsoft\Windows\CurrentVersion\Run 下的程序项
    /// </summary>
    public class AutoStartService : IAutoStartService
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string AppName = "PelveTor";
        private readonly ILogger _logger = Log.ForContext<AutoStartService>();

        /// <summary>
        /// Quoted so that a path containing spaces stays one argument.
        /// </summary>
        private static string ExecutableCommand => $"\"{typeof(AutoStartService).Assembly.Location}\"";

        public void SetAutoStart(bool enabled)
        {
            using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
            if (enabled)
                key.SetValue(AppName, ExecutableCommand);
            else
                key.DeleteValue(AppName, false);
            _logger.Information("开机自启动: {Enabled}", enabled);
        }

        public bool GetAutoStart()
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
            return key?.GetValue(AppName) != null;
        }

        /// <summary>
        /// 已有的自启动项指向当前运行的程序
        /// </summary>
        public void Initialize()
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true);
            if (key?.GetValue(AppName) is string command && command != ExecutableCommand)
            {
                key.SetValue(AppName, ExecutableCommand);
                _logger.Information("自启动项已更新为 {Command}", ExecutableCommand);
            }
        }
    }
}
