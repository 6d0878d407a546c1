using System.Collections;
using System.Collections.Generic;

namespace quameVik.CoreCefSharp.Json
{
    /// <summary>
    /// 键值对, in the order the names were added. Adding a name again replaces its value.
    /// </summary>
    public class JsonObject : IJsonType, IEnumerable<KeyValuePair<string, IJsonType>>
    {
        private readonly List<KeyValuePair<string, IJsonType>> _items = new List<KeyValuePair<string, IJsonType>>();

        public JsonTypeCode JsonTypeCode => JsonTypeCode.Object;

        public void Add(string name, IJsonType value)
        {
            var index = _items.FindIndex(item => item.Key == name);
            var pair = new KeyValuePair<string, IJsonType>(name, value ?? JsonNull.Null);
            if (index < 0)
            {
                _items.Add(pair);
            }
            else
            {
                _items[index] = pair;
            }
        }

        public void Add(string name, string value)
        {
            Add(name, value == null ? JsonNull.Null : (IJsonType)new JsonString(value));
        }

        public void Add(string name, int value)
        {
            Add(name, new JsonNumber(value));
        }

        /// <summary>
        /// The value of a string member, or null when the member is missing or not a string.
        /// </summary>
        public string ConvertJsonString(string name)
        {
            return (Find(name) as IJsonString)?.Value;
        }

        /// <summary>
        /// A number member as an int (the fraction dropped); false and 0 when it is missing or not a number.
        /// </summary>
        public bool ConvertJsonValue(string name, out int value)
        {
            var number = Find(name) as IJsonNumber;
            value = number == null ? 0 : (int)number.Value;
            return number != null;
        }

        /// <summary>
        /// An array member; false and null when it is missing or not an array.
        /// </summary>
        public bool ConvertJsonValue(string name, out JsonArray value)
        {
            value = Find(name) as JsonArray;
            return value != null;
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteBeginObject();
            foreach (var item in _items)
            {
                writer.WriteName(item.Key);
                item.Value.Write(writer);
            }
            writer.WriteEndObject();
        }

        public IEnumerator<KeyValuePair<string, IJsonType>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private IJsonType Find(string name)
        {
            var index = _items.FindIndex(item => item.Key == name);
            return index < 0 ? null : _items[index].Value;
        }
    }

    /// <summary>
    /// 数组.
    /// </summary>
    public class JsonArray : IJsonType, IEnumerable<IJsonType>
    {
        private readonly List<IJsonType> _items = new List<IJsonType>();

        public JsonTypeCode JsonTypeCode => JsonTypeCode.Array;

        public int Count => _items.Count;

        public void Add(IJsonType value)
        {
            _items.Add(value ?? JsonNull.Null);
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteBeginArray();
            foreach (var item in _items)
            {
                item.Write(writer);
            }
            writer.WriteEndArray();
        }

        public IEnumerator<IJsonType> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
