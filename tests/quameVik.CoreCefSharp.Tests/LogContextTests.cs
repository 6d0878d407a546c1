/*
 * Tests the static LogContext logger by pointing it at a fresh temporary file, logging, closing it
 * and reading the text back. Each entry is two tabs, the message, the function name in parentheses
 * and a CRLF, framed by start and end markers. Further tests check ordering across many entries,
 * encrypted entries, and the dated file used when no name is set. The logger is process-wide, so
 * the class joins the non-parallel collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using quameVik.CoreCefSharp.Logger;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    [Collection("Shared state")]
    public class LogContextTests
    {
        private static string Write(Action log)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            // Closing first ends any log another test left open before the file name is changed.
            LogContext.Close();
            LogContext.SetLogFileName(file);
            log();
            return ReadClosed(file);
        }

        internal static string ReadClosed(string file)
        {
            LogContext.Close();
            // FileShare.ReadWrite lets the file be read even if another handle to it is still
            // open.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void PlainEntryHasStartMarkerMessageAndFunction()
        {
            var text = Write(() => LogContext.Log("hello world", "MyFunc"));

            Assert.StartsWith("Starting to write log on East 8 TimeZone:", text);
            Assert.Contains("\t\thello world\t(MyFunc)\r\n", text);
            Assert.Contains("End to write log on", text);
        }

        [Fact]
        public void EveryEntryReachesTheFileInOrder()
        {
            var text = Write(() =>
            {
                for (int i = 0; i < 500; i++)
                {
                    LogContext.Log($"entry {i}.", "F");
                }
            });

            // Pulls each entry number out in file order; comparing against 0..499 catches lost,
            // duplicated or reordered entries.
            var entries = Regex.Matches(text, @"entry (\d+)\.").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value));
            Assert.Equal(Enumerable.Range(0, 500), entries);
        }

        [Fact]
        public void EncryptedEntryIsAContentObjectOfHexBlocks()
        {
            var text = Write(() => LogContext.Log("secret message", "F", true));

            Assert.DoesNotContain("secret", text);
            // The encrypted text is written as a one-field JSON object of lowercase hex, followed
            // by the function name in the same form as a plain entry.
            var match = Regex.Match(text, "\t\t\\{\"content\":\"([0-9a-f]*)\"\\}\t\\(F\\)");
            Assert.True(match.Success, text);
            Assert.Equal(32, match.Groups[1].Value.Length); // 14 bytes padded to two 8-byte blocks
        }

        [Fact]
        public void CloseEndsTheFileAndTheNextEntryStartsAgain()
        {
            var text = Write(() =>
            {
                LogContext.Log("one", "F");
                LogContext.Close();
                LogContext.Log("two", "F");
            });

            var starts = Regex.Matches(text, "Starting to write log on").Count;
            // After Close, the next Log reopens the file with a second start marker, and the end
            // marker lands before "two".
            Assert.Equal(2, starts);
            Assert.True(text.IndexOf("End to write log on") < text.IndexOf("two"));
        }

        [Fact]
        public void EmptyNameFallsBackToTheDailyFileInCommonApplicationData()
        {
            LogContext.Close();
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // With an empty name the entry goes to webview.debug.yyyyMMdd.log under
            // CommonApplicationData, dated in East 8 time; the GUID marker proves this run's entry
            // reached that file.
            var file = Path.Combine(folder, $"webview.debug.{LogContext.ConvertToEast8Time(DateTime.Now):yyyyMMdd}.log");
            LogContext.SetLogFileName("");
            var marker = Guid.NewGuid().ToString("N");
            LogContext.Log(marker, "F");

            Assert.Contains(marker, ReadClosed(file));
        }
    }
}
