using System;

namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// JSON 类型代码.
    /// </summary>
    [Serializable]
    public enum JsonStructType
    {
        /// <summary>
        /// None, this is only possible on an empty JSON object ({})
        /// </summary>
        None = 0,

        /// <summary>
        /// Array type.
        /// </summary>
        Array = 1,//数组

        /// <summary>
        /// Object type.
        /// </summary>
        Object = 2,//键值对
    }
}
