// Stand-in for the Microsoft Edge WebView2 runtime (Microsoft.Web.WebView2.Core): the browser core
// of one WebView2 control. It renders nothing and runs no JavaScript, but it really requests each
// document (file:/// from disk, http(s) over the network), keeps the history and raises the
// runtime's events on the control's UI thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Profile
    {
        /// <summary>The kinds of data cleared so far, in order.</summary>
        public List<CoreWebView2BrowsingDataKinds> ClearedDataKinds { get; } = new List<CoreWebView2BrowsingDataKinds>();

        public Task ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds dataKinds)
        {
            ClearedDataKinds.Add(dataKinds);
            return Task.CompletedTask;
        }

        public Task ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds dataKinds, DateTime startTime, DateTime endTime)
        {
            return ClearBrowsingDataAsync(dataKinds);
        }
    }

    public class CoreWebView2
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly WinForms.WebView2 _control;
        private readonly SynchronizationContext _ui = SynchronizationContext.Current;
        private readonly int _uiThread = Thread.CurrentThread.ManagedThreadId;
        private readonly List<string> _history = new List<string>();
        private readonly Dictionary<string, object> _hostObjects = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _documentScripts = new Dictionary<string, string>();
        private readonly List<string> _resourceFilters = new List<string>();
        private readonly Dictionary<string, CoreWebView2DevToolsProtocolEventReceiver> _devToolsEvents = new Dictionary<string, CoreWebView2DevToolsProtocolEventReceiver>();
        private CancellationTokenSource _navigation;
        private int _index = -1;
        private ulong _navigationId;
        private int _scriptId;
        private bool _networkEnabled;

        internal CoreWebView2(WinForms.WebView2 control, CoreWebView2Environment environment)
        {
            _control = control;
            Environment = environment;
        }

        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<CoreWebView2ContentLoadingEventArgs> ContentLoading;
        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> FrameNavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> FrameNavigationCompleted;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs> WebResourceResponseReceived;
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;
#pragma warning disable CS0067 // the stand-in checks no certificates
        public event EventHandler<CoreWebView2ServerCertificateErrorDetectedEventArgs> ServerCertificateErrorDetected;
