/*
 * Wraps one HttpClient for every call to the server's REST API. Endpoints are joined onto a base
 * URL taken from the config, bodies are sent as JSON, and replies are read as JSON into the
 * requested type. After login, a bearer token goes on the client's default headers, so it travels
 * with every later request, including those from callers that take the client through
 * GetHttpClient. A non-success reply becomes an HttpRequestException carrying the server's
 * message, except in the delete and health helpers, which return false instead. Avatar uploads
 * write the file in chunks so progress can be reported.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace PelveTor.Services
{
    public class ApiService : IApiService
    {
        /// <summary>
        /// One client lives as long as the service; a request that runs past 30 seconds is
        /// cancelled and surfaces as an exception.
        /// </summary>
        private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
        private readonly ILogger _logger = Log.ForContext<ApiService>();
        /// <summary>
        /// Kept without a trailing slash so that Url adds exactly one.
        /// </summary>
        private string _baseUrl = string.Empty;

        public ApiService(IConfigService configService)
        {
            SetBaseUrl(configService.ApiBaseUrl);
        }

        /// <summary>
        /// An empty token removes the Authorization header, which is how logout clears it. Either
        /// way, the change affects every request sent after this call.
        /// </summary>
        public void SetToken(string token)
        {
            _httpClient.DefaultRequestHeaders.Authorization =
                string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
        }

        public void SetBaseUrl(string baseUrl) => _baseUrl = baseUrl.TrimEnd('/');

        public string GetBaseUrl() => _baseUrl;

        public HttpClient GetHttpClient() => _httpClient;

        public Task<T> GetAsync<T>(string endpoint) where T : class =>
            SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, Url(endpoint)));

        public Task<T> PostAsync<T>(string endpoint, object data) where T : class =>
            SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, Url(endpoint)) { Content = Json(data) });

        public Task<T> PutAsync<T>(string endpoint, object data) where T : class =>
            SendAsync<T>(new HttpRequestMessage(HttpMethod.Put, Url(endpoint)) { Content = Json(data) });

        /// <summary>
        /// Only HttpRequestException is turned into an error message; timeouts and JSON parse
        /// errors still propagate to the caller.
        /// </summary>
        public async Task<(T? Result, string? ErrorMessage)> PutWithErrorAsync<T>(string endpoint, object data) where T : class
        {
            try
            {
                return (await PutAsync<T>(endpoint, data), null);
            }
            catch (HttpRequestException ex)
            {
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Any exception is logged and reported as false, and the response body is ignored.
        /// </summary>
        public async Task<bool> DeleteAsync(string endpoint)
        {
            try
            {
                using var response = await _httpClient.DeleteAsync(Url(endpoint));
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "DELETE {Endpoint} 失败", endpoint);
                return false;
            }
        }

        /// <summary>
        /// Checks {base}/health for reachability; an exception and a non-success status both give
        /// false, without logging.
        /// </summary>
        public async Task<bool> CheckHealthAsync()
        {
            try
            {
                using var response = await _httpClient.GetAsync(Url("health"));
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The whole file is read into memory first. The MIME type comes from the extension, and
        /// any extension not listed is sent as image/png.
        /// </summary>
        public async Task<T?> UploadAvatarAsync<T>(string filePath, IProgress<double>? progress = null, CancellationToken cancellationToken = default) where T : class
        {
            var bytes = File.ReadAllBytes(filePath);
            var file = new ProgressContent(bytes, progress);
            file.Headers.ContentType = new MediaTypeHeaderValue(
                Path.GetExtension(filePath).ToLowerInvariant() switch
                {
                    ".jpg" or ".jpeg" => "image/jpeg",
                    ".webp" => "image/webp",
                    _ => "image/png"
                });
            // Sent as the multipart field avatar, under the original file name.
            var form = new MultipartFormDataContent { { file, "avatar", Path.GetFileName(filePath) } };
            return await SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, Url("users/avatar/upload")) { Content = form }, cancellationToken);
        }

        /// <summary>
        /// Leading slashes are stripped, so both /users and users give {base}/users.
        /// </summary>
        private string Url(string endpoint) => $"{_baseUrl}/{endpoint.TrimStart('/')}";

        private static StringContent Json(object data) =>
            new(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

        /// <summary>
        /// 失败时抛出带服务器消息的 HttpRequestException
        /// </summary>
        private async Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken cancellationToken = default) where T : class
        {
            // The request and the response are both disposed once the body has been read, on the
            // error path too.
            using (request)
            using (var response = await _httpClient.SendAsync(request, cancellationToken))
            {
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    string? message = null;
                    // The body may not be JSON. In that case no message is taken, and the status
                    // code is used instead, e.g. 服务器错误 (502).
                    try { message = (string?)JObject.Parse(body)["message"]; } catch (JsonException) { }
                    _logger.Warning("{Method} {Url} 失败: {Status} {Message}", request.Method, request.RequestUri, (int)response.StatusCode, message);
                    throw new HttpRequestException(message ?? $"服务器错误 ({(int)response.StatusCode})");
                }
                return JsonConvert.DeserializeObject<T>(body)!;
            }
        }

        /// <summary>
        /// 分块写出文件内容并报告上传进度（0-100）
        /// </summary>
        private class ProgressContent : HttpContent
        {
            private readonly byte[] _bytes;
            private readonly IProgress<double>? _progress;

            public ProgressContent(byte[] bytes, IProgress<double>? progress)
            {
                _bytes = bytes;
                _progress = progress;
            }

            /// <summary>
            /// Writes 16 KB at a time and reports the percentage after each chunk. For example, a
            /// 40,000-byte file reports 40.96, 81.92 and 100; an empty file reports nothing.
            /// </summary>
            protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext? context)
            {
                const int chunk = 16 * 1024;
                for (var offset = 0; offset < _bytes.Length; offset += chunk)
                {
                    await stream.WriteAsync(_bytes, offset, Math.Min(chunk, _bytes.Length - offset));
                    _progress?.Report(Math.Min(offset + chunk, _bytes.Length) * 100.0 / _bytes.Length);
                }
            }

            /// <summary>
            /// A known length lets the client send a Content-Length header instead of chunked
            /// transfer.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = _bytes.Length;
                return true;
            }
        }
    }
}
