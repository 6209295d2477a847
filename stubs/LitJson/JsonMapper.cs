// Stand-in for LitJson's JsonMapper: JSON text to JsonData or to the game's data classes (public fields and
// properties, enums from names or numbers, lists, arrays, dictionaries, nested classes, Unity vectors as
// {"x":..,"y":..,"z":..}) and back. Parsing and writing go through System.Text.Json. Numbers keep LitJson's kinds:
// integers that fit an int are Int, else Long; anything with a fraction or exponent is Double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        private static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
        private static readonly JsonWriterOptions writeOptions = new JsonWriterOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> readMembers = new Dictionary<Type, Dictionary<string, MemberInfo>>();
        private static readonly Dictionary<Type, List<MemberInfo>> writeMembers = new Dictionary<Type, List<MemberInfo>>();

        public static JsonData ToObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json, readOptions))
                    return FromElement(doc.RootElement);
            }
            catch (System.Text.Json.JsonException e)
            {
                throw new JsonException("Invalid JSON text: " + e.Message, e);
            }
        }

        public static T ToObject<T>(string json)
        {
            return (T)ReadValue(ToObject(json), typeof(T));
        }

        public static string ToJson(object obj)
        {
            var buffer = new MemoryStream();
            using (var writer = new Utf8JsonWriter(buffer, writeOptions))
                WriteValue(writer, obj);
            return Encoding.UTF8.GetString(buffer.ToArray());
        }

        private static JsonData FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonData();
                    o.EnsureObject();
                    foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = FromElement(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonData();
                    a.EnsureArray();
                    foreach (JsonElement item in e.EnumerateArray()) a.Add(FromElement(item));
                    return a;
                case JsonValueKind.String:
                    return new JsonData(e.GetString());
                case JsonValueKind.Number:
                    int i;
                    long l;
                    if (e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
                    {
                        if (e.TryGetInt32(out i)) return new JsonData(i);
                        if (e.TryGetInt64(out l)) return new JsonData(l);
                    }
                    return new JsonData(e.GetDouble());
                case JsonValueKind.True:
                    return new JsonData(true);
                case JsonValueKind.False:
                    return new JsonData(false);
                default:
                    return null;
            }
        }

        private static object ReadValue(JsonData json, Type type)
        {
            if (type == typeof(JsonData)) return json;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (json == null || json.GetJsonType() == JsonType.None)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (underlying != null) type = underlying;
            if (type == typeof(object)) return json.IsArray || json.IsObject ? json : json.Scalar;

            if (json.IsArray)
            {
                List<JsonData> items = json.Elements;
                if (type.IsArray)
                {
                    Type elementType = type.GetElementType();
                    Array array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(ReadValue(items[i], elementType), i);
                    return array;
                }
                if (typeof(IList).IsAssignableFrom(type))
                {
                    var list = (IList)Activator.CreateInstance(type);
                    Type elementType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                    foreach (JsonData item in items) list.Add(ReadValue(item, elementType));
                    return list;
                }
                throw new JsonException("Type " + type + " can't act as an array");
            }

            if (json.IsObject)
            {
                if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    var dict = (IDictionary)Activator.CreateInstance(type);
                    Type[] args = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(string), typeof(object) };
                    foreach (KeyValuePair<string, JsonData> m in json.Members())
                        dict[ReadKey(m.Key, args[0])] = ReadValue(m.Value, args[1]);
                    return dict;
                }
                object instance = Activator.CreateInstance(type);
                Dictionary<string, MemberInfo> members = ReadMembers(type);
                foreach (KeyValuePair<string, JsonData> m in json.Members())
                {
                    MemberInfo member;
                    if (!members.TryGetValue(m.Key, out member)) continue;     // unknown keys are skipped
                    var field = member as FieldInfo;
                    if (field != null)
                        field.SetValue(instance, ReadValue(m.Value, field.FieldType));
                    else
                    {
                        var property = (PropertyInfo)member;
                        property.SetValue(instance, ReadValue(m.Value, property.PropertyType));
                    }
                }
                return instance;
            }

            object value = json.Scalar;
            // Any scalar is given as its text here, so 5 becomes "5" and true becomes "True",
            // while LitJson's mapper throws when a number or boolean is read into a string.
            if (type == typeof(string)) return json.ToString();
            if (type.IsInstanceOfType(value)) return value;
            try
            {
                if (type.IsEnum)
                {
                    // Names are matched ignoring case here, so "red" fills Red, while LitJson's
                    // mapper turns only numbers into enum values.
                    if (value is string) return Enum.Parse(type, (string)value, true);
                    return Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
                }
                // A Double read into an int member is rounded to the nearest even number here (2.7
                // gives 3, 2.5 gives 2), and numeric text such as "5" is parsed, while LitJson
                // throws for both.
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                throw new JsonException("Can't assign value '" + value + "' to type " + type, e);
            }
        }

        private static object ReadKey(string key, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return key;
            if (type.IsEnum) return Enum.Parse(type, key, true);
            return Convert.ChangeType(key, type, CultureInfo.InvariantCulture);
        }

        // Writable instance properties (not indexers) and public fields, by name.
        private static Dictionary<string, MemberInfo> ReadMembers(Type type)
        {
            lock (readMembers)
            {
                Dictionary<string, MemberInfo> members;
                if (readMembers.TryGetValue(type, out members)) return members;
                members = new Dictionary<string, MemberInfo>();
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.CanWrite && p.GetIndexParameters().Length == 0) members.TryAdd(p.Name, p);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    members.TryAdd(f.Name, f);
                readMembers[type] = members;
                return members;
            }
        }

        // Readable instance properties, then public fields; Unity's structs (vectors, colours) by their fields only.
        private static List<MemberInfo> WriteMembers(Type type)
        {
            lock (writeMembers)
            {
                List<MemberInfo> members;
                if (writeMembers.TryGetValue(type, out members)) return members;
                members = new List<MemberInfo>();
                if (!(type.IsValueType && type.Namespace == "UnityEngine"))
                    foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                        if (p.GetGetMethod() != null && p.GetIndexParameters().Length == 0) members.Add(p);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    members.Add(f);
                writeMembers[type] = members;
                return members;
            }
        }

        private static void WriteDouble(Utf8JsonWriter writer, double d)
        {
            string text = d.ToString("R", CultureInfo.InvariantCulture);
            if (text.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0) text += ".0";    // 2.0 stays a Double when read back
            writer.WriteRawValue(text, true);
        }

        private static void WriteData(Utf8JsonWriter writer, JsonData data)
        {
            switch (data.GetJsonType())
            {
                case JsonType.Object:
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, JsonData> m in data.Members())
                    {
                        writer.WritePropertyName(m.Key);
                        if (m.Value == null) writer.WriteNullValue(); else WriteData(writer, m.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case JsonType.Array:
                    writer.WriteStartArray();
                    foreach (JsonData item in data.Elements)
                        if (item == null) writer.WriteNullValue(); else WriteData(writer, item);
                    writer.WriteEndArray();
                    break;
                case JsonType.String: writer.WriteStringValue((string)data.Scalar); break;
                case JsonType.Int: writer.WriteNumberValue((int)data.Scalar); break;
                case JsonType.Long: writer.WriteNumberValue((long)data.Scalar); break;
                case JsonType.Double: WriteDouble(writer, (double)data.Scalar); break;
                case JsonType.Boolean: writer.WriteBooleanValue((bool)data.Scalar); break;
                default: writer.WriteNullValue(); break;
            }
        }

        private static void WriteValue(Utf8JsonWriter writer, object obj)
        {
            if (obj == null) { writer.WriteNullValue(); return; }
            if (obj is JsonData) { WriteData(writer, (JsonData)obj); return; }
            if (obj is string) { writer.WriteStringValue((string)obj); return; }
            if (obj is bool) { writer.WriteBooleanValue((bool)obj); return; }
            if (obj is char) { writer.WriteStringValue(obj.ToString()); return; }
            if (obj is float) { WriteDouble(writer, JsonData.FloatToDouble((float)obj)); return; }
            if (obj is double || obj is decimal) { WriteDouble(writer, Convert.ToDouble(obj, CultureInfo.InvariantCulture)); return; }
            if (obj is ulong) { writer.WriteNumberValue((ulong)obj); return; }
            if (obj is Enum || obj.GetType().IsPrimitive) { writer.WriteNumberValue(Convert.ToInt64(obj, CultureInfo.InvariantCulture)); return; }

            var dict = obj as IDictionary;
            if (dict != null)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in dict)
                {
                    writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    WriteValue(writer, entry.Value);
                }
                writer.WriteEndObject();
                return;
            }
            var list = obj as IList;
            if (list != null)
            {
                writer.WriteStartArray();
                foreach (object item in list) WriteValue(writer, item);
                writer.WriteEndArray();
                return;
            }

            writer.WriteStartObject();
            foreach (MemberInfo member in WriteMembers(obj.GetType()))
            {
                writer.WritePropertyName(member.Name);
                var field = member as FieldInfo;
                WriteValue(writer, field != null ? field.GetValue(obj) : ((PropertyInfo)member).GetValue(obj));
            }
            writer.WriteEndObject();
        }
    }
}