#pragma warning restore CS0067

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2Profile Profile { get; } = new CoreWebView2Profile();
        public uint BrowserProcessId => (uint)Process.GetCurrentProcess().Id;
        public string Source => _index < 0 ? "about:blank" : _history[_index];
        public bool CanGoBack => _index > 0;
        public bool CanGoForward => _index < _history.Count - 1;

        /// <summary>True once the task manager window was opened.</summary>
        public bool IsTaskManagerWindowOpen { get; private set; }

        public void Navigate(string uri) => Start(new Uri(uri).AbsoluteUri, -1);
        public void Reload() => Start(Source, _index);
        public void GoBack() { if (CanGoBack) Start(_history[_index - 1], _index - 1); }
        public void GoForward() { if (CanGoForward) Start(_history[_index + 1], _index + 1); }
        public void Stop() => _navigation?.Cancel();
        public void OpenTaskManagerWindow() => IsTaskManagerWindowOpen = true;

        public void AddHostObjectToScript(string name, object rawObject) => _hostObjects[name] = rawObject;
        public void RemoveHostObjectFromScript(string name) => _hostObjects.Remove(name);

        /// <summary>Names of the host objects the page can reach.</summary>
        public IEnumerable<string> HostObjectNames => _hostObjects.Keys;

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            var id = (++_scriptId).ToString();
            _documentScripts[id] = javaScript;
            return Task.FromResult(id);
        }

        public void RemoveScriptToExecuteOnDocumentCreated(string id) => _documentScripts.Remove(id);

        public Task<string> ExecuteScriptAsync(string javaScript) => Task.FromResult(PageScript?.Invoke(javaScript) ?? "null");

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context) => _resourceFilters.Add(uri);
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context, CoreWebView2WebResourceRequestSourceKinds kinds) => _resourceFilters.Add(uri);
        public void RemoveWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context) => _resourceFilters.Remove(uri);
        public void RemoveWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context, CoreWebView2WebResourceRequestSourceKinds kinds) => _resourceFilters.Remove(uri);

        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            if (methodName == "Network.enable")
            {
                _networkEnabled = true;
            }
            return Task.FromResult("{}");
        }

        public CoreWebView2DevToolsProtocolEventReceiver GetDevToolsProtocolEventReceiver(string eventName)
        {
            if (!_devToolsEvents.TryGetValue(eventName, out var receiver))
            {
                _devToolsEvents[eventName] = receiver = new CoreWebView2DevToolsProtocolEventReceiver();
            }
            return receiver;
        }

        #region The page's and the user's part (stand-in only)

        /// <summary>The page: answers each script handed to it with its JSON result (null: nothing answers).</summary>
        public Func<string, string> PageScript { get; set; }

        /// <summary>The page posts a web message (JSON text).</summary>
        public void PagePostWebMessage(string json)
        {
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs { Source = Source, WebMessageAsJson = json });
        }

        /// <summary>A frame of the page navigates to uri.</summary>
        public async Task PageNavigateFrame(string uri)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri, ++_navigationId);
            FrameNavigationStarting?.Invoke(this, starting);
            var outcome = starting.Cancel ? Outcome.Canceled : await Task.Run(() => Fetch(uri, CancellationToken.None));
            FrameNavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(starting.NavigationId, outcome.Error, outcome.Status));
        }

        /// <summary>Page script calls a method of a host object, as in chrome.webview.hostObjects.name.method(args).</summary>
        public object PageCallHostObject(string name, string method, params object[] args)
        {
            var target = _hostObjects[name];
            return target.GetType().GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(target, args);
        }

        /// <summary>The page opens a window; true when the host handled it.</summary>
        public bool PageOpenWindow(string uri, string name = "")
        {
            var args = new CoreWebView2NewWindowRequestedEventArgs { Uri = uri, Name = name, IsUserInitiated = true };
            NewWindowRequested?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>The user right-clicks the page; gives the menu the browser would show.</summary>
        public IList<CoreWebView2ContextMenuItem> UserRequestContextMenu()
        {
            var args = new CoreWebView2ContextMenuRequestedEventArgs();
            int id = 0;
            foreach (var name in new[] { "back", "forward", "reload", "saveAs", "print", "inspectElement" })
            {
                args.MenuItems.Add(new CoreWebView2ContextMenuItem(name, CoreWebView2ContextMenuItemKind.Command, ++id, null));
            }
            ContextMenuRequested?.Invoke(this, args);
            return args.MenuItems;
        }

        /// <summary>The renderer process of the page dies.</summary>
        public void KillRenderProcess()
        {
            ProcessFailed?.Invoke(this, new CoreWebView2ProcessFailedEventArgs
            {
                ProcessFailedKind = CoreWebView2ProcessFailedKind.RenderProcessExited,
                Reason = CoreWebView2ProcessFailedReason.Terminated,
                ExitCode = 1,
                ProcessDescription = "renderer",
                FailureSourceModulePath = "",
            });
        }

        #endregion

        private void OnUi(Action action)
        {
            if (_ui == null || Thread.CurrentThread.ManagedThreadId == _uiThread)
            {
                action();
            }
            else
            {
                _ui.Post(_ => action(), null);
            }
        }

        private void Start(string uri, int index)
        {
            _navigation?.Cancel();
            var cts = _navigation = new CancellationTokenSource();
            var id = ++_navigationId;
            OnUi(() => Run(uri, index, id, cts.Token));
        }

        private async void Run(string uri, int index, ulong id, CancellationToken token)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri, id);
            _control.OnNavigationStarting(starting);
            if (starting.Cancel || token.IsCancellationRequested)
            {
                Complete(id, Outcome.Canceled);
                return;
            }
            var request = new CoreWebView2WebResourceRequest { Uri = uri };
            if (_resourceFilters.Count > 0)
            {
                WebResourceRequested?.Invoke(this, new CoreWebView2WebResourceRequestedEventArgs { Request = request, ResourceContext = CoreWebView2WebResourceContext.Document });
            }
            var outcome = await Task.Run(() => Fetch(uri, token));
            if (token.IsCancellationRequested)
            {
                outcome = Outcome.Canceled;
            }
            if (outcome.Error != CoreWebView2WebErrorStatus.OperationCanceled)
            {
                if (index < 0)
                {
                    _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                    _history.Add(uri);
                    index = _history.Count - 1;
                }
                _index = index;
                SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs { IsNewDocument = true });
                ContentLoading?.Invoke(this, new CoreWebView2ContentLoadingEventArgs { NavigationId = id, IsErrorPage = outcome.Error != null });
                foreach (var script in _documentScripts.Values.ToList())
                {
                    PageScript?.Invoke(script);
                }
                DOMContentLoaded?.Invoke(this, new CoreWebView2DOMContentLoadedEventArgs { NavigationId = id });
            }
            if (outcome.Status != 0 && _resourceFilters.Count > 0)
            {
                WebResourceResponseReceived?.Invoke(this, new CoreWebView2WebResourceResponseReceivedEventArgs
                {
                    Request = request,
                    Response = new CoreWebView2WebResourceResponse { StatusCode = outcome.Status, ReasonPhrase = outcome.Reason },
                });
            }
            if (outcome.Error != null && outcome.Error != CoreWebView2WebErrorStatus.OperationCanceled && _networkEnabled)
            {
                GetDevToolsProtocolEventReceiver("Network.loadingFailed").Raise(
                    "{\"requestId\":\"" + id + "\",\"type\":\"Document\",\"errorText\":\"" + outcome.Reason + "\",\"canceled\":false}");
            }
            Complete(id, outcome);
        }

        private void Complete(ulong id, Outcome outcome)
        {
            var args = new CoreWebView2NavigationCompletedEventArgs(id, outcome.Error, outcome.Status);
            _control.OnNavigationCompleted(args);
        }

        private static Outcome Fetch(string uri, CancellationToken token)
        {
            var address = new Uri(uri);
            if (address.IsFile)
            {
                return File.Exists(address.LocalPath) || Directory.Exists(address.LocalPath)
                    ? new Outcome(null, 200, "OK")
                    : new Outcome(CoreWebView2WebErrorStatus.CannotConnect, 0, "net::ERR_FILE_NOT_FOUND");
            }
            if (address.Scheme == "about")
            {
                return new Outcome(null, 200, "OK");
            }
            if (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps)
            {
                return new Outcome(CoreWebView2WebErrorStatus.Unknown, 0, "net::ERR_UNKNOWN_URL_SCHEME");
            }
            try
            {
                using (var response = Http.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, token).GetAwaiter().GetResult())
                {
                    return new Outcome(null, (int)response.StatusCode, response.ReasonPhrase);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return Outcome.Canceled;
            }
            catch (OperationCanceledException)
            {
                return new Outcome(CoreWebView2WebErrorStatus.Timeout, 0, "net::ERR_TIMED_OUT");
            }
            catch (Exception ex)
            {
                for (var inner = ex; inner != null; inner = inner.InnerException)
                {
                    var socket = (inner as SocketException)?.SocketErrorCode;
                    var web = (inner as WebException)?.Status;
                    if (socket == SocketError.ConnectionRefused || web == WebExceptionStatus.ConnectFailure)
                        return new Outcome(CoreWebView2WebErrorStatus.CannotConnect, 0, "net::ERR_CONNECTION_REFUSED");
                    if (socket == SocketError.HostNotFound || socket == SocketError.NoData || web == WebExceptionStatus.NameResolutionFailure)
                        return new Outcome(CoreWebView2WebErrorStatus.HostNameNotResolved, 0, "net::ERR_NAME_NOT_RESOLVED");
                    if (socket == SocketError.TimedOut || web == WebExceptionStatus.Timeout)
                        return new Outcome(CoreWebView2WebErrorStatus.Timeout, 0, "net::ERR_TIMED_OUT");
                    if (socket == SocketError.ConnectionReset)
                        return new Outcome(CoreWebView2WebErrorStatus.ConnectionReset, 0, "net::ERR_CONNECTION_RESET");
                }
                return new Outcome(CoreWebView2WebErrorStatus.UnexpectedError, 0, "net::ERR_FAILED");
            }
        }

        private struct Outcome
        {
            internal static readonly Outcome Canceled = new Outcome(CoreWebView2WebErrorStatus.OperationCanceled, 0, "net::ERR_ABORTED");

            internal Outcome(CoreWebView2WebErrorStatus? error, int status, string reason)
            {
                Error = error;
                Status = status;
                Reason = reason;
            }

            internal CoreWebView2WebErrorStatus? Error { get; }
            internal int Status { get; }
            internal string Reason { get; }
        }
    }
}
