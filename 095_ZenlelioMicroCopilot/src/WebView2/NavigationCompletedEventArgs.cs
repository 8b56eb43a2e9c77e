/*
 * Adapts WebView2's navigation-completed arguments to INavigationCompletedArgs. Success, the web
 * error status and the HTTP status code are forwarded from the wrapped object on each read.
 */
using System;
using Microsoft.Web.WebView2.Core;
using Zenlelio.Micro.Copilot.Interfaces;

namespace Zenlelio.Micro.Copilot.WebView2
{
    public class NavigationCompletedEventArgs : EventArgs, INavigationCompletedArgs
    {
        private readonly CoreWebView2NavigationCompletedEventArgs eventArgs;

        public NavigationCompletedEventArgs(CoreWebView2NavigationCompletedEventArgs eventArgs)
        {
            this.eventArgs = eventArgs;
        }

        public bool IsSuccess => this.eventArgs.IsSuccess;

        public CoreWebView2WebErrorStatus WebErrorStatus => this.eventArgs.WebErrorStatus;

        public int HttpStatusCode => this.eventArgs.HttpStatusCode;
    }
}
