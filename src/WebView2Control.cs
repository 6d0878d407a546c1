/*
 * A Windows Forms control that hosts a WebView2 browser and exposes navigation, scripting,
 * drag-and-drop, context-menu and sizing features to the rest of the program. The constructor
 * creates the hidden WebView2 host and a loading image and adds both as children. Initialization
 * then builds a browser environment with a hashed user-data folder and command-line switches,
 * waits for CoreWebView2, applies settings, registers a script host object and hooks the core
 * events. Navigation events are turned into progress, loading-state, navigated and error events,
 * which are raised through EdgeView.UITaskFactory. Scripts injected into each page post messages
 * back that ClickDocument turns into mouse, drag and double-click events. Shared state ties this
 * together: _historyPosition and _scrollBack drive scroll restoration after Back,
 * _isFileProtocolDrop short-circuits most handlers, and _webView2AsyncWait lets NavigateAsync
 * block until NavigationCompleted fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.IO;
using quameVik.CoreCefSharp.Logger;
using quameVik.CoreCefSharp.Json;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Security;
using System.Threading;
using quameVik.CoreCefSharp.Interop;
using quameVik.CoreCefSharp.Menu;
using quameVik.CoreCefSharp.Extension;

namespace quameVik.CoreCefSharp
{
    // https://developer.microsoft.com/en-us/microsoft-edge/webview2/#build-with-your-existing-chromium-framework
    // https://learn.microsoft.com/en-us/microsoft-edge/webview2/concepts/versioning-runtime?tabs=csharp
    // https://github.com/MicrosoftEdge/WebView2Feedback/discussions/428
    public class WebView2Control : Control
    {
        /// <summary>
        /// Side length in pixels of the square loading image. It sets the image size and is used to
        /// centre it; in a 400x300 control the image goes to ((400-16)/2, (300-16)/2) = (192, 142).
        /// </summary>
        private const int LOADING_GIF_SIZE = 16;
        private PictureBox _picLoading;
        /// <summary>
        /// Backing field of ShowLoadingWait. It starts true, so the constructor creates the loading
        /// image. SendImageToBackOrFront does nothing while it is false.
        /// </summary>
        private bool _bIsShowGif = true;
        /// <summary>
        /// Set by OnParentChanged when the parent's base type is named Form; a true value makes
        /// OnParentChanged call Refresh so the size logic in OnSizeChanged runs against the new
        /// parent.
        /// </summary>
        private bool _IsParentForm = false;
        // Record redirect or resource not found exception, limit retry count.
        private const int MaxRetryCount = 3;
        /// <summary>
        /// Cache key for the browser environment. InitializeWebView2Environment hashes it with Md5
        /// to name the user-data folder under CefSharpSetting.LogFolder, so controls with the same
        /// path share a folder and different paths get separate ones.
        /// </summary>
        internal string _cachePath = "";
        /// <summary>
        /// Start URL recorded at construction and again by InitializeAsync. Navigate checks whether
        /// it is empty to choose between setting Source and calling NavigateAsync. ReloadWebView
        /// always navigates back to this URL, not to the current page.
        /// </summary>
        private string _preInitializeStartUrl = "";
        /// <summary>
        /// Initial capacity for the history and menu dictionaries; a Dictionary grows past its
        /// capacity, so this is not an upper bound.
        /// </summary>
        private const int MAX_CAPACITY = 50;
        // Record the Scroll Position while navigating each webpage.
        private Dictionary<string, int> _historyPosition = new Dictionary<string, int>(MAX_CAPACITY);
        /// <summary>
        /// WinForms host control. It is created hidden in InitializeWebView2, added as a child by
        /// AddControl and disposed in Dispose.
        /// </summary>
        internal WebView2 _webView;
        /// <summary>
        /// Core browser object. It is assigned only in InitializeCoreWebView2Setting, after
        /// EnsureCoreWebView2Async has produced one, and set back to null in DisposeCoreWebEvent;
        /// script helpers test it or use null-conditional calls.
        /// </summary>
        internal CoreWebView2 _coreWeb;
        /// <summary>
        /// Time the current initialization or navigation started, passed to
        /// LogContext.LogTimeDifference by the loading handlers.
        /// </summary>
        private DateTime _navdateTime;
        private bool _isDisposed;
        /// <summary>
        /// True when the last non-redirect navigation start used one of the two custom protocol
        /// prefixes checked in OnNavigatingStarting. If such a navigation fails,
        /// OnNavigatedCompleted skips error reporting and only releases the navigation wait.
        /// </summary>
        private bool _isAirdroidProtocol;
        private bool _InitializedCoreWebView2 = false;
        /// <summary>
        /// Backing field of IsWebBrowserContextMenuEnabled. CreateCustomContextMenu reads it once
        /// during initialization to decide whether to hook ContextMenuRequested.
        /// </summary>
        private bool _enabledContextMenu = false;
        /// <summary>
        /// True only after Back found a history entry. While true, completed main and frame
        /// navigations scroll to the stored position and OnContentLoading skips injecting the mouse
        /// and drag scripts. Forward, Reload and a Navigate without _triggerNavigating set it back
        /// to false.
        /// </summary>
        private bool _scrollBack = false;
        /// <summary>
        /// Set by OnSendMessage from the text of each message and cleared by Back. While it is
        /// true, Navigate leaves the stored scroll position and _scrollBack untouched.
        /// </summary>
        private bool _triggerNavigating = false;
        /// <summary>
        /// Set when a main navigation completes on a file URL while external drops are allowed.
        /// While it is true, OnNavigatingStarting cancels every main navigation and the completion,
        /// frame and DOM handlers return early.
        /// </summary>
        private bool _isFileProtocolDrop;
        /// <summary>
        /// Created signalled in the constructor; it stays null when the constructor returns early.
        /// NavigateAsync resets it and blocks a pool thread on it until OnNavigatedCompleted or
        /// Dispose sets it.
        /// </summary>
        private readonly AutoResetEvent _webView2AsyncWait = null;
        /// <summary>
        /// Objects exposed to page script, keyed by the global name they are given;
        /// RemoveRemoteObject removes each from this map and from the browser.
        /// </summary>
        private readonly Dictionary<string, object> _remoteHost = new Dictionary<string, object>();
        /// <summary>
        /// Created by InitializeWebView2Environment. It is also used to build context menu items
        /// and to check the runtime version string.
        /// </summary>
        private CoreWebView2Environment _webView2Environment;
        /// <summary>
        /// Maps a context menu item's CommandId to the repository entry whose key and value are
        /// passed to TryCallMethodAsync. The dictionary exists only when CreateCustomContextMenu
        /// ran with the custom menu enabled.
        /// </summary>
        private Dictionary<int, KeyValuePair<string, object>> _menuMethods;
        private readonly object _syncLock = new object();
        private int _redirectCount = 0;
        private bool _isInitialized;
        private bool _isInitializing;

        #region event
        /// <summary>
        /// DocumentCompleted Event
        /// </summary>        
        public event EventHandler<WebBrowserDocumentCompletedEventArgs> DocumentCompleted;
        /// <summary>
        /// Mouse Down Document Event
        /// </summary>
        public event EventHandler<DocumentEventArgs> MouseDownDocument;
        /// <summary>
        /// Drap Over Document Event
        /// </summary>
        public event EventHandler<DocumentEventArgs> DragOverDocument;
        /// <summary>
        /// Drap Enter Document Event
        /// </summary>
        public event EventHandler<DragEventArgs> DragEnter;
        /// <summary>
        /// Drop Event
        /// </summary>
        public event EventHandler<DragEventArgs> DragDrop;
        /// <summary>
        /// Mouse Over Event
        /// </summary>
        public event EventHandler<DragEventArgs> DragOver;
        /// <summary>
        /// Double Click Event
        /// </summary>
        public event EventHandler DoubleClick;
        /// <summary>
        /// Initial...
        /// </summary>
        internal event EventHandler<DocumentEventArgs> MouseDownWebView2;
        #endregion

        /// <summary>
        /// Determines whether mouse down events of the document are reported.
        /// </summary>
        public bool AllowMouseDown
        {
            // When true, OnBrowserDocumentCompleted injects a mousedown listener into each new
            // document, so page clicks come back as MouseDownDocument events.
            get; set;
        }

        #region event method
        /// <summary>
        /// Trigger BrowserDocumentCompleted event
        /// </summary>
        internal async void OnBrowserDocumentCompleted()
        {
            // Scripts are added to this string one after another so everything goes to the page in
            // a single ExecuteScriptAsync call; if it stays empty, no script is sent.
            string script = string.Empty;
            if (AllowMouseDown)
            {                
                // The listener calls preventDefault on every mousedown and posts a MouseDown
                // message with client coordinates; ClickDocument receives it through
                // OnReceivedMessage.
                script = @"(function() {
                document.addEventListener('mousedown', event => {              
                    event.preventDefault();
                    window.chrome.webview.postMessage({
                        type: 'MouseDown',
                        x: event.clientX,
                        y: event.clientY
                    }, {passive: true});                    
                })})();";
            }

            // Setting AllowDrop also sets AllowWebBrowserDrop, so either flag adds the drag
            // scripts after the mousedown script.
            if (AllowDrop || AllowWebBrowserDrop)
            {
                // DragEnter and DragOver post only coordinates. The drop listener posts the
                // dropped files' names (File.name carries no path) in FileList. preventDefault on
                // all three events stops the page from handling the drop itself.
                script += @"
(function() {
                document.addEventListener('dragenter', event => {
                    event.preventDefault();
                     window.chrome.webview.postMessage({
                        type: 'DragEnter',
                        x: event.clientX,
                        y: event.clientY
                    });
                });

                document.addEventListener('dragover', event => {
                    event.preventDefault();
                    window.chrome.webview.postMessage({
                        type: 'DragOver',
                        x: event.clientX,
                        y: event.clientY
                    });
                });

                document.addEventListener('drop', async event => {
                    event.preventDefault();
                    var files = event.dataTransfer.files;  
                    var fileList = [];
                    for (var i = 0; i < files.length; i++) {
                        fileList.push(files[i].name);
                    }
                    window.chrome.webview.postMessage({
                        type: 'DragDrop',
                        x: event.clientX,
                        y: event.clientY,
                        FileList: fileList
                    });
                })})();";
            }
            
            // DocumentCompleted is raised whether or not any script ran, with the host's current
            // Source or null when the host is gone.
            if (!script.IsEmpty())
            {
                await _coreWeb.ExecuteScriptAsync(script);
            }

            DocumentCompleted?.Invoke(this, new WebBrowserDocumentCompletedEventArgs(_webView?.Source));
        }
        /// <summary>
        /// Handles the JSON messages the injected scripts post, passed in by OnReceivedMessage, and
        /// dispatches on their type field, compared case-insensitively. Unknown types are ignored.
        /// Any exception, including one thrown by a subscriber, is swallowed by the empty catch.
        /// </summary>
        internal void ClickDocument(string source, string msg)
        {
            if (msg.IsEmpty()) return;
            try
            {                
                JsonObject data = JsonParser.ParseString(msg);
                if (data != null)
                {
                    string type = data.ConvertJsonString("type");
                    if (!type.IsEmpty())
                    {
                        // Coordinates are read once before dispatch and reused by every branch,
                        // including DoubleClick.
                        data.ConvertJsonValue("x", out int x);
                        data.ConvertJsonValue("y", out int y);
                        if (type.EqualsIgnoreCase("MouseDown"))
                        {
                            LogContext.Log($"MouseDown:{msg}", nameof(ClickDocument));
                            // Contents carries the message source URL; OnMouseDownWebView2 uses it
                            // as the key when it stores the scroll position.
                            DocumentEventArgs args = new DocumentEventArgs { EventType = type, X = x, Y = y, Contents = source };
                            MouseDownDocument?.Invoke(this, args);
                            // The internal hook runs after the public event with the same argument
                            // object.
                            MouseDownWebView2?.Invoke(this, args);
                        }
                        else if (type.EqualsIgnoreCase("DragEnter") || type.EqualsIgnoreCase("DragOver"))
                        {
                            // For DragEnter and DragOver the data object holds the message type
                            // string under the FileDrop format; only the DragDrop branch supplies
                            // file names. All three effects are allowed, and the current effect
                            // starts as None.
                            DragEventArgs de = new DragEventArgs(new DataObject(DataFormats.FileDrop, type), 0, x, y, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link, DragDropEffects.None);
                            if (type.EqualsIgnoreCase("DragEnter"))
                            {
                                if (IsDebugLog)
                                {
                                    LogContext.Log($"DragEnter:{msg}", nameof(ClickDocument));
                                }
                                DragEnter?.Invoke(this, de);
                            }
                            else if (type.EqualsIgnoreCase("DragOver"))
                            {
                                // DragOver raises two events: a DocumentEventArgs one with the
                                // type and coordinates, then a DragEventArgs one for
                                // WinForms-style handlers.
                                DocumentEventArgs args = new DocumentEventArgs { EventType = type, X = x, Y = y };
                                DragOverDocument?.Invoke(this, args);
                                DragOver?.Invoke(this, de);
                            }
                        }
                        else if (type.EqualsIgnoreCase("DragDrop"))
                        {       
                            if (IsDebugLog)
                            {
                                LogContext.Log($"DragDrop:{msg}", nameof(ClickDocument));
                            }
                            // Each FileList entry is cast to JsonString in the foreach; an entry
                            // of any other JSON kind throws, and the empty catch ends the whole
                            // message.
                            data.ConvertJsonValue("FileList", out JsonArray files);
                            List<string> fileList = new List<string>();
                            foreach (JsonString file in files)
                            {
                                fileList.Add(file.Value);
                            }
                            DragEventArgs de = new DragEventArgs(new DataObject(DataFormats.FileDrop, fileList.ToArray()), 0, x, y, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link, DragDropEffects.None);
                            DragDrop?.Invoke(this, de);
                        }
                        else if (type.EqualsIgnoreCase("DoubleClick"))
                        {
                            // element is the tag name the double-click script sends; DoubleClick
                            // is a plain EventHandler, so subscribers receive the
                            // DocumentEventArgs as EventArgs and must cast it.
                            var element = data.ConvertJsonString("element");
                            DocumentEventArgs args = new DocumentEventArgs { EventType = type, X = x, Y = y, Contents = element };
                            DoubleClick?.Invoke(this, args);                            
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Internal MouseDown hook attached in OnInitializationCompleted. It asks the page for its
        /// scroll offsets and document extent, then stores the vertical offset under the message
        /// source URL for later restoration after Back.
        /// </summary>
        private async void OnMouseDownWebView2(object sender, DocumentEventArgs e)
        {
            string script = @"(function() {
                                var body = document.body;
                                var html = document.documentElement;
                                var width = Math.max(body.scrollWidth, body.offsetWidth, html.clientWidth, html.scrollWidth, html.offsetWidth);
                                var height = Math.max(body.scrollHeight, body.offsetHeight, html.clientHeight, html.scrollHeight, html.offsetHeight);
                                return {
                                    scrollX: window.scrollX, 
                                    scrollY: window.scrollY,
                                    scrollWidth: width,
                                    scrollHeight: height
                                };
                            })();";
            try
            {
                // ExecuteScriptAsync returns the script's result as JSON text, so the returned
                // object arrives as a JSON object string for JsonParser.
                var result = await _coreWeb?.ExecuteScriptAsync(script);
                JsonObject jsobj = JsonParser.ParseString(result);
                if (jsobj != null)
                {
                    jsobj.ConvertJsonValue("scrollY", out int scrollY);
                    // When the page is not scrolled, the click position stands in for it: a
                    // mousedown at clientY 215 stores 215 - 15 = 200.
                    if (scrollY <= 0)
                    {
                        scrollY = e.Y - 15;
                    }
                    if (e.Contents != null)
                    {
                        _historyPosition?.AddValue(e.Contents.ToString(), scrollY);
                    }
                    LogContext.Log($"Internal Result:{result}, ({e.X}, {e.Y}), ScrollPosition={scrollY}", "InternalExecuteScript");
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Called from OnContentLoading when DoubleClick has subscribers. It adds a dblclick
        /// listener to the current document that posts coordinates and the target's tag name; each
        /// call adds one more listener.
        /// </summary>
        internal async void InjectJsDoubleClickEvent()
        {
            string js = @"(function() {
                document.addEventListener('dblclick', function(event) {
                    window.chrome.webview.postMessage({
                        type: 'DoubleClick',
                        x: event.clientX,
                        y: event.clientY,
                        element: event.target.tagName
                    });
                })})();";
            if (!js.IsEmpty())
            {
                await _coreWeb.ExecuteScriptAsync(js);
            }
        }
        #endregion
        /// <summary>
        /// Get the Html Element's contents from underlying Cefsharp browser
        /// </summary>        
        public event EventHandler<string> GotDocumentElement;
        /// <summary>
        /// Runs a query script and raises GotDocumentElement with the result; nothing is raised
        /// when _coreWeb is null or the result is empty. The result is JSON-encoded, so a string
        /// comes back inside double quotes, and those are removed. For example "\"abc\"" becomes
        /// abc; escapes inside the text stay as JSON escapes.
        /// </summary>
        private async void ExecuteHtmlBody(string script)
        {
            var html = _coreWeb == null ? null : await _coreWeb.ExecuteScriptAsync(script);
            if (!html.IsEmpty())
            {
                try
                {
                    // TrimStart drops every leading quote, not just one.
                    html = html.TrimStart('\"');
                    var endIdx = html.LastIndexOf('\"');
                    // Text is cut at the last remaining quote. If no quote remains after the first
                    // character, the string is kept as it is.
                    if (endIdx > 0)
                    {
                        html = html.Substring(0, endIdx);
                    }
                }
                catch
                {

                }
                GotDocumentElement?.Invoke(this, html);
            }
        }
        /// <summary>
        /// Makes a value fit inside the single-quoted JavaScript literals built by the element
        /// helpers. Backslashes are doubled first so the backslashes added for quotes and line
        /// breaks are not doubled again; it's becomes it\'s. A null value returns null, which
        /// interpolates as empty text.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
        /// <summary>
        /// The value of the first element with the given class is not returned here; it arrives
        /// later through GotDocumentElement, after the script finishes.
        /// </summary>
        public void GetInputElemByClassName(string tag)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    var jscript = $"(function(){{ var elm = document.getElementsByClassName('{EscapeJsString(tag)}');if (elm) {{ return elm[0].value;}}; return '';}})()";
                    ExecuteHtmlBody(jscript);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same delivery as above, reading the value of the first input element in the document.
        /// </summary>
        public void GetInputElemByTagName()
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    var jscript = $"(function(){{ var elm = document.getElementsByTagName('input');if (elm) {{ return elm[0].value;}}; return '';}})()";
                    ExecuteHtmlBody(jscript);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reads innerText instead of value, delivered through GotDocumentElement.
        /// </summary>
        public void GetElemInnerTextByClassName(string tag)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    var jscript = $"(function(){{ var elm = document.getElementsByClassName('{EscapeJsString(tag)}');if (elm) {{ return elm[0].innerText;}}; return '';}})()";
                    ExecuteHtmlBody(jscript);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes the value of the first input element. The script call is started and not awaited,
        /// so this returns before the page changes and script errors are not seen here.
        /// </summary>
        public void SetInputElemByTagName(string value)
        {

            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    var jscript = $@"(function(){{ var elm = document.getElementsByTagName('input'); if (elm) {{ elm[0].value = '{EscapeJsString(value)}'; }};}})()";
                    _coreWeb?.ExecuteScriptAsync(jscript);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes value on the first element of the class, started without awaiting; both the class
        /// name and the value go through EscapeJsString.
        /// </summary>
        public void SetInputElemByClassName(string tag, string value)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    var jscript = $@"(function(){{ var elm = document.getElementsByClassName('{EscapeJsString(tag)}'); if (elm) {{ elm[0].value = '{EscapeJsString(value)}'; }};}})()";
                    _coreWeb?.ExecuteScriptAsync(jscript);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes innerText on the first element of the class, started without awaiting.
        /// </summary>
        public void SetElemInnerTextByClassName(string tag, string value)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    var jscript = $@"(function(){{ var elm = document.getElementsByClassName('{EscapeJsString(tag)}'); if (elm) {{ elm[0].innerText = '{EscapeJsString(value)}'; }};}})()";
                    _coreWeb?.ExecuteScriptAsync(jscript);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds the hidden, white-backed loading image, centred on the control's current size.
        /// AddControl adds it as a child. If building fails, the error is logged and _picLoading
        /// stays null, which the callers check.
        /// </summary>
        private void InitialLoadingGif()
        {
            try
            {
                _picLoading = new PictureBox();
                ((ISupportInitialize)(_picLoading)).BeginInit();
                _picLoading.BackgroundImageLayout = ImageLayout.Stretch;
                _picLoading.Image = Properties.Resources.loading_16;
                _picLoading.Size = new Size(LOADING_GIF_SIZE, LOADING_GIF_SIZE);
                _picLoading.Location = new Point((this.Width - LOADING_GIF_SIZE) / 2, (this.Height - LOADING_GIF_SIZE) / 2);
                _picLoading.TabStop = false;
                _picLoading.Name = "Loading_Picture";
                _picLoading.TabIndex = 1;
                _picLoading.Visible = false;
                _picLoading.BackColor = Color.White;
                ((ISupportInitialize)(_picLoading)).EndInit();
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InitialLoadingGif));
            }
        }
        /// <summary>
        /// Adds the loading image and then the host to this control, with drawing turned off on
        /// both handles and layout suspended. The finally block turns drawing back on and resumes
        /// layout even when adding fails.
        /// </summary>
        private void AddControl()
        {            
            this.SuspendLayout();
            this.Handle.Redraw(false);
            try
            {
                // https://social.msdn.microsoft.com/Forums/vstudio/en-US/02441b18-6605-4f46-9f3d-c1e0c7db1af6/windows-forms-layout-problems-using-dynamically-added-usercontrols?forum=winforms
                _webView?.Handle.Redraw(false);
                ((ISupportInitialize)(_webView)).BeginInit();
                // CreateControl forces this control's handle to exist before the children are
                // added through InvokeOnUiThreadIfRequired.
                this.CreateControl();
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    if (_picLoading != null)
                    {
                        this.Controls.Add(this._picLoading);
                    }
                    this.Controls.Add(_webView);
                });
                ((ISupportInitialize)(_webView)).EndInit();
                LogContext.Log($"Adding WebView2 to parent container");
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(AddControl));
            }
            finally
            {
                // Drawing is turned back on for the child first and then for this control;
                // ResumeLayout(true) then runs a pending layout pass.
                _webView?.Handle.Redraw(true);
                this.Handle.Redraw(true);
                this.ResumeLayout(true);
            }
        }
        /// <summary>
        /// Shows the loading image on top when true (at navigation start or on a message while
        /// AllowEmbedLoading is set) and hides it behind the page when false (after completion or
        /// DOM load). Nothing happens when ShowLoadingWait is off or the image is gone.
        /// </summary>
        private void SendImageToBackOrFront(bool bIsFront)
        {
            if (_bIsShowGif && _picLoading != null)
            {
                if (_picLoading != null)
                {
                    this.InvokeOnUiThreadIfRequired(() =>
                    {
                        if (bIsFront)
                        {
                            _picLoading?.BringToFront();
                        }
                        else
                        {
                            _picLoading?.SendToBack();
                        }
                        _picLoading.Visible = bIsFront;
                    });
                    // Without AllowEmbedLoading, the first hide also sets ShowLoadingWait to
                    // false, which removes and disposes the image, so it appears only until the
                    // first page loads.
                    if (!bIsFront && !AllowEmbedLoading)
                    {
                        this.ShowLoadingWait = false;
                    }
                }
            }
        }
        /// <summary>
        /// Only acts when browser logging is on or web security is disabled; it finds the browser
        /// process by id and hides its main window if that process has one. A null _coreWeb makes
        /// the int cast throw, and that error is logged like any other failure.
        /// </summary>
        private void HideMsEdgeWebView2ExeWindows()
        {
            if (CefSharpSetting.LogSeverity != CefLogSeverity.Disable || CefSharpSetting.DisabledWebSecurity)
            {
                try
                {
                    var processId = (int)_coreWeb?.BrowserProcessId;
                    LogContext.Log($"WebView2 ProcessId={processId}", nameof(HideMsEdgeWebView2ExeWindows));
                    using (Process mswebview2exe = Process.GetProcessById(processId))
                    {
                        var ptr = mswebview2exe.MainWindowHandle;
                        if (ptr != IntPtr.Zero)
                        {
                            NativeMethods.ShowWindow(ptr, (int)NativeMethods.ShowWindowType.SW_HIDE);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogContext.Log(ex, nameof(HideMsEdgeWebView2ExeWindows));
                }
            }
        }
        #region Override Property
        /// <summary>
        /// Overridden so AllowDrop also sets AllowWebBrowserDrop. Before the host exists, only the
        /// base flag changes.
        /// </summary>
        public override bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
                this.AllowWebBrowserDrop = value;
            }
        }
        #endregion
        #region Private Function
        /// <summary>
        /// The parent's Tag is treated as its remembered size, so it must hold a Size for the cast
        /// to succeed. The Tag is only replaced when it already holds a value and that value
        /// differs from the new size.
        /// </summary>
        private void UpdateParentSize(Size value)
        {
            if (this.Parent != null && this.Parent.Tag != null)
            {
                if (!((Size)this.Parent.Tag).Equals(value))
                {
                    this.Parent.Tag = value;
                }
            }
        }
        /// <summary>
        /// Runs both setters in one synchronous UI-thread call: the base property first, then the
        /// mirrored host property, which is skipped when null.
        /// </summary>
        private void UpdateWebView(Action setBaseProperty, Action setWebViewProperty)
        {
            this.InvokeSyncOnUiThreadIfRequired(() =>
            {
                setBaseProperty();
                setWebViewProperty?.Invoke();
            });
        }
        /// <summary>
        /// Used after an unknown navigation error, a renderer process exit and cache failures. It
        /// stops the current load and goes back to the start URL through NavigateAsync.
        /// </summary>
        private void ReloadWebView()
        {
            this._webView.InvokeOnUiThreadIfRequired(async () =>
            {
                _coreWeb?.Stop();
                await NavigateAsync(this._preInitializeStartUrl);
            });
        }
        #endregion
        #region Override Event
        /// <summary>
        /// Occurs when a control's standard behavior is invoked and that behavior should be customized.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLocationChanged(EventArgs e)
        {
            // Keeps the host filling the client area whenever the control moves; comparing first
            // avoids a redundant Bounds assignment and the layout it causes.
            base.OnLocationChanged(e);
            if (this._webView != null)
            {
                if (!_webView.Bounds.Equals(this.ClientRectangle))
                {
                    this._webView.Bounds = this.ClientRectangle;
                }
            }
        }
        /// <summary>
        /// Passes focus on to the host so keyboard input reaches the page; nothing happens once
        /// Dispose has started.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (!_isDisposed)
            {
                base.OnGotFocus(e);
                _webView?.Focus();
            }
        }
        /// <summary>
        /// Any change of visibility, showing or hiding, stops the page's current load.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            this._webView?.Stop();                
        }
        /// <summary>
        /// Parent detection uses the parent's base type name, so only a class derived directly from
        /// Form counts: a class MainForm : Form gives "Form" and sets _IsParentForm, while a Panel
        /// parent gives "ScrollableControl".
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            var parentType = this.Parent?.GetType();
            string baseName = parentType?.BaseType.Name;
            this._IsParentForm = baseName.EqualsIgnoreCase("Form");
            if (!baseName.IsEmpty())
            {
                LogContext.Log($"Parent:{parentType?.BaseType.FullName}, Parent Size:{this.Parent?.Size}, BaseType.Name:{baseName}, Size:{this.Size}, WebView2 Size:{this._webView?.Size}", "2.OnParentChanged");
            }
            if (_IsParentForm)
            {
                Refresh();
            }
        }
        #endregion
        #region Browser Operations
        /// <summary>
        /// _scrollBack is set only when a back entry exists, so the completion handlers restore the
        /// saved scroll position for the page being returned to.
        /// </summary>
        public void Back()
        {
            this._scrollBack = _webView?.CanGoBack ?? false;
            if (_scrollBack)
            {
                _webView?.GoBack();
            }
            _triggerNavigating = false;
        }
        /// <summary>
        /// Before moving forward, the current page's stored position is reset to 0, and _scrollBack
        /// is cleared so no restoration happens.
        /// </summary>
        public void Forward()
        {
            this._scrollBack = false;
            _historyPosition?.AddValue(_webView?.Source?.AbsoluteUri, 0);
            if (_webView?.CanGoForward ?? false)
            {
                _webView?.GoForward();
            }
        }
        /// <summary>
        /// Script text is passed through CleanJsonForParsing, then started on the host's UI thread
        /// through a synchronous Invoke. The result is not awaited, and failures raised while
        /// marshalling are logged.
        /// </summary>
        public void InvokeScript(string script)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    string javaString = script.CleanJsonForParsing();
                    _webView.Invoke(new MethodInvoker(() =>
                    {
                        _coreWeb?.ExecuteScriptAsync(javaString);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InvokeScript));
            }
        }
        /// <summary>
        /// Passes the method name and arguments to an ExecuteScriptAsync overload on the host,
        /// through the same synchronous Invoke; the result is not awaited.
        /// </summary>
        public void InvokeScript(string method, params object[] args)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    _webView.Invoke(new MethodInvoker(() =>
                    {
                        _webView.ExecuteScriptAsync(method, args);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InvokeScript));
            }
        }
        /// <summary>
        /// Resets the current page's stored position to 0 and clears _scrollBack, so the reload
        /// triggers no scroll restoration.
        /// </summary>
        public void Reload()
        {
            this._scrollBack = false;
            _historyPosition?.AddValue(_webView?.Source?.AbsoluteUri, 0);
            _coreWeb?.Reload();            
        }
        public void Stop()
        {
            _coreWeb?.Stop();
        }        
        /// <summary>
        /// Lazy start-up used by Navigate: the full InitializeAsync sequence runs only while no
        /// core object exists yet.
        /// </summary>
        private async Task InitialAsyncWebView2(string url)
        {
            if (_coreWeb == null)
            {
                LogContext.Log($"Initializing CoreWebView2... Url:{url}");
                await InitializeAsync(url);
            }
        }
        /// <summary>
        /// Navigate web page with url webAddress.
        /// </summary>
        /// <param name="url"></param>        
        public async void Navigate(string url)
        {
            // Navigate does nothing until the global settings are initialized and a URL is given.
            if (CefSharpSetting.IsInitialized == false) return;
            if (url.IsEmpty()) return;
            if (!_triggerNavigating)
            {
                // A navigation not started by a triggerNavigating message resets the stored
                // position for the URL as passed in, before FormatUrl runs, and turns off scroll
                // restoration.
                _historyPosition?.AddValue(url, 0);
                this._scrollBack = false;
            }
            url = url.FormatUrl();
            // Awaiting here means the first Navigate call creates the environment and core object
            // before it navigates; InitializeAsync also records this URL as the start URL.
            await InitialAsyncWebView2(url);
            if (_preInitializeStartUrl.IsEmpty())
            {                
                _preInitializeStartUrl = url;
                if (_webView != null)
                {
                    _webView.Source = new Uri(url, UriKind.Absolute);
                }
            }
            else
            {
                // With a start URL already set, NavigateAsync is used, and this method resumes
                // only after the navigation completes or Dispose releases the wait.
                await NavigateAsync(url);
            }
        }
        /// <summary>
        /// Scroll position movd to pt: The location of the item in the control, relative to the upper-left corner of the control.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public void ScrollTo(Point pt)
        {
            // Only the vertical coordinate is used, and 0 returns early. Point (0, 480) produces
            // window.scrollTo({top: 480, behavior: 'smooth'}). The local async void function lets
            // the script be awaited without making ScrollTo itself async.
            if (pt.Y == 0) return;
            string script = "window.scrollTo({top: " + $"{pt.Y}, " + "behavior: 'smooth'});";
            LogContext.Log($"Scroll:{script}", nameof(ScrollTo));
            try
            {
                ShowScroll();
                async void ShowScroll()
                {
                    if (_coreWeb != null) await _coreWeb.ExecuteScriptAsync(script);
                }
            }
            catch
            {
            }            
        }
        /// <summary>
        /// Opens the Windows Task Manager window for the browser process and its child processes, which includes all iframes, plugins, and other renderer processes.
        /// </summary>
        public void OpenTaskManagerWindow()
        {
            _coreWeb?.OpenTaskManagerWindow();
        }
        /// <summary>
        /// 清除保存的历史用户数据
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        public async void ClearWebView2(DateTime startTime, DateTime endTime)
        {            
            // Clears every profile data kind in the given time range; nothing happens before the
            // core object exists.
            var dataKinds = CoreWebView2BrowsingDataKinds.AllProfile;
            if (_coreWeb != null) await _coreWeb.Profile.ClearBrowsingDataAsync(dataKinds, startTime, endTime);
        }
        #endregion
        #region Public Property
        public bool AllowDownloading
        {
            get;set;
        } = false;
        public virtual bool AllowWebBrowserDrop
        {
            // Reads and writes the host's AllowExternalDrop. It reports false and ignores writes
            // before the host exists.
            get { return _webView != null && _webView.AllowExternalDrop; }
            set
            {
                if (_webView != null)
                {
                    _webView.AllowExternalDrop = value;
                }
            }
        }
        /// <summary>
        /// Get or set the cache path.
        /// </summary>
        public string CachePath
        {
            // InitializeWebView2 overwrites this with the constructor's cache_path, so a value set
            // later only affects environments created afterwards.
            get { return _cachePath; }
            set { _cachePath = value; }
        }
        /// <summary>
        /// Gets or sets the width of the control.
        /// </summary>
        public new int Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                // Width hides the base property with new, so this setter runs only through a
                // WebView2Control-typed reference. It records the size in the parent's Tag first,
                // then sets the control and host widths together on the UI thread.
                UpdateParentSize(new Size(value, this.Height));
                UpdateWebView(() =>
                 {
                     if (base.Width != value)
                     {
                         base.Width = value;
                     }
                 },
                 () =>
                 {
                     if (_webView != null)
                     {
                         this._webView.Width = value;
                     }
                 });
            }
        }
        /// <summary>
        /// Gets or sets the height of the control.
        /// </summary>
        public new int Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                // Same sequence as Width: update the parent's remembered size, then set the base
                // and host heights synchronously on the UI thread.
                UpdateParentSize(new Size(this.Width, value));
                UpdateWebView(() =>
                {
                    if (base.Height != value)
                    {
                        base.Height = value;
                    }
                },
                () =>
                {
                    if (_webView != null)
                    {
                        this._webView.Height = value;
                    }
                });
            }
        }
        /// <summary>
        /// Gets or sets the size of the control.
        /// </summary>
        public new Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                // Only the control's own size is set here; the host follows through OnSizeChanged,
                // which copies the client rectangle to it.
                UpdateParentSize(value);
                base.Size = value;
            }
        }
        public new bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                // A parent that is not a Form gets the same visibility, so hiding the control also
                // hides a containing panel; a Form parent is left alone.
                if (this.Parent != null && !(this.Parent is System.Windows.Forms.Form))
                {
                    this.Parent.Visible = value;
                }
                UpdateWebView(() =>
                {
                    base.Visible = value;
                },
                () =>
                {
                    if (_webView != null)
                    {
                        this._webView.Visible = value;
                    }
                });
            }
        }
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                // The host mirrors the back colour, so the area behind the page matches the
                // control.
                UpdateWebView(() =>
                {
                    base.BackColor = value;
                },
                () =>
                {
                    if (_webView != null)
                    {
                        this._webView.BackColor = value;
                    }
                });
            }
        }
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                UpdateWebView(() =>
                {
                    base.ForeColor = value;
                },
                () =>
                {
                    if (_webView != null)
                    {
                        this._webView.ForeColor = value;
                    }
                });
            }
        }
        /// <summary>
        /// Gets or sets the zoom level multiplier.
        /// </summary>
        public float ZoomFactor
        {
            get
            {
                // Reports 1 before the host exists, and a write is ignored until then; the host's
                // double value is narrowed to float.
                if (_webView != null)
                {
                    return (float)_webView.ZoomFactor;
                }
                return 1;
            }
            set
            {
                if (_webView != null)
                {
                    _webView.ZoomFactor = value;
                }
            }
        }
        public bool CanGoBack
        {
            get
            {
                // Reads from the core object, so it is false before initialization or after
                // disposal.
                return _webView?.CoreWebView2?.CanGoBack ?? false;
            }
        }
        public bool CanGoForward
        {
            get
            {
                return _webView?.CoreWebView2?.CanGoForward ?? false;
            }
        }
        /// <summary>
        /// Determines whether the navigation is canceled, the default value is false.
        /// </summary>
        [DefaultValue(false)]
        public bool Cancel
        {
            // This class only ever sets this to true, when OnNavigatingStarting cancels a
            // custom-protocol navigation or any navigation during the file-drop state.
            get;set;
        } = false;
        /// <summary>
        /// Determines whether the debug log is print, the default value is false.
        /// </summary>
        [DefaultValue(false)]
        public bool IsDebugLog
        {
            get; set;
        } = false;
        /// <summary>
        /// The Source Url.
        /// </summary>
        public string Url
        {
            // Updated from Source.AbsoluteUri at every main navigation completion outside the
            // file-drop state, before success is checked, so failed navigations update it too.
            get;
            private set;
        }
        /// <summary>
        /// Determines whether the default context menu appears when a user right clicks the webpage, the default value is false.
        /// </summary>
        [DefaultValue(false)]
        public bool EnableDefaultContextMenu
        {
            // Read once in InitializeCoreWebView2Setting. Setting IsWebBrowserContextMenuEnabled
            // to true forces this back to false.
            get; set;
        }
        /// <summary>
        /// Determines whether the Browser Shortcuts are enabled, if enabled CTRL + R / F5 can be used to refresh the browser
        /// the default value is true.
        /// </summary>
        [DefaultValue(true)]
        public bool WebBrowserShortcutsEnabled
        {
            // Read once in InitializeCoreWebView2Setting; browser accelerator keys are on when
            // this or CefSharpSetting.IsDebug is true.
            get;set;
        }
        /// <summary>
        /// Set control size don't change its parent container size, the default value is false.
        /// </summary>
        public bool KeepParentSize
        {
            // When false, OnSizeChanged resizes the parent to match this control after computing
            // the control's own size.
            get;set;
        } = false;        
        /// <summary>
        /// Gets or sets an object to contain data about the control.
        /// </summary>
        public object Tag
        {
            get
            {
                return base.Tag;
            }
            set
            {
                base.Tag = value;
            }
        }
        /// <summary>
        /// Determines whether to use Google Analytics, the default value is false.
        /// </summary>
        [DefaultValue(false)]
        public bool UsedGoogleAnalytics
        {
            get; set;
        }        
        /// <summary>
        /// List of paths to web files to preload on the browser to load faster, actions will show as you type the url.
        /// E.g. "~/images/*.png", "www.google.com/assets/*.js", "http://www.aol.com/*.gif"
        /// </summary>
        public List<string> ResourcesToPreload { get; set; }
        [DefaultValue(true)]
        public bool ShowLoadingWait
        {
            // The getter is private; callers can only set the flag.
            private get 
            {
                return _bIsShowGif;
            }
            set
            {
                _bIsShowGif = value;
                if (_picLoading != null)
                {
                    // Setting true only changes the visibility of an image that still exists; it
                    // does not create a new one once the image has been removed.
                    if (_bIsShowGif)
                    {
                        this.InvokeOnUiThreadIfRequired(() =>
                        {
                            _picLoading.Visible = value;
                        });
                    }
                    else
                    {
                        // Setting false removes and disposes the image permanently; after that,
                        // SendImageToBackOrFront has nothing to show.
                        Controls.Remove(_picLoading);
                        _picLoading.Dispose();
                        _picLoading = null;
                    }
                }
            }
        }
        [DefaultValue(false)]
        public bool AllowEmbedLoading
        {
            // When true, the loading image survives being hidden, and every web message from the
            // page shows it again through OnReceivedMessage.
            get; set;
        }
        [DefaultValue(false)]
        public bool InnerFormatJson
        {
            // Stored in the process-wide CefSharpSetting, so it is shared by every control.
            get { return CefSharpSetting.InnerFormatJson; }
            set
            {
                CefSharpSetting.InnerFormatJson = value;
            }
        }
        /// <summary>
        /// Gets the default size of the control.
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                // Designer default of 100x100 pixels used when no size is given.
                return new Size(100, 100);
            }
        }
        /// <summary>
        /// Determines whether the Document is resized, the default value is true.
        /// </summary>
        [DefaultValue(true)]
        public bool IsResized { get; set; } = true;
        #endregion
        #region Public event
        //    item1 = Message from underlying Cefsharp browser
        public new event BaseBrowserUserControl.NewMessageHandler NewMessage;
        //    Navigated,when the browser completes loading a web page.
        public new event EventHandler<WebNavigatedEventArgs> Navigated;
        //    Navigating,when the browser is navigating to a web page.
        public new event EventHandler<WebNavigatingEventArgs> Navigating;
        //    Error,when browser request error.  
        public new event EventHandler<LoadErrorEventArgs> NavigateError;
        //    LoadingStateChanged,when loading state changed.
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        //    ProgressChanged,when loading progress changed.
        public new event BaseBrowserUserControl.WebBrowserProgressHandler ChangedProgress;
        //    OnDocumentAvailableMainFrame,when the main frame document is available.
        public new event EventHandler OnDocumentAvailableMainFrame;
        //    Uncaught js error arise.         
        public new event EventHandler<UncaughtEventArgs> UncaughtError;

        #endregion
        #region Webview2 Options
        /// <summary>
        /// Enabling the custom menu turns EnableDefaultContextMenu off. CreateCustomContextMenu
        /// reads the flag only during initialization, and OnContextMenuRequested reads it on every
        /// right click.
        /// </summary>
        [DefaultValue(false)]
        /// <summary>
        /// Determines whether the default web browser context menu is enabled, the default value is false.
        /// Use the property to determine whether the context menu is enabled, if you don't enable the default context menu.
        /// </summary>
        public bool IsWebBrowserContextMenuEnabled
        {
            get
            {
                return _enabledContextMenu;
            }
            set
            {
                if (value)
                {
                    this.EnableDefaultContextMenu = false;
                }
                this._enabledContextMenu = value;
            }
        }
        /// <summary>
        /// Gets or sets Object repository.
        /// </summary>
        public IMenuObjectRepository MenuObjectRepository { get; set; }
        #endregion
        /// <summary>
        /// Subtracted from the grandparent's size or the parent's remembered size in OnSizeChanged;
        /// with a grandparent of 800x600 and BodySize 0x40, the control becomes 800x560.
        /// </summary>
        public Size BodySize
        {
            get;set;
        } = Size.Empty;
        public bool ScrollBarsEnabled { get; set; } = true;
        #region Constructor
        /// <summary>
        /// Without initialized global settings, the constructor returns at once, leaving no host,
        /// no wait event and no child controls.
        /// </summary>
        internal WebView2Control(string url, int width, int height, string cache_path)
        {
            try
            {
                if (!CefSharpSetting.IsInitialized)
                {
                    return;
                }
                LogContext.Log("WebView2Control Constructor", "ctor");
                // Starts signalled, so nothing blocks until NavigateAsync resets it.
                _webView2AsyncWait = new AutoResetEvent(true);
                _preInitializeStartUrl = url;
                _isDisposed = false;

                this.SetStyle(ControlStyles.UserPaint |
                    ControlStyles.ResizeRedraw |
                    ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.OptimizedDoubleBuffer, true);
                this.UpdateStyles();
                this.Location = Point.Empty;
                this.Size = new Size(width, height);
                this.Name = "WebView2Control";
                this.Tag = null;
                this.DoubleBuffered = true;
                // Runs before the host exists, so only the base flag is cleared here.
                this.AllowDrop = false;
                this.Visible = true;
                this.Dock = DockStyle.Fill;
                // InitializeWebView2 is async void and runs synchronously up to its first await,
                // which comes after _webView is created. AddControl below therefore has a host to
                // add, while the rest of initialization finishes later.
                InitializeWebView2(url, cache_path);                
                if (_bIsShowGif)
                {
                    InitialLoadingGif();
                }
                // Set after the host exists, so UpdateWebView gives the host the same white
                // background.
                this.BackColor = Color.White;
                AddControl();                
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(WebView2Control));
            }
        }
        #endregion
        #region Private Event
        private void OnEnvironmentBrowserProcessExited(object sender, CoreWebView2BrowserProcessExitedEventArgs e)
        {
            LogContext.Log($"BrowserProcessExitKind={e.BrowserProcessExitKind}, BrowserProcessId={e.BrowserProcessId}", nameof(OnEnvironmentBrowserProcessExited));
        }
        /// <summary>
        /// Decides which keys the host marks as handled. Ctrl with A, C, V or X passes through;
        /// every other Ctrl combination and every Alt combination is handled. Plain keys are
        /// handled except F12, so F5 alone is handled while F12 is not.
        /// </summary>
        private void OnWebViewKeyDown(object sender, KeyEventArgs e)
        {
            // prevent call to parent, but stops browser ctrl+c, ctrl+v, ctrl+a 
            if (e.Control)
            {
                if (e.KeyCode == Keys.A || e.KeyCode == Keys.C || e.KeyCode == Keys.V || e.KeyCode == Keys.X)
                {
                    e.Handled = false;
                    return;
                }
                e.Handled = true;
            }
            else if (e.Alt)
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = e.KeyCode != Keys.F12;
            }
        }

        /// <summary>
        /// Hooked before EnsureCoreWebView2Async. It applies settings and registers the host
        /// object, as InitializeAsync also does, then unsubscribes itself so it runs once. The
        /// internal mouse-down hook is attached only when MouseDownWebView2 has no subscribers yet,
        /// so repeated runs do not add it twice.
        /// </summary>
        private void OnInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                InitializeCoreWebView2Setting();
                AddRemoteObject("TBWebView", new BindingJsObject(this) { Name = "TBWebViewBindingJavaScript" });
                _webView.CoreWebView2InitializationCompleted -= OnInitializationCompleted;
                // Window hiding is skipped when the environment's browser version equals
                // EdgeView.__WIN7_EDGEWEBVIEW_VERSION__.
                if (!_webView2Environment.BrowserVersionString.EqualsIgnoreCase(EdgeView.__WIN7_EDGEWEBVIEW_VERSION__))
                {
                    HideMsEdgeWebView2ExeWindows();
                }
                if (MouseDownWebView2 == null)
                {
                    MouseDownWebView2 += OnMouseDownWebView2;
                }
            }
            else
            {
                LogContext.Log($"WebView2 creation failed with exception:{e.InitializationException}");
            }
        }
        /// <summary>
        /// Handles main-frame navigation starts. It cancels custom-protocol and file-drop
        /// navigations, limits redirect chains, and for any other start shows the loading image and
        /// reports progress 0.1 and a loading state. Navigating is raised except for empty, blank
        /// and script-void URIs.
        /// </summary>
        private void OnNavigatingStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            _navdateTime = DateTime.Now;
            #region Perform various operation
            if (e.Uri.StartsWithIgnoreCase(EdgeView.__WELMERO_PROTOCOL__) || _isFileProtocolDrop)
            {
                e.Cancel = true;
                this.Cancel = true;
            }
            else
            {
                // A redirect hop returns before any progress or events. With MaxRetryCount 3, the
                // counter reaches 4 on the fourth consecutive redirect and that one is cancelled.
                if (e.IsRedirected)
                {
                    this._redirectCount++;
                    if (this._redirectCount > MaxRetryCount)
                    {
                        e.Cancel = true;
                    }
                    return;
                }
                this._redirectCount = 0;
                SendImageToBackOrFront(true);
                var webView = (WebView2)sender;
                OnChangedProgress(0.1);
                OnLoadingStateChanged(new LoadingStateChangedEventArgs(webView.CanGoBack, webView.CanGoForward, true));
                // Remembered so that OnNavigatedCompleted can treat a failure of these two
                // protocols as no error.
                _isAirdroidProtocol = e.Uri.StartsWithIgnoreCase(EdgeView.__AIRDROID_PROTOCOL__) || e.Uri.StartsWithIgnoreCase(EdgeView.__WEIXIN_PROTOCOL__);
                if (!e.Uri.IsEmpty() && !e.Uri.EqualsIgnoreCase(EdgeView.__ABOUT_BLANK__) && !e.Uri.EqualsIgnoreCase(EdgeView.__JS_VOID__))
                {
                    this.OnNavigating(new WebNavigatingEventArgs(e.Uri, webView.CanGoBack, webView.CanGoForward));
                }
            }
            #endregion
            // The log line is written on every path, including cancelled starts; redirect hops
            // return before it.
            StringBuilder sb = new StringBuilder();
            sb.Append($"Control Name:{this.Name}==>")
                .Append($"Navigating: Uri={e.Uri}, ")
                .Append($"NavigationId={e.NavigationId}, ")
                .Append($"IsRedirected={e.IsRedirected}, ")
                .Append($"IsUserInitiated={e.IsUserInitiated}, ");
            LogContext.Log($"{sb}", nameof(OnNavigatingStarting));
        }

        /// <summary>
        /// Handles main-frame completion and releases NavigateAsync's wait on every path. Success
        /// reports progress 1, the loading state, document availability and Navigated, then
        /// restores scroll after Back. Failure maps WebErrorStatus to a CefErrorCode and text and
        /// raises NavigateError; statuses not listed keep None and the text "None".
        /// </summary>
        private void OnNavigatedCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // In the file-drop state, completion only releases the wait; Url, the loading image
            // and the events stay as they were.
            if (this._isFileProtocolDrop)
            {
                _webView2AsyncWait?.Set();
                return;
            }
            var webView = (WebView2)sender;
            string srcUrl = webView.Source.AbsoluteUri;
            this.Url = srcUrl;
            #region Url dragged as a file or not.
            // The file-drop state starts when a file URL loads while external drops are allowed;
            // from then on the file-drop checks in the other handlers stop their work.
            _isFileProtocolDrop = srcUrl.StartsWithIgnoreCase(EdgeView.__FILE_PROTOCOL__) && AllowWebBrowserDrop;
            #endregion
            SendImageToBackOrFront(false);
            // Looks up the position stored for the completed URL; it is only used when _scrollBack
            // is set.
            var scrollY = _historyPosition.GetValue(srcUrl);
            StringBuilder sb = new StringBuilder();
            sb.Append($"Control Name:{this.Name}==>")
                .Append($"Navigated: Uri={srcUrl}, ")
                .Append($"NavigationId={e.NavigationId}, ")
                .Append($"Scroll Position={scrollY}, ")
                .Append($"Scroll Back={_scrollBack}");
            LogContext.Log($"{sb}", nameof(OnNavigatedCompleted));
            if (e.IsSuccess)
            {
                OnChangedProgress(1);
                OnLoadingStateChanged(new LoadingStateChangedEventArgs(webView.CanGoBack, webView.CanGoForward, false));
                OnDocumentAvailable(sender, null);
                OnNavigated(new WebNavigatedEventArgs(webView.Source.AbsoluteUri, webView.CanGoBack, webView.CanGoForward, e.HttpStatusCode));
                if (_scrollBack)
                {
                    ScrollTo(new Point(0, scrollY));
                }
            }
            else
            {
                // A failed custom-protocol navigation raises no error event and returns after
                // releasing the wait.
                if (this._isAirdroidProtocol) { _webView2AsyncWait?.Set(); return; }
                CefErrorCode cefErrorCode = CefErrorCode.None;
                string strErrorText = "None";
                switch (e.WebErrorStatus)
                {
                    // Only the Unknown status also triggers a reload of the start URL; the other
                    // statuses just report.
                    case CoreWebView2WebErrorStatus.Unknown:
                        cefErrorCode = CefErrorCode.None;
                        strErrorText = "Indicates that an unknown error occurred.";
                        this.ReloadWebView();
                        break;
                    case CoreWebView2WebErrorStatus.CannotConnect:
                        cefErrorCode = CefErrorCode.ConnectionFailed;
                        strErrorText = "Indicates that a connection to the destination was not established.";
                        break;
                    case CoreWebView2WebErrorStatus.ConnectionAborted:
                        cefErrorCode = CefErrorCode.ConnectionAborted;
                        strErrorText = "A connection timed out as a result of not receiving an ACK for data send";
                        break;
                    case CoreWebView2WebErrorStatus.Disconnected:
                        cefErrorCode = CefErrorCode.InternetDisconnected;
                        strErrorText = "The Internet connection has been lost";
                        break;
                    case CoreWebView2WebErrorStatus.ConnectionReset:
                        cefErrorCode = CefErrorCode.ConnectionReset;
                        strErrorText = "A connection was reset";
                        break;
                    case CoreWebView2WebErrorStatus.ServerUnreachable:
                        cefErrorCode = CefErrorCode.AddressUnreachable;
                        strErrorText = "The IP address is unreachable";
                        break;
                    case CoreWebView2WebErrorStatus.Timeout:
                        cefErrorCode = CefErrorCode.TimedOut;
                        strErrorText = "Indicates that the connection has timed out.";
                        break;
                    case CoreWebView2WebErrorStatus.UnexpectedError:
                        cefErrorCode = CefErrorCode.Unexpected;
                        strErrorText = "Indicates that an unexpected error occurred.";
                        break;
                    case CoreWebView2WebErrorStatus.RedirectFailed:
                        cefErrorCode = CefErrorCode.InvalidRedirect;
                        strErrorText = "Indicates that the request redirect failed.";
                        break;
                }                    
                OnNavigateError(new LoadErrorEventArgs(cefErrorCode, strErrorText, webView.Source.OriginalString));
                LogContext.Log($"Control Name:{Name}==>Navigated Original Url: {webView.Source.OriginalString}, ErrorText: {strErrorText}, WebErrorStatus: {e.WebErrorStatus}", nameof(OnNavigateError));
            }
            LogContext.LogTimeDifference(_navdateTime, $"Control Name:{Name}'s, NavigationId={e.NavigationId} {nameof(OnNavigatedCompleted)}");
            // Releases any NavigateAsync caller waiting on this navigation.
            _webView2AsyncWait?.Set();
        }
        /// <summary>
        /// Frame navigations are used as a message channel. URIs with two of the custom prefixes
        /// are forwarded whole through OnSendMessage, the third prefix is parsed into JSON first,
        /// and about:blank frame navigations are cancelled. Nothing happens in the file-drop state.
        /// </summary>
        private void OnFrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (this._isFileProtocolDrop) return;
            var msg = e.Uri;
            if (msg.IsEmpty()) return;
            if (msg.StartsWithIgnoreCase(EdgeView.__WELMERO_PROTOCOL__) || msg.StartsWithIgnoreCase(EdgeView.__WEIXIN_PROTOCOL__))
            {
                OnSendMessage(msg);
            }
            else if (msg.StartsWithIgnoreCase(EdgeView.__AIRDROID_PROTOCOL__))
            {
                try
                {
                    var arr = msg.Replace(EdgeView.__AIRDROID_PROTOCOL__, "").Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
                    if (arr.Length == 1 || arr.Length == 2)
                    {
                        string data = string.Empty;
                        JsonObject jsonData = new JsonObject
                                {
                                    { "action",arr[0] }
                                };
                        if (arr.Length == 2)
                        {
                            // i=120&t=133928658
                            var args = arr[1].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var arg in args)
                            {
                                var pairs = arg.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                                // Pairs must split into exactly two non-empty parts: "k=" and
                                // "a=b=c" are skipped.
                                if (pairs.Length == 2)
                                {
                                    string value = pairs[1];
                                    // Values accepted by IsDigit are stored as numbers through
                                    // Convert2Int; all others are stored as strings.
                                    if (value.IsDigit())
                                    {
                                        int intValue = value.Convert2Int();
                                        jsonData.Add(pairs[0], intValue);
                                    }
                                    else
                                    {
                                        if (value.StartsWithIgnoreCase("http")
                                            || value.StartsWithIgnoreCase("mailto"))
                                        {
                                            // Only values starting with http or mailto are
                                            // URL-decoded; other values are kept percent-encoded.
                                            value = System.Web.HttpUtility.UrlDecode(value);
                                        }
                                        jsonData.Add(pairs[0], value);
                                    }
                                }
                            }
                        }
                        data = JsonParser.SaveString(jsonData);
                        if (!data.IsEmpty())
                        {
                            // The JSON text goes out through OnSendMessage, the same path as the
                            // whole-URI messages above.
                            OnSendMessage(data);
                        }
                    }
                }
                catch
                {
                }
            }
            else if (msg.EqualsIgnoreCase(EdgeView.__ABOUT_BLANK__))
            {
                e.Cancel = true;
            }
            LogContext.Log($"Control Name:{this.Name}, Url={e.Uri}, NavigationId={e.NavigationId}");
        }
        /// <summary>
        /// Subscribed on the core object, so sender is CoreWebView2 and Source is the top
        /// document's URL, not the frame's. It logs failures and, after Back, restores the stored
        /// scroll position again each time a frame finishes.
        /// </summary>
        private void OnFrameNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (this._isFileProtocolDrop)
            {
                return;
            }
            var webview = (CoreWebView2)sender;
            string uri = webview.Source;
            var scrollY = _historyPosition.GetValue(uri);
            if (!(e.IsSuccess))
            {
                LogContext.Log($"Control Name:{this.Name}==>IsSuccess:{e.IsSuccess}, HttpStatusCode:{e.HttpStatusCode}, " +
                    $"WebErrorStatus:{e.WebErrorStatus}, Scroll Position:{scrollY}, Scroll Back:{this._scrollBack}, Url:{uri}");
            }
            if (_scrollBack)
            {
                ScrollTo(new Point(0, scrollY));
            }
            LogContext.Log($"Control Name:{this.Name}, Url={uri}, NavigationId={e.NavigationId}");
        }
        /// <summary>
        /// Runs as each new document starts loading. Unless returning through Back, it re-injects
        /// the mouse and drag scripts; this happens before the file-drop check, so
        /// DocumentCompleted is raised even in that state. The double-click script is added only
        /// when DoubleClick has subscribers.
        /// </summary>
        private void OnContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            if (!_scrollBack)
            {
                if (AllowMouseDown || AllowDrop || AllowWebBrowserDrop)
                {
                    this.OnBrowserDocumentCompleted();
                }
            }
            if (this._isFileProtocolDrop)
            {
                return;
            }
            if (DoubleClick != null)
            {
                InjectJsDoubleClickEvent();
            }
            OnChangedProgress(1);
            if (IsDebugLog)
            {
                LogContext.Log($"Control Name:{this.Name}, NavigationId={e.NavigationId}, IsErrorPage={e.IsErrorPage}");
            }
            LogContext.LogTimeDifference(_navdateTime, $"Control Name:{this.Name}'s, NavigationId={e.NavigationId} {nameof(OnContentLoading)}");
        }
        /// <summary>
        /// Hides the loading image and reports full progress once the DOM is parsed, which can be
        /// before NavigationCompleted; nothing happens in the file-drop state.
        /// </summary>
        private void OnDOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            if (this._isFileProtocolDrop)
            {
                return;
            }
            SendImageToBackOrFront(false);
            OnChangedProgress(1);
            LogContext.LogTimeDifference(_navdateTime, $"Control Name:{this.Name}'s, NavigationId={e.NavigationId} {nameof(OnDOMContentLoaded)}");
        }

        /// <summary>
        /// Posting to the current SynchronizationContext runs ClickDocument after this event
        /// handler returns, on the same UI context, so user handlers do not run inside the WebView2
        /// callback.
        /// </summary>
        private void OnReceivedMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {   
            LogContext.Log($"AllowWebBrowserDrop={AllowWebBrowserDrop}, Source={e.Source}, WebMessageAsJson={e.WebMessageAsJson},");
            if (this.AllowEmbedLoading)
            {
                SendImageToBackOrFront(true);
            }
            SynchronizationContext.Current.Post((_) =>
            {
                this.ClickDocument(e.Source, e.WebMessageAsJson);
            }, null);
        }
        /// <summary>
        /// Logs every process failure; only a renderer process exit triggers a reload of the start
        /// URL.
        /// </summary>
        private void OnProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"ExitCode={e.ExitCode}, ProcessFailedKind={e.ProcessFailedKind}")
                  .AppendLine($"FailureSourceModulePath={e.FailureSourceModulePath}")
                  .AppendLine($"ProcessDescription={e.ProcessDescription}")
                  .AppendLine($"Reason={e.Reason}");
                LogContext.Log($"{sb}", nameof(OnProcessFailed));
                if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited)
                {
                    ReloadWebView();
                }
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(OnProcessFailed));
            }
        }
        /// <summary>
        /// Replaces the browser's menu items with the items of the control's ContextMenuStrip when
        /// the custom menu is enabled. The deferral keeps the menu from showing until the list is
        /// rebuilt. Menu items become command items with a PNG image stream, separators stay
        /// separators, and any other kind of strip item is skipped.
        /// </summary>
        private void OnContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            if (IsWebBrowserContextMenuEnabled && ContextMenuStrip != null)
            {
                using (var deferral = e.GetDeferral())
                {
                    try
                    {
                        // Items are removed from the end until the list is empty, which leaves cnt
                        // at -1.
                        int cnt = e.MenuItems.Count - 1;
                        while (cnt >= 0)
                        {
                            e.MenuItems.RemoveAt(cnt);
                            cnt = e.MenuItems.Count - 1;
                        }
                        foreach (ToolStripItem item in ContextMenuStrip.Items)
                        {
                            CoreWebView2ContextMenuItem webMenuItem = null;
                            if (item is ToolStripMenuItem)
                            {
                                var stream = item.Image?.GetStream(System.Drawing.Imaging.ImageFormat.Png);
                                webMenuItem = _webView2Environment.CreateContextMenuItem(item.Text, stream, CoreWebView2ContextMenuItemKind.Command);
                                // Only items whose Name is in the repository's MenuMethods get a
                                // CommandId mapping; other items still show but do nothing when
                                // selected.
                                if (MenuObjectRepository?.MenuMethods?.ContainsKey(item.Name) == true)
                                {
                                    var obj = MenuObjectRepository.MenuMethods[item.Name];
                                    if (_menuMethods != null)
                                    {
                                        if (!_menuMethods.ContainsKey(webMenuItem.CommandId))
                                        {
                                            _menuMethods?.Add(webMenuItem.CommandId, obj);
                                        }
                                        else
                                        {
                                            _menuMethods[webMenuItem.CommandId] = obj;
                                        }
                                    }
                                }
                                webMenuItem.CustomItemSelected += OnCustomItemSelectedMenuItem;
                            }
                            else if (item is ToolStripSeparator)
                            {
                                webMenuItem = _webView2Environment.CreateContextMenuItem(item.Text, null, CoreWebView2ContextMenuItemKind.Separator);
                            }
                            if (webMenuItem != null)
                            {
                                // Pre-incrementing from -1 inserts items in strip order: a strip
                                // of [Copy, separator, Paste] lands at positions 0, 1 and 2.
                                e.MenuItems.Insert(++cnt, webMenuItem);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogContext.Log(ex, nameof(OnContextMenuRequested));
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the selected item's CommandId and, when its entry has a value, passes the
        /// entry's key and value to the repository's TryCallMethodAsync without awaiting it.
        /// </summary>
        private void OnCustomItemSelectedMenuItem(object sender, object e)
        {
            CoreWebView2ContextMenuItem menuItem = (CoreWebView2ContextMenuItem)sender;
            if (_menuMethods.TryGetValue(menuItem.CommandId, out KeyValuePair<string, object> obj) && obj.Value != null)
            {
                this.MenuObjectRepository.TryCallMethodAsync(obj.Key, obj.Value);
            }
        }
        /// <summary>
        /// Hooked only when debug logging is on or web security is disabled. Marking the request
        /// handled stops a popup window, and a well-formed target URL is loaded in this view
        /// instead.
        /// </summary>
        private void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            using (var deferral = e.GetDeferral())
            {
                LogContext.Log($"Control Name:{this.Name}==>{e.Uri}, Handled={e.Handled}, Name={e.Name}, IsUserInitiated={e.IsUserInitiated}");
                e.Handled = true;
                var url = e.Uri.FormatUrl();
                if (!url.IsEmpty() && Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
                {
                    _webView.Source = new Uri(url);
                }
            }
        }
        private void OnWebView2SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            if (e.IsNewDocument)
            {
                LogContext.Log($"Control Name:{this.Name}==>{e.IsNewDocument}");
            }
        }
        /// <summary>
        /// Logs only responses whose status code is not 200.
        /// </summary>
        private void OnWebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            var response = e.Response;
            if (response != null && response.StatusCode != 200)
            {
                LogContext.Log($"Control Name:{this.Name}==>Uri:{e.Request.Uri}, StatusCode:{response.StatusCode}");
            }
        }
        /// <summary>
        /// Logs certificate errors, then leaves the decision to the browser's default handling.
        /// </summary>
        private void OnWebView2ServerErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            LogContext.Log($"Action={e.Action}, ErrorStatus={e.ErrorStatus}, RequestUri={e.RequestUri}, ServerCertificate={e.ServerCertificate}", nameof(OnWebView2ServerErrorDetected));
            e.Action = CoreWebView2ServerCertificateErrorAction.Default;
        }

        /// <summary>
        /// Logs each request matched by the "*" filter when debug logging or disabled web security
        /// is on; the response line is added only when a response is already set.
        /// </summary>
        private void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var uri = e.Request.Uri;
            if (IsDebugLog || CefSharpSetting.DisabledWebSecurity)
            {
                StringBuilder sb = new StringBuilder(100);
                sb.Append("Control Name:" + this.Name + "==>" + "Request Uri:" + uri + ", ")
                    .Append($"Method:{e.Request.Method}, Resouce Type:{e.ResourceContext}");
                LogContext.Log($"{sb}", nameof(OnWebResourceRequested));
                if (e.Response != null)
                {
                    sb.Append("\tResponse ReasonPhrase:" + e.Response.ReasonPhrase);
                    LogContext.Log($"{sb}", nameof(OnWebResourceRequested));
                }
            }
        }
        #endregion
        #region Invoke
        /// <summary>
        /// These wrappers raise events through EdgeView.UITaskFactory, so subscribers run
        /// asynchronously, after the caller returns; when the factory is null, no event is raised.
        /// </summary>
        private void OnChangedProgress(double progress)
        {
            EdgeView.UITaskFactory?.StartNew(() =>
            {
                this.ChangedProgress?.Invoke(this, progress);                
            });
        }
        private void OnDocumentAvailable(object sender, EventArgs e)
        {
            EdgeView.UITaskFactory?.StartNew(() =>
            {
                this.OnDocumentAvailableMainFrame?.Invoke(sender, e);
            });
        }
        private void OnUncaughtError(object sender, UncaughtEventArgs e)
        {
            EdgeView.UITaskFactory?.StartNew(() =>
            {
                this.UncaughtError?.Invoke(sender, e);
            });
        }
        /// <summary>
        /// Creates the browser environment. The user-data folder is CefSharpSetting.LogFolder
        /// joined with the Md5 of the cache path, or of the fixed text "WebView2Control" when no
        /// path is set. The additional arguments depend on logging and web-security settings. The
        /// first attempt lets the library find the installed runtime, and the fallback uses
        /// CefSharpSetting.BrowserExecutableFolder.
        /// </summary>
        private async Task InitializeWebView2Environment()
        {
            string cachepath = "";
            if (!_cachePath.IsEmpty())
            {
                cachepath = _cachePath.Md5();
            }
            else
            {
                cachepath = "WebView2Control".Md5();
            }
            string md5 = cachepath;
            cachepath = Path.Combine(CefSharpSetting.LogFolder, cachepath);
            #region Create Webview2 instatance
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("--lang=" + CefSharpSetting.LangName + " ");
                sb.Append("--allow-insecure-localhost ")
                  .Append("--disable-breakpad ")
                  .Append("--disable-extensions ")
                  .Append("--disable-plugins ")
                  .Append("--disable-default-apps ")
                  .Append("--disable-sync ")             
                  .Append("--disable-component-update ")                  
                  .Append("--disable-renderer-backgrounding ")
                  .Append("--disable-software-rasterizer ")
                  // The runtime reads only the last --enable-features and --disable-features, so each lists all its features.
                  .Append("--enable-features=msWebView2CancelInitialNavigation,HardwareMediaKeyHandling,msWebView2TextureStream,")
                  .Append("msEnhancedTextContrast,msWebView2CodeCache,UseBackgroundNativeThreadPool,UseNativeThreadPool,VaapiVideoDecoder,")
                  .Append("msDelayLoadAuthenticationManager,msEdgeBestEffortFenceForStartup,BackForwardCache,ThirdPartyStoragePartitioning,")
                  .Append("LightweightMode,IsolateOrigins,SitePerProcess,ProcessPerSite,NetworkServiceInProcessWithoutSandbox ")
                  .Append("--disable-features=TranslateUI,AutofillServerCommunication,msHubApps,msAccountAutoSignIn,msSmartScreenProtection ")
                  .Append("--enable-gpu-rasterization --enable-zero-copy  --ignore-gpu-blocklist ")
                  .Append("/prefetch:7 ")
                  .Append("--use-system-proxy-resolver --winhttp-proxy-resolver ")
                  .Append("--edge-webview-is-background ")
                  .Append("--enable-begin-frame-scheduling ")
                  .Append("--enable-direct-composition ")
                  .Append("--disable-gpu-vsync ")
                  .Append("--no-startup-window ")
                  .Append("--disable-background-timer-throttling ")
                  .Append("--enable-aggressive-domstorage-flushing ")
                  .Append("--disk-cache-size=104857600 ")
                  .Append("--high-dpi-support=1 --force-device-scale-factor=1 ")
                  .Append("--disable-java ")
                  .Append("--disable-blink-features=AutomationControlled ")
                  .Append("--enable-aggressive-domstorage-flushing ")
                  .Append("--thread-priority=high ")
                  .Append("--process-per-site ")
                  .Append("--disable-gpu-watchdog ")
                  .Append("--allow-file-access-from-files ");
                // Web security is turned off process-wide whenever a file named web.dll exists in
                // the current directory. That global flag is read again by
                // HideMsEdgeWebView2ExeWindows, InitializeCoreWebEvents and the web-resource
                // handlers.
                CefSharpSetting.DisabledWebSecurity = File.Exists(Path.Combine(Environment.CurrentDirectory, "web.dll"));
                if (CefSharpSetting.LogSeverity != CefLogSeverity.Disable || CefSharpSetting.DisabledWebSecurity == true)
                {
                    if (CefSharpSetting.DisabledWebSecurity == true)
                    {
                        sb.Append("--allow-running-insecure-content ");
                        sb.Append("--disable-web-security ");
                        sb.Append("--disable-site-isolation-trials ");
                    }
                    // Log files are named from the date in the East-8 time zone plus the folder
                    // hash, giving LogFolder\edge_debug.yyyyMMdd.<md5>.log, so each cache folder
                    // writes its own log.
                    var eastTime = LogContext.ConvertToEast8Time(DateTime.Now);
                    string debugFolder = string.Format("{0}\\edge_debug.{1:yyyyMMdd}", CefSharpSetting.LogFolder, eastTime);
                    string logToFile = "\"" + debugFolder + "." + md5 + ".log\"";
                    sb.Append("--enable-logging --log-file=" + logToFile + " --v=1 ");
                    if (CefSharpSetting.IsDebugNetLog)
                    {
                        // The network log shares the dated prefix but not the hash, so all
                        // controls write to the same JSON file name.
                        string netToFile = "\"" + debugFolder + ".json\"";
                        sb.Append($"--log-net-log={netToFile} --net-log-capture-mode=Everything ");
                    }
                    sb.Append("--webrtc-event-logging");
                }
                else
                {
                    // The logging switch is the last one added; without it the argument string
                    // ends with the trailing space of the previous switch.
                    sb.Append("--disable-logging");
                }
            }
            catch
            {
            }
            #endregion
            #region Create envirment instatance
            var envOptions = new CoreWebView2EnvironmentOptions(null, null, null, false, null)
            {                
                AdditionalBrowserArguments = $"{sb}",
                AreBrowserExtensionsEnabled = false, // May causes unclean memory 
                ScrollBarStyle = CoreWebView2ScrollbarStyle.FluentOverlay,
                IsCustomCrashReportingEnabled = true,
                ExclusiveUserDataFolderAccess = true,
                EnableTrackingPrevention = false, // AdTracking
                AllowSingleSignOnUsingOSPrimaryAccount = true
            };
            try
            {
                // A null browser folder makes the library use the installed runtime; only if that
                // throws is the configured folder tried.
                _webView2Environment = await CoreWebView2Environment.CreateAsync(null, cachepath, envOptions);
            }
            catch
            {
                LogContext.Log("Use path " + CefSharpSetting.BrowserExecutableFolder + " to create environment.");
                try
                {
                    _webView2Environment = await CoreWebView2Environment.CreateAsync(CefSharpSetting.BrowserExecutableFolder, cachepath, envOptions);
                }
                catch (Exception ex)
                {
                    LogContext.Log(ex, nameof(InitializeWebView2Environment));
                }
            }
            LogContext.LogTimeDifference(this._navdateTime, nameof(InitializeWebView2Environment));
            // _webView2Environment stays null when both attempts fail, and the exit handler is
            // attached only to an environment that was created.
            if (_webView2Environment != null)
            {
                _webView2Environment.BrowserProcessExited += OnEnvironmentBrowserProcessExited;
            }
            #endregion
        }
        /// <summary>
        /// This is where _coreWeb becomes non-null. It runs both from InitializeAsync and from
        /// OnInitializationCompleted, and repeating it sets the same values again. Most settings
        /// are turned on only when CefSharpSetting.IsDebug is true.
        /// </summary>
        private void InitializeCoreWebView2Setting()
        {
            try
            {
                if (_webView?.CoreWebView2 != null)
                {
                    _coreWeb = _webView.CoreWebView2;
                    _coreWeb.Settings.AreBrowserAcceleratorKeysEnabled = CefSharpSetting.IsDebug || this.WebBrowserShortcutsEnabled; // KeyCode: F5, F7, F12, ↑, CTRL + +, CTRL + -, CTRL + A, CTRL + R, CTRL + P, CTRL + G, CTRL + F, ALT + ESC, CTRL + PageUp, CTRL + PageDown               
                    _coreWeb.Settings.AreDevToolsEnabled = CefSharpSetting.EnableDevTools;
                    _coreWeb.Settings.AreDefaultContextMenusEnabled = CefSharpSetting.IsDebug || this.EnableDefaultContextMenu; // Disable the show menu after right click on the content, right click on te content will show a menu / to see Developer Console
                    _coreWeb.Settings.AreDefaultScriptDialogsEnabled = CefSharpSetting.IsDebug;
                    _coreWeb.Settings.IsScriptEnabled = true;
                    _coreWeb.Settings.AreHostObjectsAllowed = true;
                    _coreWeb.Settings.IsBuiltInErrorPageEnabled = CefSharpSetting.IsDebug;
                    _coreWeb.Settings.IsStatusBarEnabled = false;
                    _coreWeb.Settings.IsZoomControlEnabled = CefSharpSetting.IsDebug;
                    _coreWeb.Settings.IsPinchZoomEnabled = false;
                    _coreWeb.Settings.IsPasswordAutosaveEnabled = false;
                    _coreWeb.Settings.IsGeneralAutofillEnabled = false;
                    _coreWeb.Settings.HiddenPdfToolbarItems = CoreWebView2PdfToolbarItems.None;
                    try
                    {
                        // Reputation checking is turned off except on the runtime version
                        // EdgeView.__WIN7_EDGEWEBVIEW_VERSION__. Its own try block means a failure
                        // here is ignored and does not reach the outer handler.
                        if (!CefSharpSetting.CurrentWebView2Version.EqualsIgnoreCase(EdgeView.__WIN7_EDGEWEBVIEW_VERSION__))
                        {
                            _coreWeb.Settings.IsReputationCheckingRequired = false;
                        }
                    }
                    catch
                    {
                    }
                    _InitializedCoreWebView2 = true;
                }
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InitializeCoreWebView2Setting));
            }
        }       

        #endregion

        #region Private Methods
        /// <summary>
        /// Value types and COM objects are rejected. The object is stored by name, replacing any
        /// earlier one, then exposed with AddHostObjectToScript. A document-created script declares
        /// a global var of the same name, so pages can write TBWebView instead of
        /// window.chrome.webview.hostObjects.TBWebView.
        /// </summary>
        private void AddRemoteObject(string name, object rawObject)
        {
            try
            {
                var type = rawObject.GetType();
                if (!type.IsClass || type.IsCOMObject) return;
                if (_remoteHost.ContainsKey(name))
                {
                    _remoteHost[name] = rawObject;
                }
                else
                {
                    _remoteHost.Add(name, rawObject);
                }
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    _coreWeb?.AddHostObjectToScript(name, rawObject);
                    _coreWeb?.AddScriptToExecuteOnDocumentCreatedAsync($"var {name} = window.chrome.webview.hostObjects.{name};");
                });
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(AddRemoteObject));
            }
        }
        private void RemoveRemoteObject()
        {
            // Iterates over a copy of the map, so removing entries during the loop is allowed; a
            // failure for one name is logged and the loop goes on to the next.
            var objects = _remoteHost.Cloneable();
            foreach (var item in objects.Keys)
            {
                try
                {
                    _remoteHost.RemoveKey(item);
                    _coreWeb?.RemoveHostObjectFromScript(item);
                }
                catch (Exception ex)
                {
                    LogContext.Log(ex, nameof(RemoveRemoteObject));
                }
            }
        }
        /// <summary>
        /// Resets the wait event on a pool thread, marshals Navigate to the UI thread, then blocks
        /// that pool thread until OnNavigatedCompleted or Dispose sets the event. Callers that
        /// await this resume only after the navigation has finished; the UI thread itself is not
        /// blocked.
        /// </summary>
        private async Task NavigateAsync(string url)
        {
            try
            {
                await Task.Run(() =>
                {
                    _webView2AsyncWait?.Reset();
                    this.InvokeOnUiThreadIfRequired(() =>
                    {
                        _coreWeb?.Navigate(url);
                    });
                    _webView2AsyncWait?.WaitOne();
                }, CancellationToken.None);
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(NavigateAsync));
            }
        }
        /// <summary>
        /// Runs a script and only logs its JSON result; the result is not passed on to anything
        /// else.
        /// </summary>
        internal async void GetHtmlBodyAsync(string script)
        {
            try
            {
                var result = await _coreWeb?.ExecuteScriptAsync(script);
                LogContext.Log($"Html Body:{result}");
            }
            catch
            {
            }
        }
        public void GetHtmlBodyTask(string script)
        {
            try
            {
                // The continuation logs the result only when the script task ran to completion;
                // faulted or cancelled tasks are ignored.
                _coreWeb?.ExecuteScriptAsync(script).ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        var result = t.Result;
                        LogContext.Log($"Html Body:{result}");
                    }
                });
            }
            catch
            {
            }
        }

        #endregion
        #region Initialized...
        /// <summary>
        /// Hooks the core events. Six handlers are always attached. Certificate, source, popup,
        /// response and request handlers, plus the "*" request filter, are added only when debug
        /// logging or disabled web security is on. DisposeCoreWebEvent removes them under the same
        /// test, so IsDebugLog needs the same value at both times.
        /// </summary>
        private void InitializeCoreWebEvents()
        {
            _coreWeb.ContentLoading += OnContentLoading;
            _coreWeb.DOMContentLoaded += OnDOMContentLoaded;
            _coreWeb.WebMessageReceived += OnReceivedMessage;
            _coreWeb.FrameNavigationStarting += OnFrameNavigationStarting;
            _coreWeb.FrameNavigationCompleted += OnFrameNavigationCompleted;
            _coreWeb.ProcessFailed += OnProcessFailed;
            if (IsDebugLog || CefSharpSetting.DisabledWebSecurity)
            {
                _coreWeb.ServerCertificateErrorDetected += OnWebView2ServerErrorDetected;
                _coreWeb.SourceChanged += OnWebView2SourceChanged;                
                _coreWeb.NewWindowRequested += OnNewWindowRequested;
                _coreWeb.WebResourceResponseReceived += OnWebResourceResponseReceived;
                try
                {
                    if (CefSharpSetting.CurrentWebView2Version.EqualsIgnoreCase(EdgeView.__WIN7_EDGEWEBVIEW_VERSION__))
                    {
                        // The runtime version EdgeView.__WIN7_EDGEWEBVIEW_VERSION__ uses the
                        // two-argument filter overload; other versions also pass all request
                        // source kinds.
                        _coreWeb.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                    }
                    else
                    {
                        _coreWeb.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.All);
                    }
                }
                catch { }
                _coreWeb.WebResourceRequested += OnWebResourceRequested;                
            }
            if (CefSharpSetting.DisabledWebSecurity)
            {
                // The DevTools network listener is started only when web security is disabled.
                this.StartNetwork();
            }
        }
        /// <summary>
        /// Enables the DevTools Network domain and watches loadingFailed events. When the event
        /// JSON mentions one of the listed cache failures, it clears the disk cache through the
        /// profile, clears the browser cache through DevTools and then reloads the start URL.
        /// </summary>
        private async void StartNetwork()
        {
            await _coreWeb.CallDevToolsProtocolMethodAsync("Network.enable", "{}");
            _coreWeb.GetDevToolsProtocolEventReceiver("Network.loadingFailed").DevToolsProtocolEventReceived +=
                async (object sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e) =>
                {
                    LogContext.Log($"DevToolsProtocol: {e.ParameterObjectAsJson}, SessionId=" + e.SessionId, "Network.loadingFailed");
                    var json = e.ParameterObjectAsJson;
                    if (json.ContainIgnoreCase("ERR_CACHE_READ_FAILURE")
                        || json.ContainIgnoreCase("CACHE_CHECKSUM_READ_FAILUR")
                        || json.ContainIgnoreCase("CACHE_OPEN_OR_CREATE_FAILURE"))
                    {
                        // Clear Http Cache
                        await _coreWeb.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.DiskCache);
                        // Clear the default(Network) in-memory/on-disk HTTP cache (including Service Worker scripts).
                        await _coreWeb.CallDevToolsProtocolMethodAsync("Network.clearBrowserCache", "{}").ContinueWith(t =>
                        {
                            this.ReloadWebView();
                        });
                    }
                };
        }
        /// <summary>
        /// Removes the document-created script registered under the id
        /// EdgeView.__DOCUMENT_URL_SCRIPT__ and unhooks everything InitializeCoreWebEvents added,
        /// plus the internal mouse-down hook. _coreWeb is set to null even when unhooking throws,
        /// so later script calls become no-ops.
        /// </summary>
        private void DisposeCoreWebEvent()
        {
            if (_coreWeb != null)
            {
                try
                {
                    _coreWeb.RemoveScriptToExecuteOnDocumentCreated(EdgeView.__DOCUMENT_URL_SCRIPT__);
                    _coreWeb.ContentLoading -= OnContentLoading;
                    _coreWeb.DOMContentLoaded -= OnDOMContentLoaded;
                    _coreWeb.WebMessageReceived -= OnReceivedMessage;
                    _coreWeb.FrameNavigationStarting -= OnFrameNavigationStarting;
                    _coreWeb.FrameNavigationCompleted -= OnFrameNavigationCompleted;
                    _coreWeb.ProcessFailed -= OnProcessFailed;
                    if (IsDebugLog || CefSharpSetting.DisabledWebSecurity)
                    {
                        _coreWeb.ServerCertificateErrorDetected -= OnWebView2ServerErrorDetected;
                        _coreWeb.SourceChanged -= OnWebView2SourceChanged;
                        _coreWeb.NewWindowRequested -= OnNewWindowRequested;
                        _coreWeb.WebResourceResponseReceived -= OnWebResourceResponseReceived;
                        try
                        {
                            if (CefSharpSetting.CurrentWebView2Version.EqualsIgnoreCase(EdgeView.__WIN7_EDGEWEBVIEW_VERSION__))
                            {
                                _coreWeb.RemoveWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                            }
                            else
                            {
                                _coreWeb.RemoveWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.All);
                            }
                        }
                        catch { }
                        _coreWeb.WebResourceRequested -= OnWebResourceRequested;
                    }
                    if (MouseDownWebView2 != null)
                    {
                        MouseDownWebView2 -= this.OnMouseDownWebView2;
                    }
                }
                catch (Exception ex)
                {
                    LogContext.Log(ex, nameof(DisposeCoreWebEvent));
                }
                _coreWeb = null;
            }
        }
        /// <summary>
        /// These host events are attached before EnsureCoreWebView2Async, so the
        /// initialization-completed and navigation handlers are in place before the first
        /// navigation can start.
        /// </summary>
        private void InitialWebView2Events()
        {
            _webView.CoreWebView2InitializationCompleted += OnInitializationCompleted;
            _webView.NavigationStarting += OnNavigatingStarting;
            _webView.NavigationCompleted += OnNavigatedCompleted;            
            _webView.KeyDown += OnWebViewKeyDown;
        }
        /// <summary>
        /// Turns the browser's default menus on so a menu is built that OnContextMenuRequested can
        /// replace. This needs _coreWeb, so it runs only after InitializeCoreWebView2Setting.
        /// </summary>
        private void CreateCustomContextMenu()
        {
            if (this._enabledContextMenu)
            {
                _coreWeb.Settings.AreDefaultContextMenusEnabled = true;
                _coreWeb.ContextMenuRequested += OnContextMenuRequested;
                try
                {
                    _menuMethods = new Dictionary<int, KeyValuePair<string, object>>(MAX_CAPACITY);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Records the cache path, start URL and start time, creates the hidden host, and starts
        /// initialization only when a URL is given. With an empty URL, the first Navigate call does
        /// the start-up instead.
        /// </summary>
        internal async void InitializeWebView2(string url, string cache_path)
        {
            this._cachePath = cache_path;
            this._preInitializeStartUrl = url;
            this._navdateTime = DateTime.Now;
            LogContext.Log($"{DateTime.Now:G} from ctor");
            InitializeWebView2Environment();
            _webView = new WebView2
            {
                Location = new Point(0, 0),
                Size = this.Size,
                Visible = false,
                ZoomFactor = 1,
                AllowExternalDrop = false,
                Dock = DockStyle.Fill,
                AccessibleName = @"EdgeWebView2",
                Name = "EdgeWebView2",                
            };
            if (!url.IsEmpty())
            {
                await InitializeAsync(url);
            }
        }
        /// <summary>
        /// The order matters. The environment must exist before EnsureCoreWebView2Async, and the
        /// host events must be attached before it. InitializeCoreWebView2Setting assigns _coreWeb,
        /// so it comes before the context menu and core events that use it.
        /// </summary>
        private async Task InitializeAsync(string url)
        {
            _preInitializeStartUrl = url;
            this._navdateTime = DateTime.Now;
            await InitializeWebView2Environment();
            InitialWebView2Events();
            await _webView.EnsureCoreWebView2Async(_webView2Environment);
            if (_webView?.CoreWebView2 != null)
            {
                InitializeCoreWebView2Setting();
                AddRemoteObject("TBWebView", new BindingJsObject(this) { Name = "TBWebViewBindingJavaScript" });
                _webView.Location = Point.Empty;
                CreateCustomContextMenu();                
                InitializeCoreWebEvents();
                LogContext.LogTimeDifference(this._navdateTime, $"Control Name:{this.Name}'s initializing");
            }
        }
        #endregion
        #region Event Invoke
        /// <summary>
        /// Logs the state here and raises the event later on the UI task factory, so subscribers
        /// see it after the navigation handler has returned.
        /// </summary>
        internal void OnLoadingStateChanged(LoadingStateChangedEventArgs e)
        {
            LogContext.Log($"IsLoading={e.IsLoading}, CanGoBack={e.CanGoBack}, CanGoForward={e.CanGoForward}");
            EdgeView.UITaskFactory?.StartNew(() =>
            {
                this.LoadingStateChanged?.Invoke(this, e);                
            });
        }
        internal void OnNavigated(WebNavigatedEventArgs e)
        {
            LogContext.Log($"CanGoBack={e.CanGoBack}, CanGoForward={e.CanGoForward}, HttpStatusCode={e.HttpStatusCode}, Url={e.Url}");
            EdgeView.UITaskFactory?.StartNew(() =>
            {
                Navigated?.Invoke(this, e);
            });
        }
        internal void OnNavigateError(LoadErrorEventArgs e)
        {
            LogContext.Log($"ErrorCode={e.ErrorCode}, ErrorText={e.ErrorText}, FailedUrl={e.FailedUrl}");
            EdgeView.UITaskFactory?.StartNew(() =>
            {
                NavigateError?.Invoke(this, e);
            });
        }
        internal void OnNavigating(WebNavigatingEventArgs e)
        {
            LogContext.Log($"CanGoBack={e.CanGoBack}, CanGoForward={e.CanGoForward}, Url={e.Url}");
            EdgeView.UITaskFactory?.StartNew(() =>
            {
                Navigating?.Invoke(this, e);
            });
        }
        /// <summary>
        /// Every message sets _triggerNavigating again, so it is true only when the latest message
        /// contains "triggerNavigating"; NewMessage is raised later through the UI task factory.
        /// </summary>
        internal void OnSendMessage(string msg)
        {
            LogContext.Log("OnSendMessage>>>" + "Control Name:" + Name + "==>" + msg, "", !IsDebugLog);
            _triggerNavigating = msg.ContainIgnoreCase("triggerNavigating");
            EdgeView.UITaskFactory?.StartNew(() =>
            {
                NewMessage?.Invoke(this, msg);
            });
        }
        #endregion        
        /// <summary>
        /// Without initialized global settings, Dispose returns before base.Dispose. Otherwise it
        /// releases host objects, menu mappings, the history and event fields, unhooks core,
        /// environment and host events, removes and disposes the host and the image, and finally
        /// wakes any blocked NavigateAsync thread. Errors are logged, and base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!CefSharpSetting.IsInitialized)
            {
                return;
            }
            _isDisposed = true;
            try
            {
                #region 清除所有指针
                RemoveRemoteObject();
                _menuMethods?.Clear();
                _menuMethods = null;
                MenuObjectRepository?.UnRegister(MenuObjectRepository.RegisterMenuName);
                _historyPosition?.Clear();
                _historyPosition = null;                
                LoadingStateChanged = null;
                Navigated = null;
                NavigateError = null;
                Navigating = null;
                ChangedProgress = null;
                OnDocumentAvailableMainFrame = null;                
                UncaughtError = null;
                #endregion
                #region Dispose
                this.DisposeCoreWebEvent();
                if (_webView2Environment != null)
                {
                    _webView2Environment.BrowserProcessExited -= OnEnvironmentBrowserProcessExited;
                }
                if (_webView != null)
                {
                    _webView.NavigationStarting -= OnNavigatingStarting;
                    _webView.NavigationCompleted -= OnNavigatedCompleted;                    
                    _webView.KeyDown -= OnWebViewKeyDown;
                    Controls.Remove(_webView);
                    _webView?.Stop();                    
                    _webView?.Dispose();
                    _webView = null;
                }
                if (_picLoading != null)
                {
                    Controls.Remove(_picLoading);
                    _picLoading?.Dispose();
                    _picLoading = null;
                }
                // The event is set before it is disposed so a pool thread blocked in NavigateAsync
                // wakes up instead of waiting forever.
                _webView2AsyncWait?.Set();
                _webView2AsyncWait?.Dispose();
                #endregion
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, "Dispose...");
            }
            base.Dispose(disposing);
            LogContext.Log($">>>{disposing}, UserControl's Name:{this.Name}");
        }        
        /// <summary>
        /// Layout passes caused by Bounds or Size changes are skipped because OnSizeChanged sizes
        /// the children itself; after disposal, every layout pass is skipped.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            if (_isDisposed) return;
            if (e.AffectedProperty != "Bounds" && e.AffectedProperty != "Size")
            {
                base.OnLayout(e);
            }
        }
        /// <summary>
        /// Runs only while IsResized is true and both dimensions are positive. It computes the
        /// control's size from the grandparent's size, or from the parent's remembered size in Tag,
        /// minus BodySize. Unless KeepParentSize is set, the parent is resized to match; then the
        /// host is fitted to the client area and the loading image is centred again.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {            
            if (this.IsResized && this.Width > 0 && this.Height > 0)
            {
                base.OnSizeChanged(e);
                Size parentSize = Size.Empty;
                string parentName = "";
                this.InvokeSyncOnUiThreadIfRequired(() =>
                {
                    if (this.Parent?.Parent != null)
                    {
                        parentName = this.Parent.Parent.Name;
                        parentSize = this.Parent.Parent.Size;
                        // With a grandparent of 1024x768 and BodySize 0x48, the control becomes
                        // 1024x720; this goes through the new Size setter, so the parent's
                        // remembered size is updated too.
                        this.Size = parentSize - this.BodySize;
                    }
                    else if (this.Parent != null)
                    {
                        if (this.Parent.Tag == null)
                        {
                            // The parent's size is remembered the first time only. Later changes
                            // to the Tag come from UpdateParentSize through the Width, Height and
                            // Size setters.
                            this.Parent.Tag = this.Parent.Size;
                        }
                        // base.Size skips the new Size setter, so this path does not write the
                        // parent's Tag again.
                        base.Size = ((Size)this.Parent.Tag) - this.BodySize;
                    }
                    if (!this.KeepParentSize && this.Parent != null)
                    {
                        if (!this.Parent.Size.Equals(Size))
                        {
                            Parent.Size = this.Size;
                        }
                    }
                    this.SuspendLayout();
                    if (_webView != null)
                    {
                        if (!_webView.Bounds.Equals(this.ClientRectangle))
                        {
                            _webView?.SuspendLayout();
                            _webView.Bounds = this.ClientRectangle;
                            _webView?.ResumeLayout();
                        }
                    }
                    this.ResumeLayout(false);
                    if (this._picLoading != null)
                    {
                        Size size = this.Size;
                        if (!parentSize.IsEmpty)
                        {
                            size = this.Parent.Parent.Size;
                        }
                        // When a grandparent exists, the image is centred on its size instead of
                        // the control's; a 16-pixel image in 400x300 goes to (192, 142).
                        this._picLoading.Location = new Point((size.Width - this._picLoading.Width) / 2, (size.Height - this._picLoading.Height) / 2);
                    }
                });
                if (this.IsDebugLog || CefSharpSetting.IsDebug)
                {
                    StringBuilder sb = new StringBuilder();
                    if (_webView == null)
                    {
                        sb.Append($"Initializing UserControl's Size:{this.Size}");
                    }
                    else
                    {
                        sb.AppendLine($"Control Name:{this.Name}, Bounds:{this.Bounds}, WebView2 Bounds:{_webView?.Bounds}, BodySize:{BodySize}")
                            .AppendLine($"\t\t\t\tParent Name:{this.Parent?.Name}, Parent Bounds:{this.Parent?.Bounds}")
                            .AppendLine($"\t\t\t\tParent Parent.Name:{parentName}, Parent Parent.Size:{parentSize}");
                    }
                    LogContext.Log($"{sb}", nameof(OnSizeChanged));
                }
            }
        }
        public override void Refresh()
        {
            base.Refresh();
            // Refresh repaints and then runs the size synchronisation again, which is how
            // OnParentChanged applies a new Form parent's size.
            this.OnSizeChanged(new EventArgs());
        }
    }
}
