/*
 * Writes log lines to a single file shared by the whole process, serialized by one lock. The file
 * is opened lazily by the first Log call after startup or after Close, which appends a start
 * marker. Close appends an end marker and releases the stream. Timestamps in file names and
 * entries use China Standard Time when that zone exists, and otherwise the unchanged local time.
 * Failures inside logging are swallowed, so logging never throws to callers.
 */
using System.Diagnostics.Contracts;
using System.Text;
using quameVik.CoreCefSharp.Extension;
using quameVik.CoreCefSharp.Interop;
using quameVik.CoreCefSharp.Json;
using System;
using System.IO;

namespace quameVik.CoreCefSharp.Logger
{
    public static class LogContext
    {
        /// <summary>
        /// Guards _log_file_name and _writer, so concurrent Log and Close calls never interleave
        /// within the stream.
        /// </summary>
        static readonly object _lock = new object();

        static string _log_file_name;

        static FileStream _writer = null;

        /// <summary>
        /// With bIsEncrypt set, the message is encrypted and then wrapped in a JSON object with a
        /// single "content" member before it is written.
        /// </summary>
        public static void Log(string msg, string funcName, bool bIsEncrypt = false)
        {
            string logMsg = msg;
            if (bIsEncrypt)
            {
                logMsg = WebView2Common.EncryptString(msg);

                //V0.3.6.2
                logMsg = JsonParser.SaveString(new JsonObject() { { "content", logMsg } });
            }

            Log(logMsg, funcName, string.Empty);
        }

        public static void Log(string msg)
        {
            Log(msg, string.Empty, string.Empty);
        }

        public static void LogTimeDifference(DateTime dt, string funcName)
        {
            // Both times go through the same zone conversion, so the shift cancels out. The format
            // keeps four to five decimals; for example, 1.5 seconds prints as "1.5000" and
            // 1.234567 as "1.23457".
            Log($">>>Time Difference={ConvertToEast8Time(DateTime.Now).Subtract(ConvertToEast8Time(dt)).TotalSeconds:0.0000#}s", funcName, string.Empty);
        }

        public static void Log(Exception ex, string funcName)
        {
            Log($"Exception:[{ex}]\n", funcName, string.Empty);
        }

        public static void Log(string msg, string funcName, string fileName)
        {
            try
            {
                lock (_lock)
                {
                    // A default dated file under CommonApplicationData is used when SetLogFileName
                    // was never called.
                    if (_log_file_name.IsEmpty())
                        _log_file_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), $"webview.debug.{ConvertToEast8Time(DateTime.Now):yyyyMMdd}.log");

                    if (_writer == null)
                    {
                        // OpenOrCreate positions the stream at offset zero, so the seek below
                        // makes new entries append instead of overwriting existing text.
                        _writer = new FileStream(_log_file_name, FileMode.OpenOrCreate, FileAccess.Write);

                        if (File.Exists(_log_file_name))
                        {
                            _writer.Seek(0, SeekOrigin.End);
                        }

                        var dt = DateTime.Now;
                        string strBeginTime = "Starting to write log on " + $"East 8 TimeZone:{ConvertToEast8Time(dt):yyyy-MM-dd HH:mm:ss}, " + $"Local TimeZone:{dt:yyyy-MM-dd HH:mm:ss}\r\n";

                        WriteFileStream(strBeginTime);
                    }

                    var sb = new StringBuilder(1000);
                    // Each entry reads timestamp, tab, fileName, tab, message, tab, then the
                    // function name in parentheses. The public overloads pass an empty fileName,
                    // so their entries contain two tabs in a row after the time.
                    sb.Append($"{ConvertToEast8Time(DateTime.Now):MM/dd HH:mm:ss.ffff}\t")
                        .Append(fileName + "\t" + msg + "\t" + "(" + funcName + ")\r\n");

                    WriteFileStream(sb.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the end marker synchronously, under _lock, and closes the file even when that
        /// fails. The next Log call reopens the file and writes a new start marker.
        /// </summary>
        public static void Close()
        {
            lock (_lock)
            {
                if (_writer != null)
                {
                    try
                    {
                        var dt = DateTime.Now;
                        string strEndTime = "End to write log on " + $"East 8 TimeZone:{ConvertToEast8Time(dt):yyyy-MM-dd HH:mm:ss}, " + $"Local TimeZone:{dt:yyyy-MM-dd HH:mm:ss}\r\n";

                        WriteFileStream(strEndTime);
                    }
                    catch { }
                    finally
                    {
                        try { _writer.Close(); } catch { }
                        _writer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Only stores the path. An already open stream keeps writing to its current file until
        /// Close runs.
        /// </summary>
        public static void SetLogFileName(string fileName)
        {
            if (fileName.IsEmpty())
            {
                var time = $"{ConvertToEast8Time(DateTime.Now):yyyyMMdd}";
                try
                {
                    _log_file_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), $"webview.debug.{time}.log");
                }
                catch
                {
                    // Falls back to a random, GUID-named file relative to the current directory,
                    // still with the date suffix.
                    _log_file_name = $"{Guid.NewGuid():N}.{time}.log";
                }
            }
            else
            {
                _log_file_name = fileName;
            }
        }

        /// <summary>
        /// Written and flushed at once, under _lock, so that no entry is lost to a write or flush
        /// still running. GetBytes emits no BOM, and each entry gets an extra CRLF.
        /// </summary>
        private static void WriteFileStream(string text)
        {
            try
            {
                byte[] buffer = new UTF8Encoding(true).GetBytes(text + "\r\n");
                _writer?.Write(buffer, 0, buffer.Length);
                _writer?.Flush();
            }
            catch { };
        }

        /// <summary>
        /// If the zone cannot be found or conversion fails, the input is returned unchanged. Log
        /// timestamps then fall back to local time.
        /// </summary>
        public static DateTime ConvertToEast8Time(this DateTime localTime)
        {
            try
            {
                TimeZoneInfo zone_info = TimeZoneInfo.FindSystemTimeZoneById("China Standard Time");
                return TimeZoneInfo.ConvertTime(localTime, zone_info);
            }
            catch { };

            return localTime;
        }
    }
}
