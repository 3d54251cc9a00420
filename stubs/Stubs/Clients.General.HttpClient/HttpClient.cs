// Stand-in for the HTTP client library Clients.General.HttpClient: sends with System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models;
using Clients.General.HttpClient.Models.Configurations;
using Newtonsoft.Json;

namespace Clients.General.HttpClient.Interfaces
{
    public interface IGenericHttpClient
    {
        delegate IGenericHttpClient Factory(HttpClientOptions options);

        Task<HttpResponse<T>> ExecuteAsync<T>(Action<HttpRequestOptions> configure, CancellationToken cancellationToken = default);
    }

    public interface IGenericHttpClientFactory
    {
        IGenericHttpClient Create(HttpClientOptions options);
    }

    public interface ISerializeService
    {
        string Serialize(object value);
        T? Deserialize<T>(string json);
    }
}

namespace Clients.General.HttpClient.Models
{
    public enum ContentType { None, Json }

    public class HttpRequestOptions
    {
        public object? Body { get; set; }
        public ContentType ContentType { get; set; }
        public HttpMethod Method { get; set; } = HttpMethod.Get;
        public string Path { get; set; } = "";
        public Dictionary<string, object> Headers { get; set; } = new();
    }

    public class HttpResponse<T>
    {
        public bool IsSuccess { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public T? Body { get; set; }
        public string? BodyRaw { get; set; }
        public Exception? Exception { get; set; }
    }
}

namespace Clients.General.HttpClient.Models.Configurations
{
    public class HttpClientOptions
    {
        public string BaseUrl { get; set; } = "";
        public TimeSpan Timeout { get; set; }
    }

    public class JsonConvertOptions
    {
        public Formatting Formatting { get; set; }
        public NullValueHandling NullValueHandling { get; set; }
    }
}

namespace Clients.General.HttpClient.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Blank text gives the default value.
        /// </summary>
        public static T? ConvertTo<T>(this string? json) => string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json!);
    }
}

namespace Clients.General.HttpClient
{
    public class SerializeService(JsonConvertOptions jsonConvertOptions) : ISerializeService
    {
        private readonly JsonSerializerSettings _settings = new() { Formatting = jsonConvertOptions.Formatting, NullValueHandling = jsonConvertOptions.NullValueHandling };

        public string Serialize(object value) => JsonConvert.SerializeObject(value, _settings);

        public T? Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, _settings);
    }

    /// <summary>
    /// Sends each request through the given handler. A non-success status gives IsSuccess false with
    /// the raw body and an exception; a failed send gives only the exception.
    /// </summary>
    public class GenericHttpClient(HttpClientOptions options, ISerializeService serializeService, HttpMessageHandler handler) : IGenericHttpClient
    {
        private readonly System.Net.Http.HttpClient _client = new(handler) { Timeout = options.Timeout };

        public async Task<HttpResponse<T>> ExecuteAsync<T>(Action<HttpRequestOptions> configure, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestOptions();
            configure(request);
            var response = new HttpResponse<T>();
            try
            {
                var message = new HttpRequestMessage(request.Method, new Uri(new Uri(options.BaseUrl), request.Path));
                foreach (var header in request.Headers)
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value?.ToString());
                }

                if (request.ContentType == ContentType.Json)
                {
                    message.Content = new StringContent(serializeService.Serialize(request.Body!), Encoding.UTF8, "application/json");
                }

                using var answer = await _client.SendAsync(message, cancellationToken);
                response.StatusCode = answer.StatusCode;
                response.IsSuccess = answer.IsSuccessStatusCode;
                response.BodyRaw = await answer.Content.ReadAsStringAsync();
                if (!response.IsSuccess)
                {
                    response.Exception = new HttpRequestException($"{(int)answer.StatusCode} {answer.StatusCode}: {response.BodyRaw}");
                }
                else
                {
                    response.Body = typeof(T) == typeof(string) ? (T)(object)response.BodyRaw : serializeService.Deserialize<T>(response.BodyRaw);
                }
            }
            catch (Exception e)
            {
                response.Exception = e;
            }

            return response;
        }
    }
}
