/*
 * Drives WebView2Control and its subclasses on the shared UI thread through the Browser harness.
 * CoreWebView2 members named Page... and User... play the page or user side of each exchange. Each
 * test opens a control in a shown form, navigates to a local file or to the Serve server, and
 * plays actions inside Ui.Run. It then waits for the recorded events, the scripts handed to the
 * page, or lines in the log. Settings and the log are static, so the class runs in the
 * non-parallel collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using quameVik.CoreCefSharp.Menu;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    [Collection("Shared state")]
    public class PageTests
    {
        /// <summary>
        /// Initializes the settings before each control. setUp runs before the control joins its
        /// form, so properties and handlers set there are already in place, and Navigate blocks
        /// until Navigated or NavigateError is seen.
        /// </summary>
        private static Browser Open(Action<WebView2Control> setUp = null, string url = null)
        {
            Ui.Initialize();
            var browser = new Browser(() => new CefWebBrowser(), setUp);
            browser.Navigate(url ?? Ui.Page());
            return browser;
        }

        private static string LogText()
        {
            // Reads the day's log in the folder InitializedSettings was given, closing the logger
            // before reading.
            return LogContextTests.ReadClosed(Ui.DailyLog(CefSharpSetting.LogFolder));
        }

        [Fact]
        public void PageMessagesReachNewMessage()
        {
            using (var browser = Open())
            {
                // A call to the TBWebView host object's SendMessage surfaces as NewMessage with
                // the argument unchanged.
                Ui.Run(() => browser.Core.PageCallHostObject("TBWebView", "SendMessage", "{\"action\":\"hello\"}"));
                browser.WaitFor(e => e == "NewMessage {\"action\":\"hello\"}");

                Ui.Run(() => browser.Core.PageNavigateFrame("airdroid://open?i=120&u=http%3A%2F%2F127.0.0.1%2Fa"));
                browser.WaitFor(e => e == "NewMessage {\"action\":\"open\",\"i\":120,\"u\":\"http://127.0.0.1/a\"}");

                // These two schemes are passed on as their raw addresses rather than as JSON.
                Ui.Run(() => browser.Core.PageNavigateFrame("weixin://dl/business?t=1"));
                Ui.Run(() => browser.Core.PageNavigateFrame("welmero://login"));
                browser.WaitFor(e => e == "NewMessage weixin://dl/business?t=1");
                browser.WaitFor(e => e == "NewMessage welmero://login");
            }
        }

        [Fact]
        public void ControlConstructedWithAnAddressTakesPageMessages()
        {
            Ui.Initialize();
            // The address given to the constructor loads without Navigate, so the test waits for
            // the core to exist before sending.
            using (var browser = new Browser(() => new CefWebBrowser(Ui.Page())))
            {
                Ui.WaitFor(() => browser.Core != null, "the end of initialization");
                Ui.Run(() => browser.Core.PageCallHostObject("TBWebView", "SendMessage", "hi"));
                browser.WaitFor(e => e == "NewMessage hi");
            }
        }

        [Fact]
        public void MouseDownIsReportedWithThePageAddress()
        {
            var documents = new List<string>();
            var downs = new List<DocumentEventArgs>();
            Open().Dispose(); // another control's end leaves this one's scroll positions alone
            using (var browser = Open(c =>
            {
                c.AllowMouseDown = true;
                c.DocumentCompleted += (s, e) => documents.Add(e.Url.AbsoluteUri);
                c.MouseDownDocument += (s, e) => downs.Add(e);
            }))
            {
                Ui.WaitFor(() => documents.Count == 1, "DocumentCompleted");
                // With AllowMouseDown set, the scripts handed to the page include a mousedown
                // listener.
                Assert.Contains(browser.Scripts, s => s.Contains("document.addEventListener('mousedown'"));
                // The scroll-position query is answered with a scrollY of 300, which the control
                // logs and later restores.
                browser.Answer = script => script.Contains("scrollY: window.scrollY") ? "{\"scrollY\":300}" : null;

                Ui.Run(() => browser.Core.PagePostWebMessage("{\"type\":\"MouseDown\",\"x\":10,\"y\":20}"));
                Ui.WaitFor(() => downs.Count == 1, "MouseDownDocument");
                // The event carries the type, the coordinates as ints, and in Contents the page
                // address that DocumentCompleted reported.
                Assert.Equal(new object[] { "MouseDown", 10, 20, documents[0] }, new[] { downs[0].EventType, downs[0].X, downs[0].Y, downs[0].Contents });
                Ui.WaitFor(() => LogText().Contains("ScrollPosition=300"), "the scroll position");

                browser.Navigate(Ui.Page());
                // Going back to the first page makes the control run a smooth scrollTo with the
                // recorded 300.
                Ui.Run(() => browser.Control.Back());
                Ui.WaitFor(() => browser.Scripts.Contains("window.scrollTo({top: 300, behavior: 'smooth'});"), "the scroll back");
            }
        }

        [Fact]
        public void DragAndDoubleClickAreReportedWhenAskedFor()
        {
            var events = new List<string>();
            // The page is served over HTTP, and the server answers the non-numeric path page with
            // 200.
            var server = Ui.Serve();
            using (var browser = Open(c =>
            {
                c.AllowDrop = true;
                c.DragEnter += (s, e) => events.Add($"DragEnter {e.X},{e.Y}");
                c.DragOver += (s, e) => events.Add($"DragOver {e.X},{e.Y}");
                c.DragOverDocument += (s, e) => events.Add($"DragOverDocument {e.X},{e.Y}");
                c.DragDrop += (s, e) => events.Add("DragDrop " + string.Join("|", (string[])e.Data.GetData(DataFormats.FileDrop)));
                c.DoubleClick += (s, e) => events.Add("DoubleClick " + ((DocumentEventArgs)e).Contents);
            }, server + "page"))
            {
                // With AllowDrop set, the injected scripts also include drop and dblclick
                // listeners.
                Assert.Contains(browser.Scripts, s => s.Contains("document.addEventListener('drop'"));
                Assert.Contains(browser.Scripts, s => s.Contains("document.addEventListener('dblclick'"));

                Ui.Run(() =>
                {
                    browser.Core.PagePostWebMessage("{\"type\":\"DragEnter\",\"x\":1,\"y\":2}");
                    browser.Core.PagePostWebMessage("{\"type\":\"DragOver\",\"x\":3,\"y\":4}");
                    browser.Core.PagePostWebMessage("{\"type\":\"DragDrop\",\"x\":5,\"y\":6,\"FileList\":[\"a.txt\",\"b c.png\"]}");
                    browser.Core.PagePostWebMessage("{\"type\":\"DoubleClick\",\"x\":7,\"y\":8,\"element\":\"IMG\"}");
                });
                Ui.WaitFor(() => events.Count == 5, "the document events");
                // The DragOver message raises DragOverDocument before DragOver, the drop's
                // FileList becomes FileDrop data, and the double-click's element name arrives in
                // Contents, so four messages fire five handlers.
                Assert.Equal(new[] { "DragEnter 1,2", "DragOverDocument 3,4", "DragOver 3,4", "DragDrop a.txt|b c.png", "DoubleClick IMG" }, events);
            }
        }

        [Fact]
        public void ScriptsReachThePageExactly()
        {
            using (var browser = Open())
            {
                var before = browser.Scripts.Length;
                Ui.Run(() =>
                {
                    var culture = Thread.CurrentThread.CurrentCulture;
                    // Under German culture 1.5 would format as 1,5, so the expected 1.5 shows that
                    // script arguments are formatted invariantly.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    try
                    {
                        // Even a raw script has its control character removed and its apostrophes
                        // escaped.
                        browser.Control.InvokeScript("alert('hi')\u0001");
                        // Arguments are joined with ", " and a semicolon is appended. Numbers and
                        // booleans stay bare and null is written as null. Strings go in single
                        // quotes with the apostrophe, double quote, newline and backslash escaped.
                        browser.Control.InvokeScript("show", 1.5, 2, true, null, "it's \"q\"\n\\");
                        // With InnerFormatJson on, the control character is removed from the
                        // string argument.
                        browser.Control.InnerFormatJson = true;
                        browser.Control.InvokeScript("show", "it's\u0001");
                        browser.Control.ScrollTo(new Point(0, 300));
                    }
                    finally
                    {
                        // Reset in finally so neither the flag nor the culture leaks into later
                        // scripts or tests.
                        browser.Control.InnerFormatJson = false;
                        Thread.CurrentThread.CurrentCulture = culture;
                    }
                });

                Assert.Equal(new[]
                {
                    "alert(\\'hi\\')",
                    "show(1.5, 2, true, null, 'it\\'s \\\"q\\\"\\n\\\\');",
                    "show('it\\'s');",
                    "window.scrollTo({top: 300, behavior: 'smooth'});",
                }, browser.Scripts.Skip(before));
            }
        }

        [Fact]
        public void ElementValuesComeBackWithoutQuotesAndAreSetEscaped()
        {
            var got = new List<string>();
            using (var browser = Open(c => c.GotDocumentElement += (s, value) => got.Add(value)))
            {
                // Picks a JSON string answer by which script asked: innerText reads, reads by the
                // 'input' tag, or otherwise reads by class name.
                browser.Answer = script => script.Contains("innerText") ? "\"inner text\"" : script.Contains("'input'") ? "\"by tag\"" : "\"by class\"";
                var before = browser.Scripts.Length;
                Ui.Run(() =>
                {
                    browser.Control.GetInputElemByClassName("user'name");
                    browser.Control.GetInputElemByTagName();
                    browser.Control.GetElemInnerTextByClassName("title");
                    browser.Control.SetInputElemByClassName("user", "it's\na\\b");
                });

                Ui.WaitFor(() => got.Count == 3, "GotDocumentElement");
                // Values arrive through GotDocumentElement with their surrounding quotes removed,
                // in the order of the calls.
                Assert.Equal(new[] { "by class", "by tag", "inner text" }, got);
                var scripts = browser.Scripts.Skip(before).ToArray();
                // The apostrophe in the class name is escaped in the generated script.
                Assert.Contains("getElementsByClassName('user\\'name')", scripts[0]);
                // The value being set is escaped for a single-quoted JS string, including its
                // newline and backslash.
                Assert.Contains("elm[0].value = 'it\\'s\\na\\\\b';", scripts[3]);
            }
        }

        /// <summary>
        /// Records only UnRegister calls and method calls; MenuMethods maps a strip item's Name to
        /// the method name and argument to call.
        /// </summary>
        private sealed class Repository : IMenuObjectRepository
        {
            internal readonly List<string> Calls = new List<string>();

            public Dictionary<string, KeyValuePair<string, object>> MenuMethods { get; set; } = new Dictionary<string, KeyValuePair<string, object>>();

            public string RegisterMenuName => "menu";

            public void Register(string name, object value) => MenuMethods[name] = new KeyValuePair<string, object>(name, value);

            public bool UnRegister(string name)
            {
                Calls.Add("UnRegister " + name);
                return true;
            }

            public void UnRegisterAll() => MenuMethods.Clear();

            public Task<bool> TryCallMethodAsync(string method_name, object parameters)
            {
                Calls.Add($"{method_name} {parameters}");
                return Task.FromResult(true);
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public void ContextMenuShowsTheStripAndCallsTheRepository()
        {
            var repository = new Repository();
            // The item named copy maps to CopyText with the argument "payload"; paste has no
            // entry.
            repository.MenuMethods["copy"] = new KeyValuePair<string, object>("CopyText", "payload");
            using (var browser = Open(c =>
            {
                c.IsWebBrowserContextMenuEnabled = true;
                c.MenuObjectRepository = repository;
                c.ContextMenuStrip = new ContextMenuStrip();
                c.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Copy", new Bitmap(8, 8)) { Name = "copy" });
                c.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                c.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Paste") { Name = "paste" });
            }))
            {
                // The menu is built from ContextMenuStrip: items become Command entries labelled
                // with their text, the separator gets an empty label, and each entry gets a
                // distinct command id.
                var items = Ui.Run(() => browser.Core.UserRequestContextMenu().ToArray());

                Assert.Equal(new[] { "Copy Command", " Separator", "Paste Command" }, items.Select(i => $"{i.Label} {i.Kind}"));
                Assert.Equal(3, items.Select(i => i.CommandId).Distinct().Count());
                var png = new byte[4];
                // The item's image is handed over as a PNG stream, checked here by its four
                // signature bytes; the item without an image has no icon.
                items[0].Icon.Read(png, 0, 4);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png);
                Assert.Null(items[2].Icon);

                Ui.Run(() => items[0].UserSelect());
                Ui.Run(() => items[2].UserSelect());
                // Selecting Copy calls TryCallMethodAsync with the mapped name and argument; Paste
                // has no mapping and makes no call.
                Assert.Equal(new[] { "CopyText payload" }, repository.Calls);

                var core = browser.Core;
                // Disposing the form unregisters the repository under its RegisterMenuName and
                // removes every host object from the core.
                browser.Dispose();
                Assert.Equal("UnRegister menu", repository.Calls.Last());
                Assert.Empty(Ui.Run(() => core.HostObjectNames.ToArray()));
            }
        }

        [Fact]
        public void DeadRendererReloadsTheStartAddress()
        {
            var start = Ui.Page();
            using (var browser = Open(url: start))
            {
                // Moving to a second page first shows that the reload goes to the start address
                // and not to the current page.
                browser.Navigate(Ui.Page());
                browser.Clear();
                Ui.Run(() => browser.Core.KillRenderProcess());
                browser.WaitFor(e => e == $"Navigated {start} 200");
            }
        }

        [Fact]
        public void DebugLogOpensNewWindowsInPlaceAndLogsRequests()
        {
            var target = Ui.Page();
            using (var browser = Open(c => c.IsDebugLog = true))
            {
                browser.Clear();
                // With IsDebugLog set, a window.open request is reported as handled and the target
                // loads in this control, and the request is logged with its URI and method.
                Assert.True(Ui.Run(() => browser.Core.PageOpenWindow(target)));
                browser.WaitFor(e => e == $"Navigated {target} 200");
                Assert.Contains("Request Uri:" + target + ", Method:GET", LogText());
            }
        }

        [Fact]
        public void WithoutWebSecurityFailedLoadsAreLogged()
        {
            // An empty web.dll in the working folder is present while the control opens, and the
            // assertion after opening shows DisabledWebSecurity on. It is deleted in finally so
            // later tests start without it.
            var webDll = Path.Combine(Environment.CurrentDirectory, "web.dll");
            File.WriteAllText(webDll, "");
            try
            {
                // A port just found free has no listener, so the load fails with connection
                // refused, and that failure is logged as JSON with errorText.
                var refused = $"http://127.0.0.1:{Ui.FreePort()}/";
                using (var browser = Open(url: refused))
                {
                    Assert.True(CefSharpSetting.DisabledWebSecurity);
                    var arguments = browser.Core.Environment.Options.AdditionalBrowserArguments;
                    // Each extra browser argument is followed by a space.
                    Assert.Contains("--disable-web-security ", arguments);
                    Assert.Contains("--allow-running-insecure-content ", arguments);
                    Assert.Contains("\"errorText\":\"net::ERR_CONNECTION_REFUSED\"", LogText());
                }
            }
            finally
            {
                File.Delete(webDll);
            }
        }

        [Fact]
        public void RuntimeCallsKeyFilterAndDisposal()
        {
            using (var browser = Open())
            {
                var core = browser.Core;
                Ui.Run(() =>
                {
                    browser.Control.ClearWebView2(DateTime.Now.AddDays(-1), DateTime.Now);
                    browser.Control.OpenTaskManagerWindow();
                });
                // ClearWebView2 clears the AllProfile data kind in a single call.
                Assert.Equal(new[] { CoreWebView2BrowsingDataKinds.AllProfile }, core.Profile.ClearedDataKinds.ToArray());
                Assert.True(core.IsTaskManagerWindowOpen);

                var handled = Ui.Run(() => new[] { Keys.Control | Keys.A, Keys.Control | Keys.C, Keys.Control | Keys.V, Keys.Control | Keys.X, Keys.F12, Keys.Control | Keys.R, Keys.Alt | Keys.F4, Keys.F5 }
                    .Select(k => browser.WebView.UserPressKey(k)).ToArray());
                // Ctrl+A, C, V, X and F12 are reported as not handled, while Ctrl+R, Alt+F4 and F5
                // are reported as handled.
                Assert.Equal(new[] { false, false, false, false, false, true, true, true }, handled);

                Assert.Contains("TBWebView", Ui.Run(() => core.HostObjectNames.ToArray()));
                browser.Dispose();
                // The TBWebView host object exists while the control lives and is gone once the
                // form is disposed.
                Assert.Empty(Ui.Run(() => core.HostObjectNames.ToArray()));
            }
        }
    }
}
