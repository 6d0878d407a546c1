/*
 * JSON number held as a double, equatable, orderable and formattable against other JSON numbers
 * and plain doubles.
 */
using quameVik.CoreCefSharp.Extension;
using System;

namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// 数字.
    /// </summary>
    public interface IJsonNumber : IJsonType, IComparable<IJsonNumber>, IEquatable<IJsonNumber>, IComparable<double>, IEquatable<double>, IFormattable
    {
        double Value { get; }
    }
}
