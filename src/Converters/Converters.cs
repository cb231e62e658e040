/*
 * Value converters for XAML bindings: boolean negation, a non-empty text check, and brushes for
 * status and password strength. There is also a border thickness that marks the selected item, and
 * an image loader that turns a string into a bitmap from app assets, an HTTP(S) download or a
 * local file.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Serilog;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelveTor.Converters;

public class NotConverter() : FuncValueConverter<bool, bool>(value => !value);

public class StringNotNullOrEmptyConverter() : FuncValueConverter<string?, bool>(value => !string.IsNullOrEmpty(value));

/// <summary>
/// 成功为绿色，失败为红色
/// </summary>
public class BoolToColorConverter() : FuncValueConverter<bool, IBrush>(success =>
    new SolidColorBrush(Color.Parse(success ? "#10B981" : "#EF4444")));

/// <summary>
/// 密码强度 0-5 对应红、橙、黄、绿
/// </summary>
public class PasswordStrengthConverter() : FuncValueConverter<int, IBrush>(strength =>
    new SolidColorBrush(Color.Parse(strength switch
    {
        <= 1 => "#EF4444",
        2 => "#F59E0B",
        3 => "#EAB308",
        _ => "#10B981"
    })));

/// <summary>
/// 值等于参数时给出加粗的边框
/// </summary>
public class EqualsToThicknessConverter : IValueConverter
{
    /// <summary>
    /// Uses object.Equals, so the value and the parameter must have the same type as well as the
    /// same value. For example, an int 2 compared with a string "2" gives a thickness of 0.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        new Thickness(Equals(value, parameter) ? 4 : 0);

    /// <summary>
    /// Converting back is not supported, so bind this converter one way only.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// "Assets/…" 取自程序资源，http(s) 地址从服务器下载，其余当作本地文件；加载不了时为 null
/// </summary>
public class StringToImageConverter() : FuncValueConverter<string?, Bitmap?>(Load)
{
    /// <summary>
    /// One client is shared by every conversion, and each download is cut off after 10 seconds.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// The order matters: URLs are checked first, then the Assets/ prefix, then the file system.
    /// Any exception, including a timeout or undecodable data, is logged and returns null, so the
    /// binding shows no image.
    /// </summary>
    private static Bitmap? Load(string? path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        try
        {
            // Convert is synchronous, so the download runs on the thread pool and the converter
            // blocks until it has the bytes.
            if (path!.StartsWith("http://") || path.StartsWith("https://"))
                return new Bitmap(new MemoryStream(Task.Run(() => Http.GetByteArrayAsync(path)).Result));
            if (path.StartsWith("Assets/"))
                return new Bitmap(AssetLoader.Open(new Uri("avares://PelveTor/" + path)));
            // A missing local file returns null without throwing, so it is not logged.
            return File.Exists(path) ? new Bitmap(path) : null;
        }
        catch (Exception ex)
        {
            Log.ForContext<StringToImageConverter>().Warning(ex, "图片加载失败: {Path}", path);
            return null;
        }
    }
}
