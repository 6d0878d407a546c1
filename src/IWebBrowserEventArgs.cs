/*
 * Disposable browser navigation state: back and forward availability, the URL, and a settable
 * cancel flag.
 */
using System;

namespace quameVik.CoreCefSharp
{
    /// <summary>
    /// 浏览器事件参数.
    /// </summary>
    public interface IWebBrowserEventArgs : IDisposable
    {
        bool CanGoBack { get; set; }

        bool CanGoForward { get; set; }

        string Url { get; set; }

        bool Cancel { get; set; }
    }
}
