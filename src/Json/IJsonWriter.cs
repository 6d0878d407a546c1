namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// JSON 标记类型.
    /// </summary>
    public enum JsonTokenType
    {
        BeginArray,
        EndArray,
        BeginObject,
        EndObject,
        Name,
        Value,
    }

    /// <summary>
    /// JSON 写入.
    /// </summary>
    public interface IJsonWriter
    {
        void WriteBeginObject();

        void WriteEndObject();

        void WriteBeginArray();

        void WriteEndArray();

        void WriteName(string name);

        void WriteValue(string value);

        void WriteValue(double value);

        void WriteValue(bool value);

        void WriteNull();
    }
}
