/*
 * Tests the static configuration in CefSharpSetting. This covers how InitializedSettings picks the
 * log folder, reports the runtime version and turns DevTools on for a positive debugging port. It
 * also covers how Shutdown runs its handlers once and closes the log, and what a control does
 * before initialization. The settings are process-wide, so the class joins the non-parallel
 * collection and each test sets them again.
 */
using System;
using System.IO;
using Microsoft.Web.WebView2.Core;
using quameVik.CoreCefSharp.Extension;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    [Collection("Shared state")]
    public class SettingsTests
    {
        private static readonly string Common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CefSharp");

        [Fact]
        public void LogFolderIsKeptGivenASubfolderOrFallsBack()
        {
            // An empty folder falls back to CefSharp under CommonApplicationData.
            Assert.True(CefSharpSetting.InitializedSettings(logFolder: ""));
            Assert.Equal(Common, CefSharpSetting.LogFolder);

            var kept = Ui.LogFolder + "\\cefsharp-kept";
            // This path is kept as given, with no CefSharp subfolder added, and the folder is
            // created.
            Assert.True(CefSharpSetting.InitializedSettings(logFolder: kept));
            Assert.Equal(kept, CefSharpSetting.LogFolder);
            Assert.True(Directory.Exists(kept));

            // A CefSharp subfolder is added. Where Path.Combine joins with '/' (Mono), IsValidFilePath
            // refuses the joined path and the default folder is used instead.
            var plain = (Path.GetTempPath() + "plain-" + Guid.NewGuid().ToString("N")).Replace('/', '\\');
            var added = Path.Combine(plain, "CefSharp");
            Assert.True(CefSharpSetting.InitializedSettings(logFolder: plain));
            Assert.Equal(added.IsValidFilePath() ? added : Common, CefSharpSetting.LogFolder);

            // An invalid path falls back to the default folder, even when it already ends in
            // CefSharp.
            Assert.True(CefSharpSetting.InitializedSettings(logFolder: "bad|CefSharp"));
            Assert.Equal(Common, CefSharpSetting.LogFolder);
        }

        [Fact]
        public void RuntimeVersionIsFoundAndAPositivePortTurnsOnDevTools()
        {
            // A positive port enables DevTools and the default context menus in controls created
            // afterwards.
            Assert.True(CefSharpSetting.InitializedSettings(logFolder: Ui.LogFolder, debuggingPort: 9222));
            Assert.Equal(CoreWebView2Environment.StandInVersion, CefSharpSetting.CurrentWebView2Version);
            using (var browser = new Browser(() => new CefWebBrowser()))
            {
                browser.Navigate(Ui.Page());
                Assert.True(Ui.Run(() => browser.Core.Settings.AreDevToolsEnabled && browser.Core.Settings.AreDefaultContextMenusEnabled));
            }

            // Port 0 turns off both DevTools and IsDebug.
            Assert.True(CefSharpSetting.InitializedSettings(logFolder: Ui.LogFolder, debuggingPort: 0));
            Assert.False(CefSharpSetting.EnableDevTools);
            Assert.False(CefSharpSetting.IsDebug);
        }

        [Fact]
        public void ShutdownRunsHandlersOnceAndClosesTheLog()
        {
            var folder = Ui.LogFolder + "\\shutdown";
            Logger.LogContext.Close(); // an open log keeps its file until closed
            Assert.True(CefSharpSetting.InitializedSettings(logFolder: folder));
            int calls = 0;
            CefSharpSetting.OnShutdowned += (s, e) => calls++;

            CefSharpSetting.Shutdown();
            // The second Shutdown finds the settings already uninitialized and does not raise
            // OnShutdowned again.
            CefSharpSetting.Shutdown();

            Assert.Equal(1, calls);
            Assert.False(CefSharpSetting.IsInitialized);
            var log = Ui.DailyLog(folder);
            var text = File.ReadAllText(log);
            // The log holds the runtime version and the end marker, which shows Shutdown closed
            // it.
            Assert.Contains("Microsoft Edge WebView:" + CoreWebView2Environment.StandInVersion, text);
            Assert.Contains("End to write log on", text);
        }

        [Fact]
        public void BeforeInitializationAControlStaysEmpty()
        {
            // After Shutdown, a new control creates no WebView2 and adds no child control, and
            // Navigate leaves it that way.
            CefSharpSetting.Shutdown();
            using (var browser = new Browser(() => new tbWebBrowser()))
            {
                Ui.Run(() => browser.Control.Navigate("example.com"));
                Assert.Null(browser.WebView);
                Assert.Equal(0, Ui.Run(() => browser.Control.Controls.Count));
            }
        }
    }
}
