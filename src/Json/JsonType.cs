using System;

namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// JSON 类型代码.
    /// </summary>
    [Serializable]
    public enum JsonTypeCode
    {
        /// <summary>
        /// 字符.
        /// </summary>
        String = 0,

        /// <summary>
        /// 数字.
        /// </summary>
        Number = 1,

        /// <summary>
        /// 布尔.
        /// </summary>
        Boolean = 2,

        /// <summary>
        /// 空.
        /// </summary>
        Null = 3,

        /// <summary>
        /// Object.
        /// </summary>
        Object = 4,

        /// <summary>
        /// 数组.
        /// </summary>
        Array = 5,
    }

    /// <summary>
    /// JSON 类型.
    /// </summary>
    public interface IJsonType
    {
        /// <summary>
        /// Write.
        /// </summary>
        /// <param name="writer"></param>
        void Write(IJsonWriter writer);

        /// <summary>
        /// Gets the type of the json.
        /// </summary>
        JsonTypeCode JsonTypeCode { get; }
    }
}
