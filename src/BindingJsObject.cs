/*
 * Exposes a COM-visible object that script can call, forwarding each message string to the
 * WebView2Control given at construction.
 */
using System.Runtime.InteropServices;

namespace quameVik.CoreCefSharp
{
    /// <summary>
    /// 将本地csharp或者vb.net类暴露给js环境的桥接类
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class BindingJsObject
    {
        private readonly WebView2Control _webview;

        public BindingJsObject()
        {
        }

        public BindingJsObject(WebView2Control web)
        {
            _webview = web;
        }

        public string Name { get; set; }

        public void SendMessage(string message)
        {
            // With the parameterless constructor no control is held, so the null-conditional call
            // drops the message.
            _webview?.OnSendMessage(message);
        }

        public void SendMessage_(string message)
        {
            _webview?.OnSendMessage(message);
        }
    }
}
