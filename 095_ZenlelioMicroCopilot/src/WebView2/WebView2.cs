/*
 * Adapts WebView2's cookie manager to ICookieManager. Cookie keeps its own copies of the fields,
 * which reach the browser only when AddOrUpdateCookie builds a fresh core cookie from them.
 * Initialize must supply the core manager before cookies are created or added; until then
 * DeleteAllCookies does nothing.
 */
using System.IO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Zenlelio.Micro.Copilot.Interfaces;

namespace Zenlelio.Micro.Copilot.WebView2
{
    public class Cookie : ICookie
    {
        private readonly CoreWebView2Cookie coreCookie;

        public Cookie(CoreWebView2Cookie coreCookie)
        {
            this.coreCookie = coreCookie;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; }

        public bool IsHttpOnly { get; set; }

        public bool IsSecure { get; set; }

        public CoreWebView2CookieSameSiteKind SameSite { get; set; }
    }

    public class CookieManager : ICookieManager
    {
        private CoreWebView2CookieManager coreCookieManager;

        public void Initialize(CoreWebView2CookieManager coreCookieManager)
        {
            this.coreCookieManager = coreCookieManager;
        }

        public ICookie CreateCookie(string name, string value, string domain, string path)
        {
            var cookie = this.coreCookieManager.CreateCookie(name, value, domain, path);

            // Only the name, value, domain and path are copied, so the HttpOnly, Secure and
            // SameSite values stay at their defaults.
            return new Cookie(cookie)
            {
                Name = cookie.Name,
                Value = cookie.Value,
                Domain = cookie.Domain,
                Path = cookie.Path
            };
        }

        public void AddOrUpdateCookie(ICookie cookie)
        {
            // A null path becomes "/".
            var coreCookie = this.coreCookieManager.CreateCookie(cookie.Name, cookie.Value, cookie.Domain, cookie.Path ?? "/");
            coreCookie.IsHttpOnly = cookie.IsHttpOnly;
            coreCookie.IsSecure = cookie.IsSecure;
            coreCookie.SameSite = cookie.SameSite;
            // Adds the cookie, or replaces the browser's matching cookie if one exists.
            this.coreCookieManager.AddOrUpdateCookie(coreCookie);
        }

        public void DeleteAllCookies()
        {
            this.coreCookieManager?.DeleteAllCookies();
        }
    }
}
