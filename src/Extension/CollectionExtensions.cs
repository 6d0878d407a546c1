using System.Collections.Generic;
using System.Linq;

namespace quameVik.CoreCefSharp.Extension
{
    /// <summary>
    /// CollectionExtensions 集合.拓展（类拓展方法）.
    /// </summary>
    public static class CollectionExtensions
    {

        /// <summary>
        /// 判断集合是否为不为空。
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsNotEmpty(this IEnumerable<object> source)
        {
            return (source != null) && (source.Any());
        }

        /// <summary>
        /// 判断集合是否为不为空。
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool IsNotEmpty<TValue>(this IList<TValue> list)
        {
           return (list != null) && (list.Any());
        }

        /// <summary>
        /// 判断集合是否为空。
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty<TValue>(this IList<TValue> list)
        {
           return (list == null) || (!list.Any());
        }

        /// <summary>
        /// 克隆字典.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Dictionary<TKey, TValue> Cloneable<TKey, TValue>(this Dictionary<TKey, TValue> source)
        {
            var copy = new Dictionary<TKey, TValue>(source.Comparer);
            foreach (var item in source)
            {
                copy.Add(item.Key, item.Value);
            }

            return copy;
        }

        /// <summary>
        /// 克隆列表
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static List<TValue> Cloneable<TValue>(this List<TValue> source)
        {
            var copy = new List<TValue>();
            foreach (var item in source)
            {
                copy.Add(item);
            }

            return copy;
        }

        /// <summary>
        /// RemoveKey Remove a key from a dictionary with the specified key
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source"></param>
        /// <param name="key"></param>
        public static void RemoveKey<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key)
        {
            //unlock the dictionary by removing the key
            bool unlocked = false;

            //make a clone of the original dictionary
            Dictionary<TKey, TValue> dictionary = source?.Cloneable();

            //keep trying to unlock the dictionary
            while (!unlocked && source != null && dictionary.ContainsKey(key))
            {
                try
                {
                    // Once Remove returns, the key is gone, whether this call or other code removed it.
                    source.Remove(key);
                    unlocked = true;
                }
                catch
                {
                    //the dictionary is locked
                }
            }
        }

        /// <summary>
        /// AddValue 重新赋值.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static void AddValue<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key, TValue value)
        {
            if (key == null || value == null) { return; }
            if (source.ContainsKey(key))
            {
                source[key] = value;
            }
            else
            {
                source.Add(key, value);
            }
        }

        /// <summary>
        /// GetValue 取值.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key)
        {
            if (source != null && key != null && source.ContainsKey(key))
            {
                return source[key];
            }

            return default;
        }

    }
}
