using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quameVik.CoreCefSharp.Menu
{
    /// <summary>
    /// IMenuObjectRepository.
    /// </summary>
    public interface IMenuObjectRepository : IDisposable
    {
        /// <summary>
        /// 方法集合.
        /// </summary>
        Dictionary<string, KeyValuePair<string, object>> MenuMethods { get; set; }

        /// <summary>
        /// 注册方法对象名字.
        /// </summary>
        string RegisterMenuName { get; }

        /// <summary>
        /// 注册方法集合.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void Register(string name, object value);

        /// <summary>
        /// 取消注册.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool UnRegister(string name);

        /// <summary>
        /// 移除所有注册对象.
        /// </summary>
        void UnRegisterAll();

        /// <summary>
        /// 异步执行.
        /// </summary>
        /// <param name="method_name"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        Task<bool> TryCallMethodAsync(string method_name, object parameters);
    }
}
