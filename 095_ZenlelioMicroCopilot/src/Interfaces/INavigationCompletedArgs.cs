using Microsoft.Web.WebView2.Core;

namespace Zenlelio.Micro.Copilot.Interfaces
{
    public interface INavigationCompletedArgs
    {
        bool IsSuccess { get; }

        CoreWebView2WebErrorStatus WebErrorStatus { get; }

        int HttpStatusCode { get; }
    }
}
