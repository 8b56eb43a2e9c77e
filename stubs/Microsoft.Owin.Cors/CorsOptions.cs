// Stand-in for Microsoft.Owin.Cors, which is not served here: CorsOptions.AllowAll and
// app.UseCors(options), a middleware that answers with Access-Control-Allow-* headers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static CorsOptions AllowAll { get; } = new CorsOptions { AllowAnyOrigin = true };

        public bool AllowAnyOrigin { get; set; }
    }
}

namespace Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            Func<AppFunc, AppFunc> middleware = next => env =>
            {
                if (options.AllowAnyOrigin && env["owin.RequestHeaders"] is IDictionary<string, string[]> requestHeaders
                    && requestHeaders.TryGetValue("Origin", out var origin)
                    && env["owin.ResponseHeaders"] is IDictionary<string, string[]> responseHeaders)
                {
                    responseHeaders["Access-Control-Allow-Origin"] = origin;
                    responseHeaders["Access-Control-Allow-Credentials"] = new[] { "true" };
                }
                return next(env);
            };
            return app.Use(middleware);
        }
    }
}
