/*
 * Declares two WebView2Control subclasses that add no behaviour of their own. tbWebBrowser passes
 * its URL, size and cache path straight to the base control, with a 200 by 200 default size.
 * tbWebBrowserEx adds a set of properties marked obsolete plus an initialisation flag. The
 * obsolete properties only store values, and nothing in these classes reads them.
 */
using System;
using System.Drawing;
using System.Web;
using System.Windows.Forms;

namespace quameVik.CoreCefSharp
{
    public class tbWebBrowser : WebView2Control
    {
        /// <summary>
        /// Omitting arguments gives an empty URL and cache path and a 200 by 200 control.
        /// </summary>
        public tbWebBrowser(string url = "", int width = 200, int height = 200, string cache_path = "") : base(url,
            width, height, cache_path)
        {
        }
    }

    public class tbWebBrowserEx : tbWebBrowser
    {
        /// <summary>
        /// Defaults of 0 are passed explicitly, so an Ex control created without a size gets 0 by
        /// 0, not the 200 by 200 of its parent.
        /// </summary>
        public tbWebBrowserEx(string url = "", int width = 0, int height = 0, string cache_path = "") : base(url,
            width, height, cache_path)
        {
        }

        /// <summary>
        ///     设备的序列号
        /// </summary>
        [Obsolete("This property indicates that the serial number of the device is no longer in use.")]
        public string SN { get; set; }

        /// <summary>
        ///     设置是否显示Loading
        /// </summary>
        [Obsolete("This property is no longer in use")]
        public bool ShowLoading { get; } = true;

        /// <summary>
        ///     设置显示Loading时候的背景颜色
        /// </summary>
        [Obsolete("This property is no longer in use")]
        public Color LoadingColor { get; set; } = Color.Empty;

        /// <summary>
        ///     设置显示Loading时候的动画
        /// </summary>
        [Obsolete("This property is no longer in use")]
        public Image LoadingGif { get; set; }

        /// <summary>
        ///     设置显示Loading时候文字的字体
        /// </summary>
        [Obsolete("This property is no longer in use")]
        public Font LoadingFont { get; set; }

        /// <summary>
        ///     指示iOS设备是否越狱
        /// </summary>
        [Obsolete("This property indicates that iOS devices of jailbroken content or non-jailbroken content is no longer in use")]
        public bool Jailbreaked { get; set; } = false;

        /// <summary>
        ///     表示是否连接网络
        /// </summary>
        [Obsolete("This property is no longer in use")]
        public bool IsConnected { get; set; }

        /// <summary>
        ///     设置是否显示导航错误时的页面
        /// </summary>
        [Obsolete("This property is no longer in use")]
        public bool ShowNavigateErrorPage { get; set; }

        /// <summary>
        ///     设置是否显示进度条
        /// </summary>
        [Obsolete("This property is no longer in use")]
        public bool ShowProgress { get; set; } = false;

        /// <summary>
        ///     检查内嵌页面是否加载成功
        /// </summary>
        [Obsolete("Check whether the embedded page has been loaded successfully. This property is no longer in use")]
        public bool HasLoaded { get; set; } = false;

        /// <summary>
        ///     开启/关闭错误提示
        /// </summary>
        [Obsolete("This property is no longer in use")]
        public bool ScriptErrorsSuppressed { get; set; }

        /// <summary>
        /// Unlike the properties above it is not obsolete; it starts false and nothing in these
        /// classes changes it.
        /// </summary>
        public bool HasInit { get; set; } = false;
    }
}
