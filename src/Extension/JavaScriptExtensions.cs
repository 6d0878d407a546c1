/*
 * Cleans a string before it is placed inside a single-quoted JavaScript literal, in a fixed order.
 * Raw control characters become spaces, literal escape text for control codes is deleted,
 * backslashes and single quotes are escaped, and the result is trimmed.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace quameVik.CoreCefSharp.Extension
{
    /// <summary>
    /// JavaScriptExtensions.
    /// </summary>
    public static class JavaScriptExtensions
    {
        // 需要清除的 Unicode 控制字符列表
        private static List<string> _listCtrlChars = new List<string>
        {
            "\\u0000", "\\u0001", "\\u0002", "\\u0003", "\\u0004", "\\u0005", 
            "\\u0006", "\\u0007", "\\u0008", "\\u0009", "\\u000A", 
            "\\u000B", "\\u000C", "\\u000D", "\\u000E", "\\u000F", 
            "\\u0010", "\\u0011", "\\u0012", "\\u0013", "\\u0014", "\\u0015", 
            "\\u0016", "\\u0017", "\\u0018", "\\u0019", "\\u001A", 
            "\\u001B", "\\u001C", "\\u001D", "\\u001E", "\\u001F", "\\u007F"
        };

        private static string RemoveControlCharacters(string js)
        {
            // Covers C0 (0x00-0x1F), DEL and C1 (0x7F-0x9F). Each one becomes a single space, so a
            // tab between a and b gives "a b" and the length is kept.
            return Regex.Replace(js, @"[\x00-\x1F\x7F-\x9F]", " ");
        }

        private static string EscapeSpecialCharacters(string js)
        {
            // Doubles each backslash and puts a backslash before each single quote, so it's
            // becomes it\'s and cannot close the surrounding quotes.
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < js.Length; i++)
            {
                char currentChar = js[i];
                switch (currentChar)
                {
                    case '\'':
                        result.Append("\\'");
                        break;
                    case '\\':
                        result.Append("\\\\");
                        break;
                    default:
                        result.Append(currentChar);
                        break;
                }
            }
            return $"{result}";
        }

        private static string ClearControlCharacters(string js)
        {
            StringBuilder builder = new StringBuilder();
            int i = 0;

            while (i < js.Length)
            {
                if (js[i] == '\\' && i + 5 < js.Length && _listCtrlChars.Contains(js.Substring(i, 6)))
                {
                    i += 6;
                }
                else
                {
                    builder.Append(js[i++]);
                }
            }
            return $"{builder}";
        }

        /// <summary>
        /// 替换常用换行符号.
        /// </summary>
        /// <param name="js"></param>
        /// <returns></returns>
        private static string ReplaceJsonString(string js)
        {
            return js.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        /// <summary>
        /// Js 字符串清理，与 Js 通讯时，过滤特殊字符（Unicode 控制字符、需要转义的字符）.
        /// </summary>
        /// <param name="js"></param>
        /// <returns></returns>
        public static string CleanJsonForParsing(this string js)
        {
            if (string.IsNullOrEmpty(js)) { return js; }
            js = RemoveControlCharacters(js);
            js = ClearControlCharacters(js);
            js = EscapeSpecialCharacters(js);
            js = ReplaceJsonString(js);
            // Trim also removes spaces that stripped control characters left at either end.
            return js.Trim();
        }

    }
}
