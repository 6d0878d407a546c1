// Stand-in for the Microsoft Edge WebView2 WinForms control (Microsoft.Web.WebView2.WinForms),
// which cannot run on these machines. It renders no page: it paints the current address.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private Uri _source;
        private Task _initialization;

        public WebView2()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        [Browsable(false)]
        public CoreWebView2 CoreWebView2 { get; private set; }

        /// <summary>
        /// Only stored and never applied here, while the real control zooms the page to it.
        /// </summary>
        public double ZoomFactor { get; set; } = 1;

        public bool AllowExternalDrop { get; set; } = true;

        public bool CanGoBack => CoreWebView2 != null && CoreWebView2.CanGoBack;

        public bool CanGoForward => CoreWebView2 != null && CoreWebView2.CanGoForward;

        /// <summary>Setting it navigates, once the browser is initialized (initializing it first when needed).</summary>
        public Uri Source
        {
            get { return CoreWebView2 == null ? _source : new Uri(CoreWebView2.Source); }
            set
            {
                _source = value ?? throw new ArgumentNullException(nameof(value));
                if (CoreWebView2 == null)
                {
                    _ = EnsureCoreWebView2Async();
                }
                else
                {
                    CoreWebView2.Navigate(value.AbsoluteUri);
                }
            }
        }

        /// <summary>Completes later, on the caller's UI thread, as the runtime does; a second call joins the first.</summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            // A later call with another environment joins the first here, whereas the real control
            // throws an ArgumentException when the environment differs from the one it was
            // initialized with.
            if (_initialization == null || _initialization.IsFaulted)
            {
                _initialization = Initialize(environment);
            }
            return _initialization;
        }

        private async Task Initialize(CoreWebView2Environment environment)
        {
            try
            {
                environment = environment ?? await CoreWebView2Environment.CreateAsync();
                await Task.Yield();
                CoreWebView2 = new CoreWebView2(this, environment);
            }
            catch (Exception ex)
            {
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(ex));
                throw;
            }
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));
            if (_source != null)
            {
                CoreWebView2.Navigate(_source.AbsoluteUri);
            }
        }

        public void GoBack() => CoreWebView2?.GoBack();

        public void GoForward() => CoreWebView2?.GoForward();

        public void Stop() => CoreWebView2?.Stop();

        /// <summary>The user's part (stand-in only): the user presses a key in the browser; true when handled.</summary>
        public bool UserPressKey(Keys keyData)
        {
            var args = new KeyEventArgs(keyData);
            OnKeyDown(args);
            return args.Handled;
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        internal void OnNavigationStarting(CoreWebView2NavigationStartingEventArgs e)
        {
            NavigationStarting?.Invoke(this, e);
        }

        internal void OnNavigationCompleted(CoreWebView2NavigationCompletedEventArgs e)
        {
            NavigationCompleted?.Invoke(this, e);
            Refresh(); // paints the new address now: under Mono, Invalidate alone left it unpainted
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            TextRenderer.DrawText(e.Graphics, Source?.AbsoluteUri ?? "", Font, new Point(4, 4), Color.Black);
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            CoreWebView2?.Stop();
            base.Dispose(disposing);
        }
    }
}
