/*
 * Wallpaper catalogue entries, one page of a catalogue query with its total count, and the locally
 * saved choice of which downloaded file is shown and how it is aligned.
 */
using System.Collections.Generic;

namespace PelveTor.Models
{
    public class Wallpaper
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Resolution { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        /// <summary>
        /// May be absolute or relative to the server; WallpaperService prefixes a relative path
        /// with the server URL before downloading.
        /// </summary>
        public string FileUrl { get; set; } = string.Empty;
        public int Price { get; set; }
    }

    public class WallpaperResponse
    {
        public List<Wallpaper> Wallpapers { get; set; } = new();
        public int Total { get; set; }
    }

    public class WallpaperSettings
    {
        public string? CurrentWallpaperId { get; set; }
        public string? WallpaperPath { get; set; }
        public WallpaperAlignment Alignment { get; set; } = WallpaperAlignment.Fill;
    }
}
