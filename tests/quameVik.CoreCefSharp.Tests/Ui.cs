/*
 * Provides the test harness. SharedState names the collection that runs tests on static settings
 * one at a time. Ui owns one STA thread running a WinForms message loop and marshals work to it
 * through Control.Invoke. Browser wraps a control in a shown form and records its events and the
 * scripts it hands the page. Tests call Ui.Initialize, create a Browser, act through Ui.Run, and
 * poll with WaitFor until a condition holds or a timeout fails the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    [CollectionDefinition("Shared state", DisableParallelization = true)]
    public class SharedState
    {
    }

    /// <summary>
    /// One WinForms UI thread for all tests, as a program has one: the library binds its event
    /// factory to the first UI thread that uses it.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Its handle lives on the UI thread, so Invoke on it runs delegates there and blocks the
        /// caller until they finish.
        /// </summary>
        private static readonly Control Invoker;

        /// <summary>A log folder under the temporary folder, as a Windows path (MONO_IOMAP=all maps it).</summary>
        internal static readonly string LogFolder = (Path.GetTempPath() + "CefSharp-tests-" + Guid.NewGuid().ToString("N")).Replace('/', '\\');

        static Ui()
        {
            var ready = new ManualResetEventSlim();
            Control invoker = null;
            var thread = new Thread(() =>
            {
                // The WinForms context is installed first so EdgeView.UITaskFactory, read below,
                // binds to this thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                invoker = new Control();
                // Reading Handle creates the window handle on this thread; Invoke needs it to know
                // where to marshal.
                _ = invoker.Handle;
                _ = EdgeView.UITaskFactory;
                ready.Set();
                // Application.Run with no form keeps the loop pumping for the life of the process,
                // and IsBackground lets the process exit anyway.
                Application.Run();
            }) { IsBackground = true };
            // WinForms and OLE drag and drop require an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks the static constructor until the handle exists, so the first Run cannot race
            // the thread's startup.
            ready.Wait();
            Invoker = invoker;
        }

        /// <summary>
        /// Control.Invoke rethrows an exception from func on the calling thread, so a failure
        /// inside fails the test.
        /// </summary>
        internal static T Run<T>(Func<T> func) => (T)Invoker.Invoke(func);

        internal static void Run(Action action) => Invoker.Invoke(action);

        internal static void WaitFor(Func<bool> condition, string what, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // The condition runs on the UI thread, so it may read control state. It is checked
            // before the deadline, so a condition already true passes even if the time is up.
            while (!Run(condition))
            {
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for " + what);
                // Sleeping between polls leaves the UI thread free to handle the events being
                // waited for.
                Thread.Sleep(20);
            }
        }

        internal static void Initialize(CefLogSeverity severity = CefLogSeverity.Disable)
        {
            Assert.True(CefSharpSetting.InitializedSettings(logFolder: LogFolder, severity: severity, lang: "en-US"));
        }

        /// <summary>A new page on disk, as a file:/// address.</summary>
        internal static string Page()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(file, "<html></html>");
            return "file:///" + file.TrimStart('/');
        }

        /// <summary>The day's log file that InitializedSettings names in a log folder.</summary>
        internal static string DailyLog(string folder)
        {
            // The date comes from ConvertToEast8Time, so near midnight it can differ from the
            // local date.
            return Path.Combine(folder, $"WebView2.{Logger.LogContext.ConvertToEast8Time(DateTime.Now):yyyyMMdd}.log");
        }

        internal static int FreePort()
        {
            // Port 0 asks the OS for a free port, and stopping the listener releases it for the
            // caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>An HTTP server on 127.0.0.1 that answers /NNN with status NNN, and /slow after five seconds.</summary>
        internal static string Serve()
        {
            var prefix = $"http://127.0.0.1:{FreePort()}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var path = context.Request.Url.AbsolutePath.Trim('/');
                    if (path == "slow")
                    {
                        await Task.Delay(5000);
                    }
                    // The path /404 trims to 404 and answers with that status, while a non-numeric
                    // path such as page answers 200.
                    context.Response.StatusCode = int.TryParse(path, out int status) ? status : 200;
                    context.Response.Close();
                }
            });
            return prefix;
        }
    }

    /// <summary>A browser control in a shown Form, with its events recorded in order.</summary>
    internal sealed class Browser : IDisposable
    {
        private readonly List<string> _events = new List<string>();
        private readonly List<string> _scripts = new List<string>();

        internal Browser(Func<WebView2Control> create, Action<WebView2Control> setUp = null)
        {
            // Everything runs on the UI thread, and setUp runs before the control joins the form,
            // so its settings are in place when the control is shown.
            Ui.Run(() =>
            {
                Form = new Form { ClientSize = new System.Drawing.Size(400, 300) };
                Control = create();
                setUp?.Invoke(Control);
                Form.Controls.Add(Control);
                Form.Show();
                Control.Visible = true;
                Control.Navigating += (s, e) => Add($"Navigating {e.Url}");
                Control.Navigated += (s, e) => Add($"Navigated {e.Url} {e.HttpStatusCode}");
                Control.NavigateError += (s, e) => Add($"NavigateError {e.ErrorCode} {e.FailedUrl} {e.ErrorText}");
                Control.LoadingStateChanged += (s, e) => Add($"Loading {e.IsLoading} {e.CanGoBack} {e.CanGoForward}");
                Control.ChangedProgress += (s, p) => Add($"Progress {p}");
                Control.OnDocumentAvailableMainFrame += (s, e) => Add("DocumentAvailable");
                Control.NewMessage += (s, msg) => Add($"NewMessage {msg}");
                // _webView is null when the control made no WebView2, as happens before the
                // settings are initialized.
                if (Control._webView != null)
                {
                    // The page: records each script it is handed and answers with Answer.
                    Control._webView.CoreWebView2InitializationCompleted += (s, e) => Core.PageScript = script =>
                    {
                        // Guarded by a lock because scripts are added from the page side while the
                        // test thread reads Scripts.
                        lock (_scripts) _scripts.Add(script);
                        return Answer?.Invoke(script);
                    };
                }
            });
        }

        internal Form Form { get; private set; }

        internal WebView2Control Control { get; private set; }

        internal WebView2 WebView => Control._webView;

        internal CoreWebView2 Core => Control._webView?.CoreWebView2;

        internal string[] Events
        {
            // Returns a copy taken under the lock, so callers iterate a snapshot while handlers
            // keep adding.
            get { lock (_events) return _events.ToArray(); }
        }

        internal Func<string, string> Answer { get; set; }

        internal string[] Scripts
        {
            get { lock (_scripts) return _scripts.ToArray(); }
        }

        internal void Add(string e)
        {
            lock (_events) _events.Add(e);
        }

        internal void Clear()
        {
            lock (_events) _events.Clear();
        }

        /// <summary>Navigates and waits until the navigation ends.</summary>
        internal void Navigate(string url)
        {
            // Clearing first makes WaitFor see the end of this navigation and not of an earlier
            // one.
            Clear();
            Ui.Run(() => Control.Navigate(url));
            WaitFor(e => e.StartsWith("Navigated ") || e.StartsWith("NavigateError "));
        }

        internal string WaitFor(Func<string, bool> match, string what = "an event")
        {
            Ui.WaitFor(() => Events.Any(match), what);
            // Returns the first matching event; events are only removed by Clear, so an older
            // match satisfies the wait too.
            return Events.First(match);
        }

        public void Dispose()
        {
            // Disposing the form disposes the control with it, and the page tests rely on this to
            // unregister host objects.
            Ui.Run(() => Form.Dispose());
        }
    }
}
