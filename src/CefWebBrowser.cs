using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using quameVik.CoreCefSharp.Json;
using quameVik.CoreCefSharp.Logger;
using quameVik.CoreCefSharp.Extension;

namespace quameVik.CoreCefSharp
{
    /// <summary>
    /// 封装两级WebView2Control控件
    /// </summary>
    public class CefWebBrowser : WebView2Control
    {
        /// <summary>
        /// 指定创建WebBrowser容器可选URL, 宽度，高度，缓存目录
        /// </summary>
        /// <param name="url">可空参数，可任意填写Browser Control URL。</param>
        /// <param name="width">指定创建Browser控件的宽度值</param>
        /// <param name="height">指定创建Browser控件的高度值</param>
        /// <param name="cache_path">网页缓存目录，可为空</param>
        public CefWebBrowser(string url,
                            int width,
                            int height,
                            string cache_path = "")
         : this(url, width, height, true, cache_path)
        { }

        /// <summary>
        /// 指定创建WebBrowser容器url, 宽度，高度等参数
        /// </summary>
        /// <param name="url">可空参数，可任意填写Browser Control URL。</param>
        /// <param name="width">指定创建Browser控件的宽度值</param>
        /// <param name="height">指定创建Browser控件的高度值</param>
        public CefWebBrowser(string url = "",
                            int width = 0,
                            int height = 0)
         : this(url, width, height, true, "")
        { }

        /// <summary>
        /// 指定创建WebBrowser容器url, 宽度，高度等参数
        /// </summary>
        /// <param name="url">可空参数，可任意填写Browser Control URL。</param>
        /// <param name="width">指定创建Browser控件的宽度值</param>
        /// <param name="height">指定创建Browser控件的高度值</param>
        /// <param name="flag">预留参数值</param>
        /// <param name="cache_path">网页缓存目录，可为空</param>
        private CefWebBrowser(string url,
                            int width,
                            int height,
                            bool flag,
                            string cache_path)
        : base(url, width, height, cache_path)
        { }
    }
}
