/*
 * User settings stored as JSON; these defaults fill any property missing from the saved file and
 * every freshly created config.
 */
namespace PelveTor.Models
{
    public class AppConfig
    {
        public string Version { get; set; } = "1.0.0.0";
        public string ServerUrl { get; set; } = "http://localhost:3000";
        public bool EnableTrayIcon { get; set; } = true;
        public bool MinimizeToTray { get; set; } = true;
        public bool CloseToTray { get; set; }
        public bool ShowMinimizeNotification { get; set; } = true;
    }
}
