/*
 * JSON string value, equatable and orderable against other JSON strings and plain strings.
 */
using quameVik.CoreCefSharp.Extension;
using System;

namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// 字符.
    /// </summary>
    public interface IJsonString : IJsonType, IEquatable<IJsonString>, IEquatable<string>, IComparable<IJsonString>, IComparable<string>
    {
        string Value { get; }
    }
}
