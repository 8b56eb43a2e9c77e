using System.Threading.Tasks;

namespace Zenlelio.Micro.Copilot.Interfaces
{
    /// <summary>
    /// Runs script in the copilot web view once it has been handed over.
    /// </summary>
    public interface IScriptingService
    {
        bool IsInitialized { get; }

        void Initialize(Microsoft.Web.WebView2.Wpf.WebView2 webview);

        Task<string> ExecuteJS(string script);

        void FocusWebview();
    }
}
