using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ElnoNo.Client
{
    /// <summary>
    /// API Response
    /// </summary>
    public class ApiResponse<T> : IApiResponse
    {
        #region Properties

        /// <summary>
        /// Gets or sets the status code (HTTP status code)
        /// </summary>
        /// <value>The status code.</value>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets or sets the HTTP headers
        /// </summary>
        /// <value>HTTP headers</value>
        public Multimap<string, string> Headers { get; }

        /// <summary>
        /// Gets or sets the data (parsed HTTP body)
        /// </summary>
        /// <value>The data.</value>
        public T Data { get; }

        /// <summary>
        /// Gets or sets any error text defined by the calling client.
        /// </summary>
        public string? ErrorText { get; set; }

        /// <summary>
        /// Gets or sets any cookies passed along on the response.
        /// </summary>
        public List<Cookie>? Cookies { get; set; }

        /// <summary>
        /// The data type of <see cref="Content"/>
        /// </summary>
        public Type ResponseType
        {
            // ResponseType is the declared type parameter, not the runtime type of Data. For
            // ApiResponse<object> it is always object, even when Data holds a list.
            get { return typeof(T); }
        }

        /// <summary>
        /// The data contained in this response
        /// </summary>
        public object Content
        {
            // Content returns Data boxed as object, so a value-type T such as int yields a boxed
            // copy. A response built without data gives null here for reference types.
            get { return Data; }
        }

        /// <summary>
        /// Gets the content that was read from the API response. This may be null, if the return type is based on a stream-type.
        /// </summary>
        public string? RawContent { get; }

        /// <summary>
        /// Gets the content type of the response, determined by the IAsynchronousClient instance.
        /// </summary>
        public string? ContentType { get; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiResponse{T}" /> class.
        /// </summary>
        /// <param name="statusCode">HTTP status code.</param>
        /// <param name="headers">HTTP headers.</param>
        /// <param name="data">Data (parsed HTTP body)</param>
        /// <param name="rawContent">Raw content of the HTTP body</param>
        public ApiResponse(HttpStatusCode statusCode, Multimap<string, string> headers, T data, string? rawContent = null)
            : this(statusCode, headers)
        {
            Data = data;
            RawContent = rawContent;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ApiResponse{T}" /> class.
        /// </summary>
        /// <param name="statusCode">HTTP status code.</param>
        /// <param name="headers">HTTP headers.</param>
        public ApiResponse(HttpStatusCode statusCode, Multimap<string, string> headers)
        {
            // The headers instance is stored as passed, without a copy, so later changes by the
            // caller show through this response. ContentType is never set by either constructor
            // and stays null.
            Headers = headers;
            StatusCode = statusCode;
        }
        #endregion Constructors

        #region Explicit operators
        /// <summary>
        /// Explict conversion of ApiResponse of this type to the non-generic type.
        /// </summary>
        /// <param name="response">The ApiResponse instance to convert.</param>
        /// <returns>ApiResponse(type)</returns>
        public static explicit operator ApiResponse<object>(ApiResponse<T> response)
        {
            // Only status code and headers carry over, so the converted response has null Data,
            // ErrorText, Cookies, RawContent and ContentType. A round trip through
            // ApiResponse<object> loses the parsed body.
            return new ApiResponse<object>(response.StatusCode, response.Headers);
        }
        /// <summary>
        /// Explict conversion of ApiResponse of this type from the non-generic type.
        /// </summary>
        /// <param name="response">The ApiResponse instance to convert.</param>
        /// <returns>ApiResponse(void)</returns>
        public static explicit operator ApiResponse<T>(ApiResponse<object> response)
        {
            // Converting from ApiResponse<object> keeps only status code and headers, so Data
            // becomes default(T): null for reference types and zero for value types. ErrorText,
            // Cookies, RawContent and ContentType are not copied.
            return new ApiResponse<T>(response.StatusCode, response.Headers, default(T));
        }
        #endregion Explicit operators

    }

    /// <summary>
    /// Non-generic API response.
    /// </summary>
    public interface IApiResponse
    {
        /// <summary>
        /// The data type of <see cref="Content"/>
        /// </summary>
        Type ResponseType { get; }
        /// <summary>
        /// The content of this response
        /// </summary>
        Object Content { get; }

        /// <summary>
        /// Gets the status code (HTTP status code)
        /// </summary>
        /// <value>The status code.</value>
        HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets the HTTP headers
        /// </summary>
        /// <value>HTTP headers</value>
        Multimap<string, string> Headers { get; }

        /// <summary>
        /// Gets or sets any error text defined by the calling client.
        /// </summary>
        string ErrorText { get; set; }

        /// <summary>
        /// Gets or sets any cookies passed along on the response.
        /// </summary>
        List<Cookie>? Cookies { get; set; }

        /// <summary>
        /// Gets the raw content of this response
        /// </summary>
        string? RawContent { get; }

    }
}
