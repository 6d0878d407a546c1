namespace quameVik.CoreCefSharp
{
    public class BaseBrowserUserControl
    {
        /// <summary>
        /// 处理向JS中发送的事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="msg">发送的JSON格式消息</param>
        public delegate void NewMessageHandler(object sender, string msg);

        /// <summary>
        /// 处理浏览器加载的事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="progress">加载进度</param>
        public delegate void WebBrowserProgressHandler(object sender, double progress);
    }

    /// <summary>
    ///     浏览器选项卡控件
    /// </summary>
    public class BrowserTabUserControl : WebView2Control
    {
        /// <summary>
        ///     浏览器选项卡控件构造函数
        /// </summary>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        public BrowserTabUserControl(int width = 0, int height = 0) : this("", width, height, "")
        {
        }

        public BrowserTabUserControl(string url, int width = 0, int height = 0) : this(url, width, height, "")
        {
        }

        public BrowserTabUserControl(string url, int width, int height, string cache_path) : base(url, width, height,
            cache_path)
        {
        }
    }
}
