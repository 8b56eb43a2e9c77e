using Microsoft.Web.WebView2.Core;

namespace Zenlelio.Micro.Copilot.Interfaces
{
    /// <summary>
    /// The cookie store of the copilot web view.
    /// </summary>
    public interface ICookieManager
    {
        void Initialize(CoreWebView2CookieManager coreCookieManager);

        ICookie CreateCookie(string name, string value, string domain, string path);

        void AddOrUpdateCookie(ICookie cookie);

        void DeleteAllCookies();
    }

    public interface ICookie
    {
        string Name { get; set; }

        string Value { get; set; }

        string Domain { get; set; }

        string Path { get; set; }

        bool IsHttpOnly { get; set; }

        bool IsSecure { get; set; }

        CoreWebView2CookieSameSiteKind SameSite { get; set; }
    }
}
