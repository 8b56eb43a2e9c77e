using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace ElnoNo.Client
{
    /// <summary>
    /// Provides a default implementation of an Api client (both synchronous and asynchronous implementations),
    /// encapsulating general REST accessor use cases.
    /// </summary>
    public partial class ApiClient : ISynchronousClient, IAsynchronousClient
    {
        private readonly String _baseUrl;

        /// <summary>
        /// The serializer settings of request bodies and responses.
        /// </summary>
        public JsonSerializerSettings SerializerSettings { get; set; } = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiClient" />, defaulting to the global configurations' base url.
        /// </summary>
        public ApiClient()
        {
            _baseUrl = GlobalConfiguration.Instance.BasePath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiClient" />
        /// </summary>
        /// <param name="basePath">The target service's base path in URL format.</param>
        public ApiClient(String basePath)
        {
            if (string.IsNullOrEmpty(basePath))
                throw new ArgumentException("basePath cannot be empty");

            _baseUrl = basePath;
        }

        private static Method ToMethod(HttpMethod method)
        {
            switch (method)
            {
                case HttpMethod.Get: return Method.GET;
                case HttpMethod.Post: return Method.POST;
                case HttpMethod.Put: return Method.PUT;
                case HttpMethod.Delete: return Method.DELETE;
                case HttpMethod.Patch: return Method.PATCH;
                case HttpMethod.Head: return Method.HEAD;
                case HttpMethod.Options: return Method.OPTIONS;
                default: throw new ArgumentOutOfRangeException(nameof(method), method, null);
            }
        }

        private RestRequest NewRequest(HttpMethod method, String path, RequestOptions options, IReadableConfiguration configuration)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (options == null) throw new ArgumentNullException("options");
            if (configuration == null) throw new ArgumentNullException("configuration");

            var request = new RestRequest(path, ToMethod(method));

            foreach (var pathParam in options.PathParameters)
                request.AddParameter(pathParam.Key, pathParam.Value, ParameterType.UrlSegment);

            foreach (var queryParam in options.QueryParameters)
                foreach (var value in queryParam.Value)
                    request.AddQueryParameter(queryParam.Key, value);

            foreach (var headerParam in configuration.DefaultHeaders)
                request.AddHeader(headerParam.Key, headerParam.Value);

            string contentType = "application/json";
            foreach (var headerParam in options.HeaderParameters)
            {
                foreach (var value in headerParam.Value)
                {
                    if (string.Equals(headerParam.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        contentType = value;
                    else
                        request.AddHeader(headerParam.Key, value);
                }
            }

            if (options.Data != null)
            {
                var body = options.Data is string s && !ClientUtils.IsJsonMime(contentType)
                    ? s
                    : JsonConvert.SerializeObject(options.Data, SerializerSettings);
                request.AddParameter(contentType, body, ParameterType.RequestBody);
            }

            return request;
        }

        private RestClient NewClient(IReadableConfiguration configuration)
        {
            var baseUrl = configuration.BasePath ?? _baseUrl;
            var client = new RestClient(baseUrl)
            {
                Timeout = configuration.Timeout,
                UserAgent = configuration.UserAgent,
            };
            if (configuration.Proxy != null)
                client.Proxy = configuration.Proxy;
            if (configuration.ClientCertificates != null)
                client.ClientCertificates = configuration.ClientCertificates;
            return client;
        }

        private ApiResponse<T> ToApiResponse<T>(IRestResponse response)
        {
            var headers = new Multimap<string, string>(StringComparer.OrdinalIgnoreCase);
            if (response.Headers != null)
            {
                foreach (var header in response.Headers)
                    headers.Add(header.Name, header.Value?.ToString());
            }

            T data = default(T);
            var status = (int)response.StatusCode;
            if (status >= 200 && status < 300 && !string.IsNullOrEmpty(response.Content))
                data = Deserialize<T>(response);

            var result = new ApiResponse<T>(response.StatusCode, headers, data, response.Content)
            {
                ErrorText = status >= 200 && status < 300 ? response.ErrorMessage : (response.ErrorMessage ?? response.Content),
                Cookies = new List<Cookie>()
            };

            if (response.Cookies != null)
            {
                foreach (var restResponseCookie in response.Cookies)
                {
                    result.Cookies.Add(new Cookie(restResponseCookie.Name, restResponseCookie.Value, restResponseCookie.Path, restResponseCookie.Domain));
                }
            }
            return result;
        }

        private T Deserialize<T>(IRestResponse response)
        {
            var type = typeof(T);
            if (type == typeof(byte[]))
                return (T)(object)response.RawBytes;
            if (type == typeof(Stream) || type == typeof(FileStream))
                return (T)(object)new MemoryStream(response.RawBytes);
            if (type == typeof(string) && !ClientUtils.IsJsonMime(response.ContentType))
                return (T)(object)response.Content;
            if (type == typeof(object) && !ClientUtils.IsJsonMime(response.ContentType))
                return (T)(object)response.Content;
            return JsonConvert.DeserializeObject<T>(response.Content, SerializerSettings);
        }

        private ApiResponse<T> Exec<T>(HttpMethod method, String path, RequestOptions options, IReadableConfiguration configuration)
        {
            var config = configuration ?? GlobalConfiguration.Instance;
            var response = NewClient(config).Execute(NewRequest(method, path, options, config));
            return ToApiResponse<T>(response);
        }

        private async Task<ApiResponse<T>> ExecAsync<T>(HttpMethod method, String path, RequestOptions options, IReadableConfiguration configuration, CancellationToken cancellationToken)
        {
            var config = configuration ?? GlobalConfiguration.Instance;
            var response = await NewClient(config).ExecuteAsync(NewRequest(method, path, options, config), cancellationToken).ConfigureAwait(false);
            return ToApiResponse<T>(response);
        }

        /// <inheritdoc />
        public ApiResponse<T> Get<T>(String path, RequestOptions options, IReadableConfiguration configuration = null) => Exec<T>(HttpMethod.Get, path, options, configuration);
        /// <inheritdoc />
        public ApiResponse<T> Post<T>(String path, RequestOptions options, IReadableConfiguration configuration = null) => Exec<T>(HttpMethod.Post, path, options, configuration);
        /// <inheritdoc />
        public ApiResponse<T> Put<T>(String path, RequestOptions options, IReadableConfiguration configuration = null) => Exec<T>(HttpMethod.Put, path, options, configuration);
        /// <inheritdoc />
        public ApiResponse<T> Delete<T>(String path, RequestOptions options, IReadableConfiguration configuration = null) => Exec<T>(HttpMethod.Delete, path, options, configuration);
        /// <inheritdoc />
        public ApiResponse<T> Patch<T>(String path, RequestOptions options, IReadableConfiguration configuration = null) => Exec<T>(HttpMethod.Patch, path, options, configuration);

        /// <inheritdoc />
        public Task<ApiResponse<T>> GetAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken)) => ExecAsync<T>(HttpMethod.Get, path, options, configuration, cancellationToken);
        /// <inheritdoc />
        public Task<ApiResponse<T>> PostAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken)) => ExecAsync<T>(HttpMethod.Post, path, options, configuration, cancellationToken);
        /// <inheritdoc />
        public Task<ApiResponse<T>> PutAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken)) => ExecAsync<T>(HttpMethod.Put, path, options, configuration, cancellationToken);
        /// <inheritdoc />
        public Task<ApiResponse<T>> DeleteAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken)) => ExecAsync<T>(HttpMethod.Delete, path, options, configuration, cancellationToken);
        /// <inheritdoc />
        public Task<ApiResponse<T>> PatchAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken)) => ExecAsync<T>(HttpMethod.Patch, path, options, configuration, cancellationToken);
    }
}
