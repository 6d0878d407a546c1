using System;

namespace quameVik.CoreCefSharp.Menu
{
    /// <summary>
    /// 自定义菜单.
    /// </summary>
    [Serializable]
    internal struct MenuItemStruct
    {
        /// <summary>
        /// 菜单 id.
        /// </summary>
        public long Id;
        /// <summary>
        /// 菜单名.
        /// </summary>
        public string Name;
    }
}
