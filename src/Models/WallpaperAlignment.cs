using System;

namespace PelveTor.Models
{
    /// <summary>
    /// Reordering members changes their underlying integer values.
    /// </summary>
    public enum WallpaperAlignment
    {
        Center,     // 居中（保持原图比例）
        Tile,       // 平铺
        Stretch,    // 拉伸（不保持比例）
        Fit,        // 适应大小（保持比例，可能有黑边）
        Fill,       // 填充（保持比例，可能裁剪）
        Span        // 跨越多显示器
    }
}
