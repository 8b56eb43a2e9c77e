/*
 * Adapts WebView2's resource-request arguments to the program's interfaces, wrapping the request
 * and the response so handlers can read the URI and set a status code. Each read of Response wraps
 * the live core response, and setting a wrapper writes its core response back into the event.
 */
using System;
using Microsoft.Web.WebView2.Core;
using Zenlelio.Micro.Copilot.Interfaces;

namespace Zenlelio.Micro.Copilot.WebView2
{
    public class WebResourceRequestedEventArgs : EventArgs, IWebResourceRequestedArgs
    {
        private readonly CoreWebView2WebResourceRequestedEventArgs eventArgs;

        public WebResourceRequestedEventArgs(CoreWebView2WebResourceRequestedEventArgs eventArgs)
        {
            this.eventArgs = eventArgs;

            // The request wrapper is built even when eventArgs is null, in which case it holds a
            // null request.
            Request = new WebResourceRequestWrapper(eventArgs?.Request);
            Response = eventArgs?.Response != null ? new WebResourceResponseWrapper(eventArgs.Response) : null;
        }

        /// <summary>
        /// This is 0 when no response has been set.
        /// </summary>
        public int StatusCode => this.eventArgs.Response?.StatusCode ?? 0;

        public string Uri => this.eventArgs.Request.Uri;

        public IWebResourceRequest Request { get; }

        public IWebResourceResponse Response
        {
            get
            {
                // Each read builds a new wrapper, so two reads give different objects that still
                // change the same core response.
                if (eventArgs?.Response == null)
                {
                    return null;
                }

                return new WebResourceResponseWrapper(eventArgs.Response);
            }
            set
            {
                if (value != null)
                {
                    // A null value is ignored, and a non-null value of any other
                    // IWebResourceResponse type sets the event's response to null.
                    eventArgs.Response = (value as WebResourceResponseWrapper)?.UnderlyingResponse;
                }
            }
        }
    }

    internal class WebResourceRequestWrapper : IWebResourceRequest
    {
        private readonly CoreWebView2WebResourceRequest request;

        public WebResourceRequestWrapper(CoreWebView2WebResourceRequest request)
        {
            this.request = request;
        }

        public string Uri => request.Uri;
    }

    internal class WebResourceResponseWrapper : IWebResourceResponse
    {
        public WebResourceResponseWrapper(CoreWebView2WebResourceResponse response)
        {
            this.UnderlyingResponse = response;
        }

        public CoreWebView2WebResourceResponse UnderlyingResponse { get; }

        public int StatusCode
        {
            get => UnderlyingResponse.StatusCode;
            set => UnderlyingResponse.StatusCode = value;
        }
    }
}
