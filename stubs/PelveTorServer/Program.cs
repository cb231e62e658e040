// Stand-in for the PelveTor server (the real one can't be had here): a small in-memory ASP.NET Core
// service with only the routes the desktop client calls. Listens on 127.0.0.1:3000 unless --urls says
// otherwise; --latest-version sets the version that the update check offers.
using System.Collections.Concurrent;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:3000");
var app = builder.Build();

var latestVersion = Version.Parse(app.Configuration["latest-version"] ?? "1.0.0.0");
var users = new ConcurrentDictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
var tokens = new ConcurrentDictionary<string, Account>();
var uploads = new ConcurrentDictionary<string, (byte[] Bytes, string ContentType)>();
var wallpapers = new[]
{
    new WallpaperInfo("aurora", "极光", "320x180", "自然", "/files/wallpapers/aurora.png", 0),
    new WallpaperInfo("sunset", "日落", "320x180", "风景", "/files/wallpapers/sunset.png", 0),
    new WallpaperInfo("forest", "森林", "320x180", "自然", "/files/wallpapers/forest.png", 0),
};

IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";
Account? Authorize(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.TryGetValue(header["Bearer ".Length..], out var account) ? account : null;
}

app.MapGet("/api/health", () => Results.Ok(new { status = "ok" }));

app.MapPost("/api/auth/register", (RegisterRequest body) =>
{
    if (string.IsNullOrWhiteSpace(body.Username) || string.IsNullOrWhiteSpace(body.Email) || (body.Password?.Length ?? 0) < 8)
        return Error(400, "用户名、邮箱和至少8位的密码都是必填的");
    var account = new Account(Guid.NewGuid().ToString("N"), body.Username!, body.Email!, body.Password!);
    return users.TryAdd(account.Email, account)
        ? Results.Json(new { message = "注册成功", user = account.ToUser() }, statusCode: 201)
        : Error(409, "该邮箱已被注册");
});

app.MapPost("/api/auth/login", (LoginRequest body) =>
{
    if (body.Email == null || !users.TryGetValue(body.Email, out var account) || account.Password != body.Password)
        return Error(401, "邮箱或密码错误");
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = account;
    return Results.Ok(new { token, user = account.ToUser() });
});

app.MapGet("/api/auth/me", (HttpRequest request) =>
    Authorize(request) is { } account ? Results.Ok(account.ToUser()) : Error(401, "未登录或登录已过期"));

app.MapPut("/api/auth/password", (HttpRequest request, PasswordRequest body) =>
{
    if (Authorize(request) is not { } account)
        return Error(401, "未登录或登录已过期");
    if (account.Password != body.CurrentPassword)
        return Error(400, "当前密码错误");
    if ((body.NewPassword?.Length ?? 0) < 8)
        return Error(400, "新密码至少需要8位");
    account.Password = body.NewPassword!;
    return Results.Ok(new { message = "密码修改成功" });
});

app.MapPut("/api/users/avatar", (HttpRequest request, AvatarRequest body) =>
{
    if (Authorize(request) is not { } account)
        return Error(401, "未登录或登录已过期");
    if (body.Avatar is not ("Assets/default.png" or "Assets/man.png" or "Assets/girl.png"))
        return Error(400, "无效的预设头像");
    account.Avatar = body.Avatar;
    return Results.Ok(account.ToUser());
});

app.MapPost("/api/users/avatar/upload", async (HttpRequest request) =>
{
    if (Authorize(request) is not { } account)
        return Error(401, "未登录或登录已过期");
    var file = (await request.ReadFormAsync()).Files["avatar"];
    if (file == null || file.Length == 0)
        return Error(400, "请选择头像文件");
    using var stream = new MemoryStream();
    await file.CopyToAsync(stream);
    var name = Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName);
    uploads[name] = (stream.ToArray(), file.ContentType);
    account.Avatar = $"{BaseUrl(request)}/uploads/{name}";
    return Results.Ok(account.ToUser());
});

app.MapGet("/uploads/{name}", (string name) =>
    uploads.TryGetValue(name, out var upload) ? Results.File(upload.Bytes, upload.ContentType) : Results.NotFound());

app.MapGet("/forgot-password", () => Results.Content(
    "<!DOCTYPE html><html lang=\"zh-CN\"><meta charset=\"utf-8\"><title>找回密码</title>" +
    "<body><h1>找回密码</h1><p>这是测试服务器：请联系管理员重置密码。</p></body></html>", "text/html; charset=utf-8"));

app.MapGet("/api/updates/check", (HttpRequest request, string? version) =>
{
    var current = Version.TryParse(version, out var parsed) ? parsed : new Version(0, 0);
    return Results.Ok(new
    {
        isAvailable = latestVersion > current,
        version = latestVersion.ToString(),
        downloadUrl = $"{BaseUrl(request)}/downloads/PelveTor-Setup-{latestVersion}.exe",
        releaseNotes = $"PelveTor {latestVersion}：修复问题并改进性能。"
    });
});

app.MapGet("/downloads/PelveTor-Setup-{version}.exe", (string version) =>
    version == latestVersion.ToString()
        ? Results.File(Enumerable.Range(0, 2 * 1024 * 1024).Select(i => (byte)i).ToArray(), "application/octet-stream")
        : Results.NotFound());

app.MapGet("/api/wallpapers", (int? page, int? limit, string? category, string? search, string? sortBy) =>
{
    var matches = wallpapers
        .Where(w => string.IsNullOrEmpty(category) || w.Category == category)
        .Where(w => string.IsNullOrEmpty(search) || w.Name.Contains(search))
        .ToList();
    int pageNumber = Math.Max(page ?? 1, 1), pageSize = Math.Max(limit ?? 12, 1);
    return Results.Ok(new
    {
        wallpapers = matches.Skip((pageNumber - 1) * pageSize).Take(pageSize),
        total = matches.Count,
        page = pageNumber,
        limit = pageSize
    });
});

app.MapGet("/files/wallpapers/{name}", (string name) =>
{
    var path = Path.Combine(AppContext.BaseDirectory, "wallpapers", Path.GetFileName(name));
    return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
});

app.Run();

record RegisterRequest(string? Username, string? Email, string? Password);
record LoginRequest(string? Email, string? Password);
record PasswordRequest(string? CurrentPassword, string? NewPassword);
record AvatarRequest(string? Avatar);
record WallpaperInfo(string Id, string Name, string Resolution, string Category, string FileUrl, int Price);

class Account(string id, string username, string email, string password)
{
    public string Email { get; } = email;
    public string Password { get; set; } = password;
    public string? Avatar { get; set; }

    public object ToUser() => new { id, username, email = Email, avatar = Avatar, coins = 100 };
}
