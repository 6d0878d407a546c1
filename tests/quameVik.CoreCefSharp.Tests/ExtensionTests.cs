/*
 * Tests the string helpers in the Extension namespace: cleaning text so it can sit inside a quoted
 * script string, turning local paths into file URLs, and checking a path before creating a
 * directory from it.
 */
using System;
using System.IO;
using quameVik.CoreCefSharp.Extension;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    public class ExtensionTests
    {
        [Fact]
        public void CleanJsonForParsingDropsControlCharsAndEscapesQuotes()
        {
            Assert.Equal("it\\'s ab", " it's\u0001a\\u0002b\t ".CleanJsonForParsing());
            // Inside a quoted JS string each backslash must read back as one, and JSON escapes stay escapes.
            Assert.Equal("a\\\\b", "a\\b".CleanJsonForParsing());
            Assert.Equal("{\"m\":\"a\\\\nb\\\\tc\"}", "{\"m\":\"a\\nb\\tc\"}".CleanJsonForParsing());
            // Null input comes back as null rather than throwing.
            Assert.Null(((string)null).CleanJsonForParsing());
        }

        [Fact]
        public void FileUrlsAreRecognisedAndFormed()
        {
            // A Windows path gains three slashes and forward slashes, and the space is left
            // unescaped; text that is already a file URL comes back unchanged.
            Assert.Equal("file:///C:/dir/a b.html", @"C:\dir\a b.html".FileToUrl());
            Assert.Equal("file:///tmp/x", "file:///tmp/x".FileToUrl());
            Assert.True(@"C:\dir\a.html".IsFileUrl());
            Assert.True("FILE:///tmp/x".IsFileUrl());
            Assert.False("https://example.com/".IsFileUrl());
            Assert.False(" ".IsFileUrl());
        }

        [Fact]
        public void CreateDirectoryRefusesInvalidPathsAndCreatesValidOnes()
        {
            Assert.False("a|b".IsValidFilePath());
            // Empty or invalid paths make CreateDirectory return false instead of throwing.
            Assert.False("".CreateDirectory());
            Assert.False(Path.Combine(Path.GetTempPath(), "x?y").CreateDirectory());

            // Forward-slash paths are refused, so only backslash-separated paths pass here.
            Assert.False("/tmp/forward/slashes".IsValidFilePath());
            // Windows paths: MONO_IOMAP=all maps the backslashes here.
            var dir = (Path.GetTempPath() + Guid.NewGuid().ToString("N") + "/sub").Replace('/', '\\');
            Assert.True(dir.IsValidFilePath());
            Assert.True(dir.CreateDirectory());
            Assert.True(Directory.Exists(dir));
        }
    }
}
