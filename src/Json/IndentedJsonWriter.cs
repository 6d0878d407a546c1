/*
 * Provides a minimal disposal base class and a JSON writer that adds line breaks and indentation.
 * Disposable keeps a single volatile flag: it marks itself disposed once and lets subclasses guard
 * members with CheckDisposed. IndentedJsonWriter overrides the PreWrite hook to emit newlines and
 * indentation before each token. It tracks nesting depth in IndentLevel, which rises on BeginArray
 * or BeginObject and falls on EndArray or EndObject.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;


namespace quameVik.CoreCefSharp.Json
{
    public abstract class Disposable : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Marked volatile so that a disposal on one thread is seen by CheckDisposed on another.
        /// </summary>
        private volatile bool _isDisposed;

        public bool IsDisposed
        {
            get { return _isDisposed; }
            private set { _isDisposed = value; }
        }

        /// <summary>
        /// Only the first call has any effect. Repeated calls find the flag already set and return.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                IsDisposed = true;

                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        protected void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Implemented explicitly, so callers must cast to IDisposable or use a using block to
        /// dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// 带格式化输出
    /// </summary>
    public class IndentedJsonWriter : JsonWriter
    {
        private int _indentLevel;
        /// <summary>
        /// Written once per nesting level. The default of one tab can be replaced with any non-null
        /// string, such as four spaces.
        /// </summary>
        private string _indentString = "\t";

        public IndentedJsonWriter()
        { }

        public IndentedJsonWriter(TextWriter writer, bool ownsWriter)
            : base(writer, ownsWriter)
        { }

        public string IndentString
        {
            get { return _indentString; }

            set { _indentString = value ?? throw new ArgumentNullException("value"); }
        }

        /// <summary>
        /// 格式化成Json字符串
        /// </summary>
        /// <param name="token"></param>
        protected override void PreWrite(JsonTokenType token)
        {
            base.PreWrite(token);

            #region 1.格式化输出

            // The container type decides line breaks. Inside an array, every token starts a new
            // line. Inside an object, every token except a value does, so a value stays on its
            // name's line.
            var structType = CurrentStruct;

            switch (structType)
            {
                case JsonStructType.Array:
                    Writer.WriteLine();
                    break;
                case JsonStructType.Object:
                    if (token != JsonTokenType.Value)
                    {
                        Writer.WriteLine();
                    }
                    break;
            }

            #endregion 1.格式化输出

            switch (token)
            {
                case JsonTokenType.BeginArray:
                case JsonTokenType.BeginObject:
                    WriteIndent();
                    // The opening bracket is indented at the outer level, and only then is the
                    // level raised. Its contents are therefore indented one step deeper.
                    IndentLevel++;
                    break;

                case JsonTokenType.EndArray:
                case JsonTokenType.EndObject:
                    // The level is lowered before indenting, so the closing bracket lines up with
                    // its opening bracket. An unmatched end token at level zero makes the
                    // IndentLevel setter throw ArgumentOutOfRangeException.
                    IndentLevel--;
                    WriteIndent();
                    break;

                case JsonTokenType.Name:
                    WriteIndent();
                    break;

                case JsonTokenType.Value:
                    #region 2.格式化输出

                    // Inside an object, a value gets a single space after its name. For example,
                    // {"a":1} is written as an opening brace, then a new line with one indent,
                    // then the name, a space and 1, then the closing brace on its own line.
                    if (CurrentStruct == JsonStructType.Object)
                    {
                        // Value following a key
                        Writer.Write(" ");
                    }
                    else
                    {
                        // Array value
                        WriteIndent();
                    }

                    #endregion 2.格式化输出
                    break;
            }
        }

        protected void WriteIndent()
        {
            for (int i = 0; i < IndentLevel; i++)
            {
                Writer.Write(IndentString);
            }
        }

        protected int IndentLevel
        {
            get { return _indentLevel; }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                _indentLevel = value;
            }
        }
    }
}
