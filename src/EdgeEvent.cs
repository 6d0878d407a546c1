using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;

using quameVik.CoreCefSharp.Extension;
using quameVik.CoreCefSharp.Json;
using quameVik.CoreCefSharp.Logger;
using quameVik.CoreCefSharp.Menu;
using quameVik.CoreCefSharp.Properties;

namespace quameVik.CoreCefSharp
{
    /// <summary>
    /// Browsers Event
    /// </summary>
    public class LoadErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Values are fixed by the constructor and read-only after that.
        /// </summary>
        public string FailedUrl { get; private set; }

        public CefErrorCode ErrorCode { get; private set; }

        public string ErrorText { get; private set; }

        public LoadErrorEventArgs(CefErrorCode errorCode, string errorText, string failedUrl)
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }
    }

    public class WebBrowserNavigateErrorEventArgs : LoadErrorEventArgs
    {
        public string Url { get; set; }

        public string Frame { get; set; }

        public int StatusCode { get; set; }

        public bool Cancel { get; set; }

        /// <summary>
        /// The status code is cast directly to CefErrorCode and the url becomes FailedUrl.
        /// ErrorText is always empty here.
        /// </summary>
        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel) : base((CefErrorCode)statusCode, "", url)
        {
            Url = url;
            Frame = frame;
            StatusCode = statusCode;
            Cancel = cancel;
        }
    }

    /// <summary>
    /// LoadingStateChanged Event
    /// </summary>
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool CanGoForward { get; private set; }

        public bool CanGoBack { get; private set; }

        public bool CanReload { get; private set; }

        public bool IsLoading { get; private set; }

        /// <summary>
        /// CanReload is derived as the inverse of isLoading.
        /// </summary>
        public LoadingStateChangedEventArgs(bool canGoBack, bool canGoForward, bool isLoading)
        {
            this.CanGoBack = canGoBack;
            this.CanGoForward = canGoForward;
            this.IsLoading = isLoading;
            // So CanReload is false while a page is loading.
            this.CanReload = !isLoading;
        }
    }

    /// <summary>
    /// UncaughtExceptionHandler
    /// </summary>
    public class UncaughtEventArgs : EventArgs
    {
        public string ErrorText { get; private set; }

        public string ReferenceUrl { get; private set; }

        public UncaughtEventArgs(string errorText, string url)
        {
            this.ErrorText = errorText;
            this.ReferenceUrl = url;
        }
    }
}

namespace quameVik.CoreCefSharp
{
    /// <summary>
    /// Handles raising Navigation events
    /// </summary>
    public class WebNavigatedEventArgs : EventArgs, IWebBrowserEventArgs, IDisposable
    {
        /// <summary>
        /// True to cancel navigation
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// True if the browser can navigate backwards
        /// </summary>
        public bool CanGoBack { get; set; }

        /// <summary>
        /// True if the browser can navigate forwards
        /// </summary>
        public bool CanGoForward { get; set; }

        /// <summary>
        /// The Url being navigated to
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The HTTP status code
        /// </summary>
        public int HttpStatusCode { get; set; }

        /// <summary>
        /// Cancel always starts false; handlers set it to request cancellation.
        /// </summary>
        public WebNavigatedEventArgs(string url,
                                    bool canGoBack,
                                    bool canGoForward,
                                    int httpStatusCode)
        {
            Cancel = false;
            Url = url;
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
            HttpStatusCode = httpStatusCode;
        }

        /// <summary>
        /// Holds no resources. It is implemented explicitly, so it is reachable only through
        /// IDisposable, for example from a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }

    /// <summary>
    /// EventArgs for the Navigating event
    /// </summary>
    public class WebNavigatingEventArgs : EventArgs, IWebBrowserEventArgs, IDisposable
    {
        /// <summary>
        /// True to cancel navigation
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// True if the browser can navigate backwards
        /// </summary>
        public bool CanGoBack { get; set; }

        /// <summary>
        /// True if the browser can navigate forwards
        /// </summary>
        public bool CanGoForward { get; set; }

        /// <summary>
        /// The Url being navigated to
        /// </summary>
        public string Url { get; set; }

        public WebNavigatingEventArgs(string url, bool canGoBack, bool canGoForward)
        {
            Cancel = false;
            Url = url;
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
        }

        void IDisposable.Dispose()
        {
        }
    }

    /// <summary>
    /// Eventrgs for the WebBrowserNavigating event.
    /// </summary>
    public class WebBrowserNavigatingEventArgs : WebNavigatingEventArgs
    {
        /// <summary>
        /// The name of the TargetFrame or null if it doesn't exist
        /// </summary>
        public string TargetFrame { get; private set; }

        /// <summary>
        /// Carries only the cancel flag, with an empty url and both history flags false.
        /// </summary>
        public WebBrowserNavigatingEventArgs(bool cancel) : base("", false, false)
        {
            this.Cancel = cancel;
        }

        /// <summary>
        /// url must be non-null and absolute, because AbsoluteUri throws for a relative Uri.
        /// </summary>
        public WebBrowserNavigatingEventArgs(Uri url, string targetFrameName) : base(url.AbsoluteUri, false, false)
        {
            TargetFrame = targetFrameName;
        }

        //V0.3.9
        public WebBrowserNavigatingEventArgs(string url, bool canGoBack, bool canGoForward) : base(url, canGoBack, canGoForward) { }
    }
}
