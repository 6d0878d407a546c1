/*
 * Tests the four WebView2Control kinds through a Browser helper that builds each control from a
 * factory, optionally configures it, and records what it reports as strings in browser.Events.
 * Each test calls Ui.Initialize first, since that sets the log severity the controls read. Control
 * members are read and set inside Ui.Run, and asynchronous steps are awaited with WaitFor before
 * the recorded events are checked. The checks cover the hosted WebView2, the loading picture and
 * the user data folder, the browser arguments, sizing, address formatting, history and error
 * endings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using quameVik.CoreCefSharp.Extension;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so a test that re-initializes Ui with
    /// another log severity cannot change the arguments seen by another test running beside it.
    /// </summary>
    [Collection("Shared state")]
    public class BrowserTests
    {
        /// <summary>
        /// Gives one single-argument row per control kind, so each theory runs four times; the
        /// names must match the cases in Create.
        /// </summary>
        public static IEnumerable<object[]> Kinds() => new[] { "CefWebBrowser", "tbWebBrowser", "tbWebBrowserEx", "BrowserTabUserControl" }.Select(k => new object[] { k });

        /// <summary>
        /// Any name but the first three gives a BrowserTabUserControl with "tab-cache" as its last
        /// argument; the cache check below expects that name to choose the folder.
        /// </summary>
        private static WebView2Control Create(string kind)
        {
            switch (kind)
            {
                case "CefWebBrowser": return new CefWebBrowser();
                case "tbWebBrowser": return new tbWebBrowser();
                case "tbWebBrowserEx": return new tbWebBrowserEx();
                default: return new BrowserTabUserControl("", 0, 0, "tab-cache");
            }
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void ControlHostsTheWebView2WithLoadingPictureAndCacheFolder(string kind)
        {
            Ui.Initialize();
            using (var browser = new Browser(() => Create(kind)))
            {
                // Single throws unless there is exactly one PictureBox, so no loading picture and
                // several loading pictures both fail here.
                var picture = Ui.Run(() => browser.Control.Controls.OfType<PictureBox>().Single());
                Assert.Equal(new Size(16, 16), Ui.Run(() => picture.Image.Size));
                Assert.Contains(browser.WebView, Ui.Run(() => browser.Control.Controls.Cast<Control>().ToArray()));

                var page = Ui.Page();
                browser.Navigate(page);
                Assert.Contains($"Navigated {page} 200", browser.Events);
                // The folder name is the Md5 of "tab-cache" for BrowserTabUserControl and of
                // "WebView2Control" for the other kinds, under the log folder; the environment
                // exists only after a navigation, so this is read after Navigate.
                var cache = Path.Combine(CefSharpSetting.LogFolder, (kind == "BrowserTabUserControl" ? "tab-cache" : "WebView2Control").Md5());
                Assert.Equal(cache, browser.Core.Environment.UserDataFolder);
                Assert.True(Directory.Exists(cache));
                var arguments = browser.Core.Environment.Options.AdditionalBrowserArguments;
                // The trailing space requires another switch to follow the language, and with the
                // default severity the arguments must end in --disable-logging.
                Assert.Contains("--lang=en-US ", arguments);
                Assert.EndsWith("--disable-logging", arguments);
                Assert.DoesNotContain("--allow-running-insecure-content", arguments);
                // The runtime reads only the last of each switch, so each holds all its features.
                Assert.Single(Regex.Matches(arguments, "--enable-features=").Cast<Match>());
                // Exactly one --disable-features switch may appear, and msHubApps must follow a
                // comma in it, so it is joined to at least one other feature.
                Assert.Contains(",msHubApps", Regex.Matches(arguments, @"--disable-features=\S+").Cast<Match>().Single().Value);
            }
        }

        [Fact]
        public void LoggingSeverityTurnsOnBrowserLogging()
        {
            // Info severity swaps --disable-logging for a log file; the finally block restores the
            // default so later tests get --disable-logging again.
            Ui.Initialize(CefLogSeverity.Info);
            try
            {
                using (var browser = new Browser(() => new CefWebBrowser()))
                {
                    browser.Navigate(Ui.Page());
                    var arguments = browser.Core.Environment.Options.AdditionalBrowserArguments;
                    // Only the start of the log file name, edge_debug. under the log folder, is
                    // checked.
                    Assert.Contains("--enable-logging --log-file=\"" + CefSharpSetting.LogFolder + "\\edge_debug.", arguments);
                    Assert.DoesNotContain("--disable-logging", arguments);
                    Assert.DoesNotContain("--disable-web-security", arguments);
                }
            }
            finally
            {
                Ui.Initialize();
            }
        }

        [Fact]
        public void ControlFillsItsParentLessBodySizeAndPassesPropertiesOn()
        {
            Ui.Initialize();
            // The configure step runs on the control before the checks, taking 15 by 65 pixels off
            // the size the control would otherwise get from its parent.
            using (var browser = new Browser(() => new CefWebBrowser(), c => { c.BodySize = new Size(15, 65); c.KeepParentSize = true; }))
            {
                Ui.Run(() => browser.Control.Refresh());
                // The form's Tag holds a Size; for a Tag of 300 by 200 the control must be 285 by
                // 135.
                Assert.Equal(Ui.Run(() => (Size)browser.Form.Tag - new Size(15, 65)), Ui.Run(() => browser.Control.Size));
                Assert.Equal(Ui.Run(() => browser.Control.ClientRectangle), Ui.Run(() => browser.WebView.Bounds));

                Ui.Run(() =>
                {
                    browser.Control.BackColor = Color.Red;
                    browser.Control.Height = 120;
                });
                Assert.Equal(Color.Red, Ui.Run(() => browser.WebView.BackColor));
                // Setting Height to 120 leaves 55, because the body height of 65 is taken off
                // again.
                Assert.Equal(120 - 65, Ui.Run(() => browser.Control.Height));
                // The Height setter gives the WebView2 the new height too; the control's next size
                // change (here, the window system's answer) fits it to the client area again.
                Ui.WaitFor(() => browser.Control.ClientRectangle == browser.WebView.Bounds, "the WebView2 to fit the control");
                // Visibility is passed on to the WebView2 both ways, checked first as shown and
                // then as hidden.
                Assert.True(Ui.Run(() => browser.WebView.Visible));
                Ui.Run(() => browser.Control.Visible = false);
                Assert.False(Ui.Run(() => browser.WebView.Visible));
            }
        }

        [Fact]
        public void NavigateFormatsTheAddress()
        {
            Ui.Initialize();
            var started = new List<string>();
            // Every navigation is cancelled as it starts, so only the address the control built is
            // recorded and no page loads.
            using (var browser = new Browser(() => new CefWebBrowser(), c => c._webView.NavigationStarting += (s, e) =>
            {
                started.Add(e.Uri);
                e.Cancel = true;
            }))
            {
                foreach (var address in new[] { "example.com", "//host/p", @"C:\dir\a b.html", "file:///tmp/x%20y.html" })
                {
                    browser.Navigate(address);
                }
                // A bare host gets https and a trailing slash, a leading // gets https, a Windows
                // path becomes a file URI with its space as %20, and a file URI is kept as given.
                Assert.Equal(new[] { "https://example.com/", "https://host/p", "file:///C:/dir/a%20b.html", "file:///tmp/x%20y.html" }, started);
            }
        }

        [Fact]
        public void NavigationRaisesItsEventsAndShowsTheLoadingPictureWhileLoading()
        {
            Ui.Initialize();
            var page = Ui.Page();
            using (var browser = new Browser(() => new CefWebBrowser()))
            {
                // ContentLoading is hooked once initialization completes, so the picture's
                // visibility at the moment content starts loading is recorded.
                Ui.Run(() => browser.WebView.CoreWebView2InitializationCompleted += (s, e) =>
                    browser.Core.ContentLoading += (s2, e2) => browser.Add("Picture " + browser.Control.Controls.OfType<PictureBox>().Single().Visible));
                browser.Navigate(page);
                // Both waits are needed before reading Events, because the document and the final
                // loading state arrive after Navigate returns.
                browser.WaitFor(e => e == "DocumentAvailable");
                browser.WaitFor(e => e == "Loading False False False");

                var events = browser.Events;
                Assert.Contains("Picture True", events);
                // Leaving out the Picture entries, the first three events must come in this order:
                // progress, then the loading state, then the address.
                Assert.Equal(new[] { "Progress 0.1", "Loading True False False", "Navigating " + page },
                    events.Where(e => !e.StartsWith("Picture")).Take(3));
                Assert.Contains($"Navigated {page} 200", events);
                Assert.Equal(page, Ui.Run(() => browser.Control.Url));
                Assert.Contains("Progress 1", events);
                // After loading the picture is removed rather than hidden, although it was visible
                // while content loaded.
                Assert.Empty(Ui.Run(() => browser.Control.Controls.OfType<PictureBox>().ToArray()));
            }
        }

        [Fact]
        public void BackForwardReloadAndStopFollowTheHistory()
        {
            Ui.Initialize();
            string a = Ui.Page(), b = Ui.Page(), server = Ui.Serve();
            using (var browser = new Browser(() => new CefWebBrowser()))
            {
                Assert.False(Ui.Run(() => browser.Control.CanGoBack || browser.Control.CanGoForward));
                browser.Navigate(a);
                browser.Navigate(b);
                Assert.True(Ui.Run(() => browser.Control.CanGoBack));

                // Each Clear empties the recorded events, so the waits and checks that follow see
                // only the next step's events.
                browser.Clear();
                Ui.Run(() => browser.Control.Back());
                browser.WaitFor(e => e == $"Navigated {a} 200");
                // Going back to the first page sets the last flag of the loading event, matching
                // CanGoForward being true just below.
                Assert.Contains("Loading False False True", browser.Events);
                Assert.True(Ui.Run(() => browser.Control.CanGoForward));

                browser.Clear();
                Ui.Run(() => browser.Control.Forward());
                browser.WaitFor(e => e == $"Navigated {b} 200");
                Assert.False(Ui.Run(() => browser.Control.CanGoForward));

                browser.Clear();
                Ui.Run(() => browser.Control.Reload());
                browser.WaitFor(e => e == $"Navigated {b} 200");

                // A 404 page still ends in Navigated, with 404 as its status, rather than in an
                // error.
                browser.Navigate(server + "404");
                Assert.Contains($"Navigated {server}404 404", browser.Events);

                browser.Clear();
                // Stop is called only after Navigating is seen, so the stop interrupts the slow
                // page, which must end in NavigateError None with no Navigated.
                Ui.Run(() => browser.Control.Navigate(server + "slow"));
                browser.WaitFor(e => e.StartsWith("Navigating "));
                Ui.Run(() => browser.Control.Stop());
                browser.WaitFor(e => e.StartsWith("NavigateError None"));
                Assert.DoesNotContain(browser.Events, e => e.StartsWith("Navigated "));
            }
        }

        [Fact]
        public void RefusedConnectionAndWelmeroAddressesEndInErrors()
        {
            Ui.Initialize();
            // Nothing listens on the free port, so the connection is refused and must end in
            // NavigateError with the ConnectionFailed text.
            var refused = $"http://127.0.0.1:{Ui.FreePort()}/";
            using (var browser = new Browser(() => new CefWebBrowser()))
            {
                browser.Navigate(refused);
                Assert.Contains($"NavigateError ConnectionFailed {refused} Indicates that a connection to the destination was not established.", browser.Events);

                browser.Clear();
                // Navigating the welmero address through the core object must end in NavigateError
                // None with Cancel set on the control, and without a Navigating event for it.
                Ui.Run(() => browser.Core.Navigate("welmero://open?id=1"));
                browser.WaitFor(e => e.StartsWith("NavigateError None"));
                Assert.True(Ui.Run(() => browser.Control.Cancel));
                Assert.DoesNotContain(browser.Events, e => e.StartsWith("Navigating welmero"));
            }
        }
    }
}
