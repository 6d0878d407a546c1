/*
 * Holds process-wide static settings for the WebView2 wrapper and runs their setup and teardown.
 * InitializedSettings records the severity and language, resolves and creates a log folder, and
 * points LogContext at a dated log file. It then probes for a WebView2 runtime through
 * IsInstalledWebView2. Only when that probe yields a version string does it set IsInitialized and
 * store the folders and debug flags. Shutdown reverses this: it raises OnShutdowned, drops the
 * handlers, clears IsInitialized and closes the log. Other code reads these static fields, so
 * their values are meaningful only after a successful InitializedSettings call.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

using quameVik.CoreCefSharp.Extension;
using quameVik.CoreCefSharp.Interop;
using quameVik.CoreCefSharp.Logger;

namespace quameVik.CoreCefSharp
{
    public static class CefSharpSetting
    {
        #region Constants

        public const int __BODY_WIDTH__ = 15;

        public const int __BODY_HEIGHT__ = 65;

        /// <summary>
        /// Debugging NetLog
        /// </summary>
        public static bool IsDebugNetLog = false;

        /// <summary>
        /// Debugging webSecurity
        /// </summary>
        public static bool DisabledWebSecurity = false;

        #endregion Constants

        #region Variables

        /// <summary>
        /// Has the WebBrowser been initialized
        /// </summary>
        internal static bool IsInitialized = false;

        /// <summary>
        /// Browser Executable folder
        /// </summary>
        internal static string BrowserExecutableFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft\\EdgeWebView\\" + EdgeView.__WIN7_EDGEWEBVIEW_VERSION__);

        /// <summary>
        /// Executable folder
        /// </summary>
        internal static string ExecutableFolder;

        /// <summary>
        /// Log file folder
        /// </summary>
        internal static string LogFolder;

        /// <summary>
        /// Lanuage Name:zh-CN
        /// </summary>
        internal static string LangName = System.Globalization.CultureInfo.CurrentCulture.Name;

        /// <summary>
        /// EdgeWebView2版本
        /// </summary>
        internal static string CurrentWebView2Version;

        /// <summary>
        /// Becomes true only when InitializedSettings succeeds and receives a debuggingPort above
        /// zero. The port number itself is not stored anywhere.
        /// </summary>
        internal static bool EnableDevTools = false;

        /// <summary>
        /// Set to the same value as EnableDevTools on every successful initialization.
        /// </summary>
        internal static bool IsDebug = false;

        internal static bool IsPrivateMode = false;

        /// <summary>
        /// 日志严重级别
        /// </summary>
        internal static CefLogSeverity LogSeverity;

        internal static bool InnerFormatJson = false;

        #endregion Variables

        #region OnShutdowned

        /// <summary>
        /// The event handler for shutdown
        /// </summary>
        internal static event EventHandler OnShutdowned;

        #endregion OnShutdowned

        #region Functions

        /// <summary>
        /// Reads the file version of CoreWebView2.dll in the given folder, or in the current
        /// directory when the folder is empty. Any failure, such as a missing file, is swallowed
        /// and yields an empty string. The result is used only in the startup log line.
        /// </summary>
        private static string GetFileVersion(string dll_path)
        {
            try
            {
                if (dll_path.IsEmpty())
                {
                    dll_path = Environment.CurrentDirectory;
                }
                var fvi = FileVersionInfo.GetVersionInfo(Path.Combine(dll_path, "CoreWebView2.dll"));
                return fvi.FileVersion;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// 检测EdgeWebView是否安装及其版本
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        private static bool IsInstalledWebView2(out string ver)
        {
            // Starting from an empty string means the final check returns false when every probe
            // fails to assign a version.
            ver = "";

            try
            {
                // First probe: ask the WebView2 loader for an installed runtime, without naming a
                // folder.
                ver = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch
            {
                // Builds a two-line log message that lists the usual per-machine and per-user
                // runtime folders the first probe would have searched.
                var sb = new StringBuilder();
                sb.Append(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86))
                    .Append(@"\Microsoft\EdgeWebView\Application")
                    .Append("\r\n")
                    .Append(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
                    .Append(@"\Microsoft\EdgeWebView\Application");

                LogContext.Log(string.Format("{0} does not exist?", sb), "1.IsInstalledWebView2");

                try
                {
                    // Second probe: a fixed-version runtime in BrowserExecutableFolder. This is
                    // either the default folder under CommonApplicationData, ending in the Windows
                    // 7 version constant, or the folder the caller passed in.
                    ver = CoreWebView2Environment.GetAvailableBrowserVersionString(BrowserExecutableFolder);
                }
                catch (Exception ex)
                {
                    LogContext.Log(BrowserExecutableFolder + " does not exist?", "2.IsInstalledWebView2");
                    LogContext.Log(ex, "3.IsInstalledWebView2");

                    // Last resort: read the OS version through a native call. Major 6 with minor 1
                    // is Windows 7, where a synthetic "Win7.WebView2.<version>" string is reported
                    // even though no probe succeeded. On any other OS, ver stays empty and the
                    // method returns false.
                    NativeMethods.RtlGetNtVersionNumbers(out uint dwMajorVersion, out uint dwMinorVersion, out uint dwBuildNumber);

                    if (dwMajorVersion == 6 && dwMinorVersion == 1)
                    {
                        ver = "Win7.WebView2." + EdgeView.__WIN7_EDGEWEBVIEW_VERSION__;
                    }
                }
            }

            // True as soon as any one of the three probes has produced a non-empty string.
            return !ver.IsEmpty();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="appFolder">可执行应用程序文件夹</param>
        /// <param name="logFolder">初始化日志文件所存放的目录</param>
        /// <param name="severity">日志严重级别</param>
        /// <param name="debuggingPort">访问调试器端口</param>
        /// <param name="browserExecutableFolder">内置EdgeWebView2浏览器所在文件夹</param>
        /// <param name="lang">初始化语言</param>
        /// <returns></returns>
        public static bool InitializedSettings(string appFolder = "",
                                           string logFolder = "",
                                           CefLogSeverity severity = CefLogSeverity.Disable,
                                           int debuggingPort = 0,
                                           string browserExecutableFolder = "",
                                           string lang = "zh-CN")
        {
            LogSeverity = severity;
            LangName = lang;

            // An empty argument keeps the current value, which is the default folder unless an
            // earlier call replaced it.
            if (!browserExecutableFolder.IsEmpty())
            {
                BrowserExecutableFolder = browserExecutableFolder;
            }
            string logFolderFinal;
            string defaultLogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CefSharp");

            if (logFolder.IsEmpty())
            {
                logFolderFinal = defaultLogFolder;
            }
            else
            {
                // The folder is forced to contain "CefSharp" case-insensitively. For example,
                // "D:\Logs" becomes "D:\Logs\CefSharp", while "D:\cefsharp_logs" is used
                // unchanged.
                if (!logFolder.ContainIgnoreCase("CefSharp"))
                {
                    logFolderFinal = Path.Combine(logFolder, "CefSharp");
                }
                else
                {
                    logFolderFinal = logFolder;
                }
            }

            // If the requested folder cannot be created, the default
            // CommonApplicationData\CefSharp folder is used instead. The result of that second
            // create attempt is not checked.
            if (!logFolderFinal.CreateDirectory())
            {
                logFolderFinal = defaultLogFolder;
                logFolderFinal.CreateDirectory();
            }

            if (appFolder.IsEmpty())
            {
                // An empty appFolder falls back to the application base directory. That folder is
                // both searched for CoreWebView2.dll and stored in ExecutableFolder.
                appFolder = AppDomain.CurrentDomain.BaseDirectory;
            }

            // The file name is WebView2.yyyyMMdd.log, with the date taken in UTC+8. This only
            // changes the stored name: a log stream that is already open keeps writing to its old
            // file until LogContext.Close runs.
            LogContext.SetLogFileName(Path.Combine(logFolderFinal, string.Format("WebView2.{0:yyyyMMdd}.log", LogContext.ConvertToEast8Time(System.DateTime.Now))));

            if (Directory.Exists(BrowserExecutableFolder))
            {
                LogContext.Log("Initialized EdgeWebView2 Folder:" + BrowserExecutableFolder, "0.InitializeSettings");
            }

            var winiden = WindowsIdentity.GetCurrent().Name;
            var ver = GetFileVersion(appFolder);
            LogContext.Log("CurrentUser:" + winiden + ", CoreWebView2.dll Ver:" + ver + ", Log Folder:" + logFolderFinal, "1.InitializeSettings");

            // Cleared before probing, so a failed call leaves no version from a previous run.
            CurrentWebView2Version = string.Empty;

            if (!IsInstalledWebView2(out string userEdgeVer))
            {
                // On failure IsInitialized stays false and LogFolder, ExecutableFolder and the
                // debug flags are not set. LogSeverity, LangName and BrowserExecutableFolder have
                // already changed by this point.
                LogContext.Close();
                return false;
            }

            LogContext.Log("Microsoft Edge WebView:" + userEdgeVer, "2.InitializeSettings");
            CurrentWebView2Version = userEdgeVer;

            IsInitialized = true;

            LogFolder = logFolderFinal;
            ExecutableFolder = appFolder;
            // For example, a debuggingPort of 9222 turns developer tools on. Zero or a negative
            // value turns them off.
            EnableDevTools = debuggingPort > 0;
            IsDebug = EnableDevTools;

            return IsInitialized;
        }

        /// <summary>
        /// 退出应用程序
        /// </summary>
        public static void Shutdown()
        {
            // Calling Shutdown without a successful initialization, or calling it a second time,
            // does nothing.
            if (IsInitialized)
            {
                OnShutdowned?.Invoke(null, EventArgs.Empty);
                // Handlers are cleared after running, so each runs at most once per
                // initialization. Subscribers must attach again after a new InitializedSettings
                // call.
                OnShutdowned = null;
                IsInitialized = false;
                LogContext.Close();
            }
        }

        #endregion Functions
    }
}
