// Stand-in for the Microsoft Edge WebView2 runtime (Microsoft.Web.WebView2.Core): the event
// arguments and small types that quameVik.CoreCefSharp reads.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// Holds only part of the runtime's statuses, numbered in the order listed here, so the names
    /// match the runtime's but their numbers do not.
    /// </summary>
    public enum CoreWebView2WebErrorStatus
    {
        Unknown, ServerUnreachable, Timeout, ConnectionAborted, ConnectionReset, Disconnected, CannotConnect,
        HostNameNotResolved, OperationCanceled, RedirectFailed, UnexpectedError,
    }

    public enum CoreWebView2ProcessFailedKind { BrowserProcessExited, RenderProcessExited }

    public enum CoreWebView2ProcessFailedReason { Unexpected, Terminated }

    public enum CoreWebView2ServerCertificateErrorAction { Default }

    public enum CoreWebView2WebResourceContext { All, Document }

    [Flags]
    public enum CoreWebView2WebResourceRequestSourceKinds { None = 0, All = -1 }

    [Flags]
    public enum CoreWebView2BrowsingDataKinds { DiskCache = 8, AllProfile = 65535 }

    [Flags]
    public enum CoreWebView2PdfToolbarItems { None = 0 }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(Exception exception)
        {
            InitializationException = exception;
        }

        public bool IsSuccess => InitializationException == null;
        public Exception InitializationException { get; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri, ulong navigationId)
        {
            Uri = uri;
            NavigationId = navigationId;
        }

        public string Uri { get; }
        public ulong NavigationId { get; }
        /// <summary>
        /// Both are fixed to false here, while the runtime reports whether the navigation was a
        /// redirect or was started by the user.
        /// </summary>
        public bool IsRedirected => false;
        public bool IsUserInitiated => false;
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(ulong navigationId, CoreWebView2WebErrorStatus? error, int httpStatusCode)
        {
            NavigationId = navigationId;
            IsSuccess = error == null;
            WebErrorStatus = error ?? CoreWebView2WebErrorStatus.Unknown;
            HttpStatusCode = httpStatusCode;
        }

        public ulong NavigationId { get; }
        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
        public int HttpStatusCode { get; }
    }

    public class CoreWebView2SourceChangedEventArgs : EventArgs
    {
        public bool IsNewDocument { get; internal set; }
    }

    public class CoreWebView2ContentLoadingEventArgs : EventArgs
    {
        public ulong NavigationId { get; internal set; }
        public bool IsErrorPage { get; internal set; }
    }

    public class CoreWebView2DOMContentLoadedEventArgs : EventArgs
    {
        public ulong NavigationId { get; internal set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        public string Source { get; internal set; }
        public string WebMessageAsJson { get; internal set; }
    }

    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; internal set; }
        public CoreWebView2ProcessFailedReason Reason { get; internal set; }
        public int ExitCode { get; internal set; }
        public string ProcessDescription { get; internal set; }
        public string FailureSourceModulePath { get; internal set; }
    }

    /// <summary>Disposing it lets the runtime go on with the event; the stand-in's events wait for their handlers anyway.</summary>
    public class CoreWebView2Deferral : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class CoreWebView2ContextMenuItem
    {
        internal CoreWebView2ContextMenuItem(string label, CoreWebView2ContextMenuItemKind kind, int commandId, Stream icon)
        {
            Label = label;
            Kind = kind;
            CommandId = commandId;
            Icon = icon;
        }

        public event EventHandler<object> CustomItemSelected;

        public string Label { get; }
        public CoreWebView2ContextMenuItemKind Kind { get; }
        public int CommandId { get; }
        public Stream Icon { get; }

        /// <summary>The user's part (stand-in only): the user picks this item.</summary>
        public void UserSelect() => CustomItemSelected?.Invoke(this, null);
    }

    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        private readonly CoreWebView2Deferral _deferral = new CoreWebView2Deferral();

        /// <summary>
        /// Starts empty here, whereas the runtime fills it with the default menu items for the
        /// place clicked.
        /// </summary>
        public IList<CoreWebView2ContextMenuItem> MenuItems { get; } = new List<CoreWebView2ContextMenuItem>();
        public CoreWebView2Deferral GetDeferral() => _deferral;
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public string Name { get; internal set; }
        public bool IsUserInitiated { get; internal set; }
        public bool Handled { get; set; }
        public CoreWebView2Deferral GetDeferral() => new CoreWebView2Deferral();
    }

    public class CoreWebView2ServerCertificateErrorDetectedEventArgs : EventArgs
    {
        public CoreWebView2ServerCertificateErrorAction Action { get; set; }
        public CoreWebView2WebErrorStatus ErrorStatus { get; internal set; }
        public string RequestUri { get; internal set; }
        public object ServerCertificate { get; internal set; }
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; internal set; }
        public string Method { get; internal set; } = "GET";
    }

    public class CoreWebView2WebResourceResponse
    {
        public int StatusCode { get; internal set; }
        public string ReasonPhrase { get; internal set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; internal set; }
        public CoreWebView2WebResourceContext ResourceContext { get; internal set; }
        public CoreWebView2WebResourceResponse Response { get; set; }
    }

    public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; internal set; }
        public CoreWebView2WebResourceResponse Response { get; internal set; }
    }

    public class CoreWebView2DevToolsProtocolEventReceivedEventArgs : EventArgs
    {
        public string ParameterObjectAsJson { get; internal set; }
        public string SessionId { get; internal set; } = "";
    }

    public class CoreWebView2DevToolsProtocolEventReceiver
    {
        public event EventHandler<CoreWebView2DevToolsProtocolEventReceivedEventArgs> DevToolsProtocolEventReceived;

        internal void Raise(string json)
        {
            DevToolsProtocolEventReceived?.Invoke(this, new CoreWebView2DevToolsProtocolEventReceivedEventArgs { ParameterObjectAsJson = json });
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDefaultScriptDialogsEnabled { get; set; } = true;
        public bool IsScriptEnabled { get; set; } = true;
        public bool AreHostObjectsAllowed { get; set; } = true;
        public bool IsBuiltInErrorPageEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
        public bool IsPinchZoomEnabled { get; set; } = true;
        public bool IsPasswordAutosaveEnabled { get; set; }
        public bool IsGeneralAutofillEnabled { get; set; } = true;
        public bool IsReputationCheckingRequired { get; set; } = true;
        public CoreWebView2PdfToolbarItems HiddenPdfToolbarItems { get; set; }
    }
}
