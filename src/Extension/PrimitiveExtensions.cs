/*
 * String and value helpers used by the browser code: type and text tests, case-insensitive
 * comparisons, MD5 hashing, turning local paths into file URLs, URL normalization, path checks,
 * folder creation and tolerant integer parsing. The URL helpers build on each other. FormatUrl
 * uses IsFileUrl to pick a branch and FileToUrl to add the file protocol prefix held by EdgeView.
 * Several helpers swallow exceptions and return false, a random value or a sentinel instead of
 * throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace quameVik.CoreCefSharp.Extension
{
    /// <summary>
    /// 基本数据类型.
    /// </summary>
    public static class PrimitiveExtensions
    {
        /// <summary>
        /// validate the value is a number or not.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNumber(this object value)
        {
            // Only boxed built-in numeric types pass. Char, bool, enums, null and numeric strings
            // such as "5" all return false.
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }

        /// <summary>
        /// 判断文本是不是数字.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsDigit(this string str)
        {
            // Null or empty input gives false. For null, the Length access throws and the catch
            // keeps the result false.
            bool result = !string.IsNullOrEmpty(str);
            try
            {
                for (int i = 0; i < str.Length; i++)
                {
                    // Char.IsDigit accepts any Unicode decimal digit but no sign or decimal point,
                    // so "123" is true while "-1" and "1.5" are false.
                    if (!Char.IsDigit(str, i))
                    {
                        result = false;
                        break;
                    }
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 判断文本是否为空.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsEmpty(this string value)
        {
            if (value == null || value.Length == 0) { return true; }
            // Whitespace-only text such as "  " also counts as empty.
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// 判断文字包含（忽略大小写）.
        /// </summary>
        /// <param name="firstString"></param>
        /// <param name="secondString"></param>
        /// <returns></returns>
        public static bool ContainIgnoreCase(this string firstString, string secondString)
        {
            // An empty search string gives false here, unlike string.Contains, which finds "" in
            // any string.
            if (firstString == null || firstString.Length == 0 || secondString == null || secondString.Length == 0) { return false; }
            return firstString.ToLowerInvariant().Contains(secondString.ToLowerInvariant());
        }

        /// <summary>
        /// 判断文字相等（忽略大小写）.
        /// </summary>
        /// <param name="firstString"></param>
        /// <param name="secondString"></param>
        /// <returns></returns>
        public static bool EqualsIgnoreCase(this string firstString, string secondString)
        {
            // Two empty strings are not treated as equal, because both must be non-empty.
            if (firstString == null || firstString.Length == 0 || secondString == null || secondString.Length == 0) { return false; }
            return firstString.Equals(secondString, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// 判断文字开始（忽略大小写）.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="startString"></param>
        /// <returns></returns>
        public static bool StartsWithIgnoreCase(this string s, string startString)
        {
            if (s == null || s.Length == 0) { return false; }
            // Only s is guarded. A null startString makes StartsWith throw ArgumentNullException.
            return s.StartsWith(startString, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// 判断文字结束（忽略大小写）.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="startString"></param>
        /// <returns></returns>
        public static bool EndsWithIgnoreCase(this string s, string startString)
        {
            if (s == null || s.Length == 0) { return false; }
            return s.EndsWith(startString, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// string to md5 lower with 32 bit.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string Md5(this string s)
        {
            try
            {
                // Hashes the UTF-8 bytes and renders them as 32 lowercase hex digits with the
                // dashes removed.
                return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();

            }
            catch { }

            // On any failure, including null input, returns a new GUID in N format, which is also
            // 32 lowercase hex digits, so the caller gets a random value instead of a hash.
            return string.Format("{0:N}", Guid.NewGuid());
        }

        /// <summary>
        /// 文件路径转换为 Url 链接.
        /// </summary>
        /// <param name="file_name"></param>
        /// <returns></returns>
        public static string FileToUrl(this string file_name)
        {
            if (string.IsNullOrEmpty(file_name)) { return string.Empty; }
            // Input that already carries the prefix is returned unchanged, so calling this twice
            // gives the same result as calling it once.
            if (StartsWithIgnoreCase(file_name, EdgeView.__FILE_PROTOCOL__)) { return file_name; }
            // Windows separators become forward slashes, so C:\a\b.html becomes the prefix
            // followed by C:/a/b.html.
            return EdgeView.__FILE_PROTOCOL__ + file_name.Replace("\\", "/");
        }

        /// <summary>
        /// 判断是否 file 移动.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsFileUrl(this string url)
        {
            if (IsEmpty(url)) { return false; }

            string lowerValue = url.ToLowerInvariant();
            // Any backslash marks a Windows path. So C:\x counts as a file, while C:/x does not
            // unless it carries the file prefix.
            if (lowerValue.Contains('\\')) { return true; }
            if (StartsWithIgnoreCase(lowerValue, EdgeView.__FILE_PROTOCOL__)) { return true; }
            return false;
        }

        /// <summary>
        /// 格式化链接.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        internal static string FormatUrl(this string url)
        {
            if (IsEmpty(url)) { return ""; }

            // File paths are first turned into file URLs, and then their percent escapes are
            // decoded.
            if (IsFileUrl(url))
            {
                url = Uri.UnescapeDataString(FileToUrl(url));
            }
            else
            {
                url = Uri.UnescapeDataString(url);
                if (StartsWithIgnoreCase(url, "//"))
                {
                    url = "https:" + url;
                }
                else if (!StartsWithIgnoreCase(url, "http://") && !StartsWithIgnoreCase(url, "https://"))
                {
                    url = "https://" + url;
                }
            }

            return url;

        }

        /// <summary>
        /// Files the name of the valid file.
        /// </summary>
        /// <param name="filePath">The value.</param>
        /// <returns>if contain invalid characters, return FALSE.</returns>
        /// <remarks>
        /// 无效的字符：<c>&lt;&gt;"/|?*</c>.
        /// </remarks>
        public static bool IsValidFilePath(this string filePath)
        {
            if (IsEmpty(filePath)) { return false; }

            // Rejects < > " / | ? *. Backslash and colon pass, so C:\dir is valid but C:/dir is
            // not.
            string REGEX = @"[<>""/|?*]";
            return !Regex.IsMatch(filePath, REGEX);
        }


        /// <summary>
        /// 创建文件夹.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static bool CreateDirectory(this string dir)
        {
            if (!IsValidFilePath(dir))
            {
                return false;
            }
            if (!Directory.Exists(dir))
            {
                // Creation errors are swallowed. The result comes from the final Exists check,
                // which is true when the folder already existed or was just made.
                try { Directory.CreateDirectory(dir); } catch { }
            }
            return Directory.Exists(dir);
        }

        /// <summary>
        /// 转换为数字.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int Convert2Int(this string str)
        {
            try
            {
                // Convert.ToInt32 returns 0 for null and throws for text that is not an integer or
                // is outside the int range.
                return Convert.ToInt32(str);
            }
            catch { }
            // int.MinValue is the failure sentinel. So "abc" and "2147483648" both give it, and so
            // does a genuine "-2147483648".
            return int.MinValue;
        }


    }
}
