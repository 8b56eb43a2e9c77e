/*
 * Keeps one WebView2 control, supplied by Initialize, for running scripts and setting focus;
 * IsInitialized turns true once a control has been set.
 */
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Wpf;
using Zenlelio.Micro.Copilot.Interfaces;

namespace Zenlelio.Micro.Copilot.WebView2
{
    internal class ScriptingService : IScriptingService
    {
        private Microsoft.Web.WebView2.Wpf.WebView2 webview;

        public bool IsInitialized => this.webview != null;

        public void Initialize(Microsoft.Web.WebView2.Wpf.WebView2 webview)
        {
            this.webview = webview;
        }

        public Task<string> ExecuteJS(string script)
        {
            // Before Initialize this returns null rather than a Task.
            return webview?.ExecuteScriptAsync(script);
        }

        public void FocusWebview()
        {
            this.webview?.Focus();
        }
    }
}
