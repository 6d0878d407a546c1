/*
 * Tests JsonParser and the JsonObject and JsonArray model end to end. It parses escapes, nesting
 * and every value kind, and the typed converters only accept values of their own kind. Malformed
 * text must raise FormatException, while valid text whose root is not an object yields null.
 * Saving text that was parsed shows how escapes are normalized, and the indented writer's layout
 * is pinned line by line.
 */
using System;
using System.IO;
using System.Linq;
using quameVik.CoreCefSharp.Json;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    public class JsonTests
    {
        [Fact]
        public void ParseAndSaveKeepEscapesNestingAndValueKinds()
        {
            // The input uses every string escape form, an array holding each JSON value kind, and
            // an empty array and an empty object.
            var text = "{\"s\":\"a\\\"b\\\\c\\n\\u00e9\\/\",\"o\":{\"a\":[1,-2.5,1e3,true,false,null,\"x\"]},\"e\":[],\"n\":{}}";
            var obj = JsonParser.ParseString(text);

            Assert.Equal("a\"b\\c\né/", obj.ConvertJsonString("s"));
            var inner = (JsonObject)obj.Single(p => p.Key == "o").Value;
            Assert.True(inner.ConvertJsonValue("a", out JsonArray items));
            Assert.Equal(new[] { JsonTypeCode.Number, JsonTypeCode.Number, JsonTypeCode.Number, JsonTypeCode.Boolean, JsonTypeCode.Boolean, JsonTypeCode.Null, JsonTypeCode.String },
                items.Select(i => i.JsonTypeCode).ToArray());
            Assert.Equal(-2.5, ((IJsonNumber)items.ElementAt(1)).Value);
            // 1e3 is read as the number 1000, and it is saved back as 1000.
            Assert.Equal(1000, ((IJsonNumber)items.ElementAt(2)).Value);

            Assert.Equal("{\"s\":\"a\\\"b\\\\c\\né/\",\"o\":{\"a\":[1,-2.5,1000,true,false,null,\"x\"]},\"e\":[],\"n\":{}}",
                JsonParser.SaveString(obj));
        }

        [Fact]
        public void ConvertersReadOnlyTheirOwnKinds()
        {
            var obj = JsonParser.ParseString(" { \"type\" : \"MouseDown\", \"x\": 12.7, \"y\": \"3\", \"FileList\": [\"a.txt\"] } ");

            // The number 12.7 converts to int 12, so the fraction is truncated rather than
            // rounded.
            Assert.True(obj.ConvertJsonValue("x", out int x));
            Assert.Equal(12, x);
            // The string "3" is not coerced to an int, so the conversion fails and the out value
            // is left at 0.
            Assert.False(obj.ConvertJsonValue("y", out int y));
            Assert.Equal(0, y);
            // ConvertJsonString returns null both for a value that is not a string and for a name
            // that is missing.
            Assert.Null(obj.ConvertJsonString("x"));
            Assert.Null(obj.ConvertJsonString("missing"));
            Assert.False(obj.ConvertJsonValue("type", out JsonArray notArray));
            Assert.True(obj.ConvertJsonValue("FileList", out JsonArray files));
            Assert.Equal("a.txt", files.Cast<JsonString>().Single().Value);
        }

        [Theory]
        [InlineData("{\"a\":1,}")]
        [InlineData("{\"a\" 1}")]
        [InlineData("{\"a\":\"open")]
        [InlineData("{\"a\":tru}")]
        [InlineData("[1 2]")]
        [InlineData("{\"a\":\"\\x\"}")]
        [InlineData("{} {}")]
        [InlineData("")]
        public void MalformedTextThrowsFormatException(string text)
        {
            // The cases are a trailing comma, a missing colon, an unterminated string, a
            // misspelled literal, a missing comma in an array, an unknown \x escape, content after
            // the root object, and empty text.
            Assert.Throws<FormatException>(() => JsonParser.ParseString(text));
        }

        [Fact]
        public void NonObjectTextParsesToNull()
        {
            // A string root or a null root yields null instead of throwing.
            Assert.Null(JsonParser.ParseString("\"http://127.0.0.1/\""));
            Assert.Null(JsonParser.ParseString("null"));
        }

        [Fact]
        public void BuiltObjectSavesCompactAndAddReplacesAName()
        {
            var obj = new JsonObject { { "action", "open" }, { "i", 120 } };
            // Adding a name that already exists replaces its value and keeps its first position,
            // so action stays ahead of i.
            obj.Add("action", "close");
            Assert.Equal("{\"action\":\"close\",\"i\":120}", JsonParser.SaveString(obj));
        }

        [Fact]
        public void IndentedWriterPutsNamesAndNestedTokensOnNewLines()
        {
            var obj = JsonParser.ParseString("{\"a\":1,\"b\":[true,{\"c\":\"d\"}],\"e\":{}}");
            var text = new StringWriter();
            using (var writer = new IndentedJsonWriter(text, false))
            {
                obj.Write(writer);
            }

            // A scalar value shares a line with its name, and an array or object value puts its
            // opening bracket on its own line at the name's indent. An empty object still spans
            // two lines, and each nesting level adds one tab.
            Assert.Equal(string.Join(Environment.NewLine,
                "{",
                "\t\"a\": 1,",
                "\t\"b\":",
                "\t[",
                "\t\ttrue,",
                "\t\t{",
                "\t\t\t\"c\": \"d\"",
                "\t\t}",
                "\t],",
                "\t\"e\":",
                "\t{",
                "\t}",
                "}"), text.ToString());
        }

        [Fact]
        public void DisposedWriterRefusesTokens()
        {
            var writer = new JsonWriter();
            ((IDisposable)writer).Dispose();
            // After Dispose, a later WriteBeginObject throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => writer.WriteBeginObject());
        }
    }
}
