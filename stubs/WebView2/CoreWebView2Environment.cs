// Stand-in for the Microsoft Edge WebView2 runtime (Microsoft.Web.WebView2.Core), which cannot run
// on these machines. It renders nothing and runs no JavaScript; it holds only what
// quameVik.CoreCefSharp calls.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2ScrollbarStyle { Default, FluentOverlay }

    public enum CoreWebView2ContextMenuItemKind { Command, Separator }

    public enum CoreWebView2BrowserProcessExitKind { Normal, Failed }

    /// <summary>The browser's settings for a new environment; they keep the values set.</summary>
    public class CoreWebView2EnvironmentOptions
    {
        /// <summary>
        /// The language, target version and custom scheme arguments are dropped here, whereas the
        /// runtime's options keep the language and target version as properties.
        /// </summary>
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null,
            string targetCompatibleBrowserVersion = null, bool allowSingleSignOnUsingOSPrimaryAccount = false,
            object customSchemeRegistrations = null)
        {
            AdditionalBrowserArguments = additionalBrowserArguments;
            AllowSingleSignOnUsingOSPrimaryAccount = allowSingleSignOnUsingOSPrimaryAccount;
        }

        public string AdditionalBrowserArguments { get; set; }
        public bool AllowSingleSignOnUsingOSPrimaryAccount { get; set; }
        public bool AreBrowserExtensionsEnabled { get; set; }
        public CoreWebView2ScrollbarStyle ScrollBarStyle { get; set; }
        public bool IsCustomCrashReportingEnabled { get; set; }
        public bool ExclusiveUserDataFolderAccess { get; set; }
        public bool EnableTrackingPrevention { get; set; } = true;
    }

    public class CoreWebView2BrowserProcessExitedEventArgs : EventArgs
    {
        public CoreWebView2BrowserProcessExitKind BrowserProcessExitKind { get; internal set; }
        public uint BrowserProcessId { get; internal set; }
    }

    public class CoreWebView2Environment
    {
        /// <summary>The stand-in's own version string.</summary>
        public const string StandInVersion = "120.0.0.0-stand-in";

        private static int _nextCommandId = 50000;

        private CoreWebView2Environment(string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            UserDataFolder = userDataFolder;
            Options = options ?? new CoreWebView2EnvironmentOptions();
        }

#pragma warning disable CS0067 // the stand-in's browser process never exits on its own
        public event EventHandler<CoreWebView2BrowserProcessExitedEventArgs> BrowserProcessExited;
#pragma warning restore CS0067

        public string BrowserVersionString => StandInVersion;

        public string UserDataFolder { get; }

        /// <summary>The options the environment was created with (browser arguments and the rest).</summary>
        public CoreWebView2EnvironmentOptions Options { get; }

        public static string GetAvailableBrowserVersionString(string browserExecutableFolder = null)
        {
            if (browserExecutableFolder != null && !Directory.Exists(browserExecutableFolder))
            {
                throw new FileNotFoundException("No WebView2 runtime in " + browserExecutableFolder);
            }
            return StandInVersion;
        }

        /// <summary>
        /// Completes later, on the caller's UI thread, as the runtime does once its browser process
        /// has started.
        /// </summary>
        public static async Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null,
            string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            GetAvailableBrowserVersionString(browserExecutableFolder);
            if (userDataFolder != null)
            {
                Directory.CreateDirectory(userDataFolder);
            }
            await Task.Yield();
            return new CoreWebView2Environment(userDataFolder, options);
        }

        public CoreWebView2ContextMenuItem CreateContextMenuItem(string label, Stream iconStream, CoreWebView2ContextMenuItemKind kind)
        {
            return new CoreWebView2ContextMenuItem(label, kind, Interlocked.Increment(ref _nextCommandId), iconStream);
        }
    }
}
