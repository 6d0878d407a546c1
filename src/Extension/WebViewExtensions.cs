/*
 * Turns a JavaScript function name and .NET arguments into a call expression and runs it in a
 * WinForms WebView2. Arguments are rendered by type: null as null, numbers in invariant culture
 * and booleans in lowercase. Everything else becomes a single-quoted string, escaped either by the
 * replaceable EncodeScriptParam or by EscapeScriptString, as CefSharpSetting.InnerFormatJson
 * chooses.
 */
using quameVik.CoreCefSharp.Json;
using Microsoft.Web.WebView2.WinForms;
using System.Globalization;
using System.Text;
using System;

namespace quameVik.CoreCefSharp.Extension
{
    /// <summary>
    /// WebViewExtensions,Winform WebView2 webBrowser 拓展 方法.
    /// </summary>
    public static class WebViewExtensions
    {
        /// <summary>
        /// 生成脚本调用参数.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        internal static string GetScriptForJavascriptMethodWithArgs(string methodName, object[] args)
        {
            // Builds name(a, b); with the name inserted verbatim. For example, show with 1.5, true
            // and a'b gives show(1.5, true, 'a\'b'); when InnerFormatJson is false.
            var strParams = new StringBuilder();
            strParams.Append(methodName);
            strParams.Append("(");
            try
            {
                if (args != null && args.Length > 0)
                {
                    for (int k = 0; k < args.Length; k++)
                    {
                        var arg = args[k];
                        if (arg == null)
                        {
                            strParams.Append("null");
                        }
                        else if (arg.IsNumber())
                        {
                            // Invariant culture keeps the decimal point, so 1.5 is never written
                            // as 1,5.
                            strParams.Append(Convert.ToString(args[k], CultureInfo.InvariantCulture));
                        }
                        else if (arg is bool)
                        {
                            // bool.ToString yields True or False, which JavaScript would read as
                            // identifiers, so it is lowercased.
                            strParams.Append(args[k].ToString().ToLowerInvariant());
                        }
                        else
                        {
                            if (CefSharpSetting.InnerFormatJson)
                            {
                                strParams.Append("'").Append(EncodeScriptParam(arg.ToString())).Append("'");
                            }
                            else
                            {
                                strParams.Append("'").Append(EscapeScriptString(arg.ToString())).Append("'");
                            }
                        }
                        strParams.Append(", ");
                    }

                    // Drops the trailing ", " added after the last argument. This runs only when
                    // there was at least one argument.
                    strParams.Remove(strParams.Length - 2, 2);

                }


            }
            catch { }
            strParams.Append(");");
            return $"{strParams}";
        }

        /// <summary>
        /// 转义为 JavaScript 单引号字符串内容，保持原值不变.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeScriptString(string value)
        {
            if (string.IsNullOrEmpty(value)) { return value; }
            var builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': builder.Append("\\\\"); break;
                    case '\'': builder.Append("\\'"); break;
                    case '"': builder.Append("\\\""); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < 0x20 || (c >= 0x7F && c <= 0x9F) || c == '\u2028' || c == '\u2029')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            return $"{builder}";
        }

        /// <summary>
        /// JavaScript 参数 正则清理，可覆盖.
        /// </summary>
        public static Func<string, string> EncodeScriptParam { get; set; } = str =>
        {
            // This is the default cleaner. Because the property is static, assigning a new
            // delegate changes how every string argument is encoded process-wide while
            // InnerFormatJson is set.
            return str.CleanJsonForParsing();
        };

        /// <summary>
        /// 执行方法.
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="methodName"></param>
        /// <param name="args"></param>
        public static void ExecuteScriptAsync(this WebView2 webView, string methodName, params object[] args)
        {
            string script = GetScriptForJavascriptMethodWithArgs(methodName, args);
            // Does nothing when the control or its CoreWebView2 is null, as before initialization.
            // The returned task is not awaited, so the script's result and errors are not observed
            // here.
            webView?.CoreWebView2?.ExecuteScriptAsync(script);
        }

    }
}
