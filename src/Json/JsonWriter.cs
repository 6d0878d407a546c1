using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// Compact JSON output. PreWrite runs before every token and writes the separators: a comma
    /// between items and a colon between a name and its value.
    /// </summary>
    public class JsonWriter : Disposable, IJsonWriter
    {
        private readonly Stack<JsonStructType> _structs = new Stack<JsonStructType>();
        private readonly bool _ownsWriter;
        private bool _hasItem;
        private bool _afterName;

        public JsonWriter()
            : this(new StringWriter(CultureInfo.InvariantCulture), true)
        { }

        public JsonWriter(TextWriter writer, bool ownsWriter)
        {
            Writer = writer;
            _ownsWriter = ownsWriter;
        }

        protected TextWriter Writer { get; }

        /// <summary>
        /// The innermost open structure, None outside any.
        /// </summary>
        protected JsonStructType CurrentStruct
        {
            get { return _structs.Count == 0 ? JsonStructType.None : _structs.Peek(); }
        }

        protected virtual void PreWrite(JsonTokenType token)
        {
            CheckDisposed();
            if (token == JsonTokenType.EndArray || token == JsonTokenType.EndObject)
            {
                return;
            }
            if (_afterName)
            {
                Writer.Write(':');
            }
            else if (_hasItem)
            {
                Writer.Write(',');
            }
        }

        public void WriteBeginObject()
        {
            Begin(JsonStructType.Object, JsonTokenType.BeginObject, '{');
        }

        public void WriteEndObject()
        {
            End(JsonTokenType.EndObject, '}');
        }

        public void WriteBeginArray()
        {
            Begin(JsonStructType.Array, JsonTokenType.BeginArray, '[');
        }

        public void WriteEndArray()
        {
            End(JsonTokenType.EndArray, ']');
        }

        public void WriteName(string name)
        {
            PreWrite(JsonTokenType.Name);
            Writer.Write(Quote(name));
            _afterName = true;
        }

        public void WriteValue(string value)
        {
            WriteToken(value == null ? "null" : Quote(value));
        }

        public void WriteValue(double value)
        {
            WriteToken(value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void WriteValue(bool value)
        {
            WriteToken(value ? "true" : "false");
        }

        public void WriteNull()
        {
            WriteToken("null");
        }

        public override string ToString()
        {
            return Writer.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _ownsWriter && !IsDisposed)
            {
                Writer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void WriteToken(string text)
        {
            PreWrite(JsonTokenType.Value);
            Writer.Write(text);
            _afterName = false;
            _hasItem = true;
        }

        private void Begin(JsonStructType structType, JsonTokenType token, char bracket)
        {
            PreWrite(token);
            Writer.Write(bracket);
            _structs.Push(structType);
            _afterName = false;
            _hasItem = false;
        }

        private void End(JsonTokenType token, char bracket)
        {
            PreWrite(token);
            _structs.Pop();
            Writer.Write(bracket);
            _hasItem = true;
        }

        private static string Quote(string value)
        {
            var sb = new StringBuilder(value.Length + 2).Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
