using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using quameVik.CoreCefSharp;

namespace Example
{
    /// <summary>
    /// Shows a CefWebBrowser in a window and writes its events to the console.
    /// Usage: Example.exe URL [LOG_FOLDER]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "about:blank";
            var logFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "CoreCefSharpExample");
            if (!CefSharpSetting.InitializedSettings(logFolder: logFolder))
            {
                Console.WriteLine("No WebView2 runtime found.");
                return 1;
            }

            var form = new Form { Text = "quameVik.CoreCefSharp example", ClientSize = new Size(800, 600) };
            var browser = new CefWebBrowser();
            form.Controls.Add(browser);
            browser.Navigating += (s, e) => Console.WriteLine($"Navigating: {e.Url}");
            browser.LoadingStateChanged += (s, e) => Console.WriteLine($"LoadingStateChanged: IsLoading={e.IsLoading}, CanGoBack={e.CanGoBack}, CanGoForward={e.CanGoForward}");
            browser.Navigated += (s, e) => Console.WriteLine($"Navigated: {e.Url} ({e.HttpStatusCode})");
            browser.NavigateError += (s, e) => Console.WriteLine($"NavigateError: {e.ErrorCode} {e.ErrorText} {e.FailedUrl}");
            browser.NewMessage += (s, msg) => Console.WriteLine($"NewMessage: {msg}");
            form.Shown += (s, e) =>
            {
                browser.Visible = true;
                browser.Navigate(url);
            };

            Application.Run(form);
            CefSharpSetting.Shutdown();
            return 0;
        }
    }
}
