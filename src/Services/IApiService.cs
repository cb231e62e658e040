/*
 * Declares a typed HTTP API abstraction. A token and a base URL are held through setters. It
 * offers generic GET, POST and PUT calls limited to reference types, a DELETE that reports only
 * success, a health check, and an avatar upload with progress and cancellation.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelveTor.Services
{
    public interface IApiService
    {
        void SetToken(string token);
        void SetBaseUrl(string baseUrl);
        
        /// <summary>
        /// 获取基础URL
        /// </summary>
        string GetBaseUrl();
        
        /// <summary>
        /// Exposes the HttpClient itself, so callers can bypass the typed helpers.
        /// </summary>
        HttpClient GetHttpClient();
        
        /// <summary>
        /// The class constraint allows null results, though unlike PutWithErrorAsync and
        /// UploadAvatarAsync the return type is not marked nullable.
        /// </summary>
        Task<T> GetAsync<T>(string endpoint) where T : class;
        Task<T> PostAsync<T>(string endpoint, object data) where T : class;
        Task<T> PutAsync<T>(string endpoint, object data) where T : class;
        /// <summary>
        /// PUT请求并返回详细错误信息
        /// </summary>
        Task<(T? Result, string? ErrorMessage)> PutWithErrorAsync<T>(string endpoint, object data) where T : class;
        /// <summary>
        /// Returns only a bool, so the caller gets no response body or error text.
        /// </summary>
        Task<bool> DeleteAsync(string endpoint);
        
        /// <summary>
        /// 健康检查 - 检查服务器是否在线
        /// </summary>
        Task<bool> CheckHealthAsync();

        /// <summary>
        /// 上传头像文件
        /// </summary>
        Task<T?> UploadAvatarAsync<T>(string filePath, IProgress<double>? progress = null, CancellationToken cancellationToken = default) where T : class;
    }
}
