// Stand-in for LitJson's JsonData, JsonType and JsonException, in the variant the game was written with:
// reading an absent key gives null, (float)/(int) read any number kind, GetList() gives the elements.
// Objects keep their keys in insertion order and can also be read by position.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    public class JsonException : Exception
    {
        public JsonException(string message) : base(message) { }
        public JsonException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonData : IEquatable<JsonData>
    {
        private JsonType type;
        private object scalar;                       // string, int, long, double or bool
        private Dictionary<string, JsonData> obj;
        private List<string> keys;
        private List<JsonData> arr;

        public JsonData() { }
        public JsonData(bool value) { type = JsonType.Boolean; scalar = value; }
        public JsonData(int value) { type = JsonType.Int; scalar = value; }
        public JsonData(long value) { type = JsonType.Long; scalar = value; }
        public JsonData(double value) { type = JsonType.Double; scalar = value; }
        public JsonData(string value) { type = JsonType.String; scalar = value; }

        public JsonData(object value)
        {
            if (value is bool) { type = JsonType.Boolean; scalar = value; }
            else if (value is int) { type = JsonType.Int; scalar = value; }
            else if (value is long) { type = JsonType.Long; scalar = value; }
            else if (value is double) { type = JsonType.Double; scalar = value; }
            else if (value is float) { type = JsonType.Double; scalar = FloatToDouble((float)value); }
            else if (value is string) { type = JsonType.String; scalar = value; }
            else throw new ArgumentException("Unable to wrap the given object with JsonData");
        }

        internal static double FloatToDouble(float f)
        {
            // 1.1f is kept as 1.1, not 1.100000023841858
            return double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public bool IsArray { get { return type == JsonType.Array; } }
        public bool IsObject { get { return type == JsonType.Object; } }
        public bool IsString { get { return type == JsonType.String; } }
        public bool IsInt { get { return type == JsonType.Int; } }
        public bool IsLong { get { return type == JsonType.Long; } }
        public bool IsDouble { get { return type == JsonType.Double; } }
        public bool IsBoolean { get { return type == JsonType.Boolean; } }

        public JsonType GetJsonType() { return type; }

        internal object Scalar { get { return scalar; } }

        internal void EnsureObject()
        {
            if (type == JsonType.Object) return;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
            type = JsonType.Object;
            obj = new Dictionary<string, JsonData>();
            keys = new List<string>();
        }

        internal void EnsureArray()
        {
            if (type == JsonType.Array) return;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a list");
            type = JsonType.Array;
            arr = new List<JsonData>();
        }

        public int Count
        {
            get
            {
                if (type == JsonType.Array) return arr.Count;
                if (type == JsonType.Object) return keys.Count;
                // An instance that holds nothing yet counts as 0 here, while LitJson throws
                // because it is not yet a collection.
                if (type == JsonType.None) return 0;
                throw new InvalidOperationException("Instance of JsonData is not a collection");
            }
        }

        public ICollection<string> Keys
        {
            get { EnsureObject(); return obj.Keys; }   // in insertion order, as nothing is removed
        }

        // An absent key reads as null.
        public JsonData this[string name]
        {
            get
            {
                EnsureObject();
                JsonData value;
                return obj.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                EnsureObject();
                if (!obj.ContainsKey(name)) keys.Add(name);
                obj[name] = value;
            }
        }

        // Arrays by index; objects by the position of their key.
        public JsonData this[int index]
        {
            get
            {
                if (type == JsonType.Object) return obj[keys[index]];
                EnsureArray();
                return arr[index];
            }
        }

        public int Add(object value)
        {
            EnsureArray();
            arr.Add(value == null ? null : value as JsonData ?? new JsonData(value));
            return arr.Count - 1;
        }

        // The array's elements in order (an object's values); empty for anything else.
        public List<JsonData> GetList()
        {
            if (type == JsonType.Array) return new List<JsonData>(arr);
            var list = new List<JsonData>();
            if (type == JsonType.Object) foreach (string k in keys) list.Add(obj[k]);
            return list;
        }

        public static implicit operator JsonData(bool value) { return new JsonData(value); }
        public static implicit operator JsonData(int value) { return new JsonData(value); }
        public static implicit operator JsonData(long value) { return new JsonData(value); }
        public static implicit operator JsonData(double value) { return new JsonData(value); }
        public static implicit operator JsonData(float value) { return new JsonData(FloatToDouble(value)); }
        public static implicit operator JsonData(string value) { return new JsonData(value); }

        private static double ToNumber(JsonData data, string target)
        {
            if (data != null)
            {
                switch (data.type)
                {
                    case JsonType.Int: return (int)data.scalar;
                    case JsonType.Long: return (long)data.scalar;
                    case JsonType.Double: return (double)data.scalar;
                    case JsonType.String:
                        double d;
                        if (double.TryParse((string)data.scalar, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                        break;
                }
            }
            throw new InvalidCastException("Instance of JsonData doesn't hold " + target);
        }

        public static explicit operator int(JsonData data)
        {
            // Unlike LitJson, whose cast takes only an Int, this also takes a Long cut to 32 bits
            // (4294967297 gives 1), a Double truncated (2.9 gives 2) and numeric text such as "7".
            if (data != null && data.type == JsonType.Int) return (int)data.scalar;
            if (data != null && data.type == JsonType.Long) return (int)(long)data.scalar;
            return (int)ToNumber(data, "an int");
        }

        public static explicit operator long(JsonData data)
        {
            if (data != null && data.type == JsonType.Long) return (long)data.scalar;
            if (data != null && data.type == JsonType.Int) return (int)data.scalar;
            return (long)ToNumber(data, "a long");
        }

        /// <summary>
        /// LitJson's cast needs a Double, but here an Int, a Long or numeric text such as "1.5"
        /// also gives a double, and the float cast below works the same way.
        /// </summary>
        public static explicit operator double(JsonData data) { return ToNumber(data, "a double"); }
        public static explicit operator float(JsonData data) { return (float)ToNumber(data, "a float"); }

        public static explicit operator bool(JsonData data)
        {
            if (data == null || data.type != JsonType.Boolean) throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");
            return (bool)data.scalar;
        }

        public static explicit operator string(JsonData data)
        {
            // A null JsonData gives null here, while LitJson's cast reads the instance's type
            // first and so fails on null.
            if (data == null) return null;
            if (data.type != JsonType.String) throw new InvalidCastException("Instance of JsonData doesn't hold a string");
            return (string)data.scalar;
        }

        public string ToJson() { return JsonMapper.ToJson(this); }

        public override string ToString()
        {
            switch (type)
            {
                case JsonType.Object: return "JsonData object";
                case JsonType.Array: return "JsonData array";
                case JsonType.None: return "Uninitialized JsonData";
                case JsonType.Double: return ((double)scalar).ToString(CultureInfo.InvariantCulture);
                default: return Convert.ToString(scalar, CultureInfo.InvariantCulture);
            }
        }

        public bool Equals(JsonData x)
        {
            if (x == null || x.type != type) return false;
            switch (type)
            {
                case JsonType.None: return true;
                case JsonType.Object: return obj == x.obj;
                case JsonType.Array: return arr == x.arr;
                default: return scalar.Equals(x.scalar);
            }
        }

        public override bool Equals(object o) { return Equals(o as JsonData); }

        public override int GetHashCode()
        {
            if (scalar != null) return scalar.GetHashCode();
            return type == JsonType.Object ? obj.GetHashCode() : type == JsonType.Array ? arr.GetHashCode() : 0;
        }

        internal IEnumerable<KeyValuePair<string, JsonData>> Members()
        {
            foreach (string k in keys) yield return new KeyValuePair<string, JsonData>(k, obj[k]);
        }

        internal List<JsonData> Elements { get { return arr; } }
    }
}
