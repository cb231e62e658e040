/*
 * The result of an update check, and the event data sent when a new version is announced.
 */
using System;
using System.Text.Json.Serialization;

namespace PelveTor.Services
{
    public class UpdateInfo
    {
        /// <summary>
        /// These attributes apply to System.Text.Json only. The Newtonsoft serializer ignores them
        /// but matches property names case-insensitively by default.
        /// </summary>
        [JsonPropertyName("isAvailable")]
        public bool IsAvailable { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; } = string.Empty;

        [JsonPropertyName("downloadUrl")]
        public string DownloadUrl { get; set; } = string.Empty;

        [JsonPropertyName("releaseNotes")]
        public string ReleaseNotes { get; set; } = string.Empty;
    }

    public class UpdateNotificationEventArgs : EventArgs
    {
        public string Version { get; set; } = string.Empty;
        public string Changelog { get; set; } = string.Empty;
    }
}
