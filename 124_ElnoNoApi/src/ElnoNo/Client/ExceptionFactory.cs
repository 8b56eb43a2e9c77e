using System;
using System.Linq;

namespace ElnoNo.Client
{
    /// <summary>
    /// A delegate method type to customize the creation of exceptions
    /// when invalid HTTP status codes are returned from an API call
    /// </summary>
    /// <param name="methodName">The method name</param>
    /// <param name="response">The API response</param>
    /// <returns>An Exception object</returns>
    public delegate Exception ExceptionFactory(string methodName, IApiResponse response);
}
