using System;
using System.Globalization;

namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// 字符.
    /// </summary>
    public class JsonString : IJsonString
    {
        public JsonString(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Value { get; }

        public JsonTypeCode JsonTypeCode => JsonTypeCode.String;

        public void Write(IJsonWriter writer) => writer.WriteValue(Value);

        public bool Equals(IJsonString other) => other != null && Value == other.Value;

        public bool Equals(string other) => Value == other;

        public int CompareTo(IJsonString other) => string.CompareOrdinal(Value, other?.Value);

        public int CompareTo(string other) => string.CompareOrdinal(Value, other);

        public override bool Equals(object obj) => Equals(obj as IJsonString);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value;
    }

    /// <summary>
    /// 数字.
    /// </summary>
    public class JsonNumber : IJsonNumber
    {
        public JsonNumber(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public JsonTypeCode JsonTypeCode => JsonTypeCode.Number;

        public void Write(IJsonWriter writer) => writer.WriteValue(Value);

        public int CompareTo(IJsonNumber other) => other == null ? 1 : Value.CompareTo(other.Value);

        public bool Equals(IJsonNumber other) => other != null && Value.Equals(other.Value);

        public int CompareTo(double other) => Value.CompareTo(other);

        public bool Equals(double other) => Value.Equals(other);

        public string ToString(string format, IFormatProvider formatProvider) => Value.ToString(format, formatProvider);

        public override bool Equals(object obj) => Equals(obj as IJsonNumber);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 布尔.
    /// </summary>
    public class JsonBoolean : IJsonBoolean
    {
        public JsonBoolean(bool value)
        {
            Value = value;
        }

        public bool Value { get; }

        public JsonTypeCode JsonTypeCode => JsonTypeCode.Boolean;

        public void Write(IJsonWriter writer) => writer.WriteValue(Value);

        public bool Equals(IJsonBoolean other) => other != null && Value == other.Value;

        public bool Equals(bool other) => Value == other;

        public override bool Equals(object obj) => Equals(obj as IJsonBoolean);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value ? "true" : "false";
    }

    /// <summary>
    /// 空.
    /// </summary>
    public sealed class JsonNull : IJsonType
    {
        public static readonly JsonNull Null = new JsonNull();

        private JsonNull()
        { }

        public JsonTypeCode JsonTypeCode => JsonTypeCode.Null;

        public void Write(IJsonWriter writer) => writer.WriteNull();

        public override string ToString() => "null";
    }
}
