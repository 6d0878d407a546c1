/*
 * JSON boolean value, equatable with other JSON booleans and with plain bool.
 */
using quameVik.CoreCefSharp.Extension;
using System;

namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// bool.
    /// </summary>
    public interface IJsonBoolean : IJsonType, IEquatable<IJsonBoolean>, IEquatable<bool>
    {
        bool Value { get; }
    }
}
