// Stand-in for the Unity "JSONObject" class (global namespace) that comes with SocketIO for Unity: a small JSON tree
// with type, list/keys, str/n/f, GetField, AddField and ToString giving the JSON text. Parsing and printing go
// through System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// Keeps an object's field names in keys and its values in list at the same positions, an array's
/// items in list alone, and every number as a double. Parsing fills that tree recursively from a
/// JsonDocument, and Print writes it back the same way, with numbers in round-trip invariant form
/// and characters left unescaped where the relaxed encoder allows.
/// </summary>
public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public double n;
    public bool b;

    public float f { get { return (float)n; } }

    public JSONObject() { }

    // Parses JSON text; text that is not JSON gives a NULL object.
    public JSONObject(string json)
    {
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                Fill(doc.RootElement);
        }
        catch (JsonException) { }
    }

    private JSONObject(JsonElement e) { Fill(e); }

    private void Fill(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>();
                foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(new JSONObject(p.Value)); }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY; list = new List<JSONObject>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
                break;
            case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
            case JsonValueKind.Number: type = Type.NUMBER; n = e.GetDouble(); break;
            case JsonValueKind.True: type = Type.BOOL; b = true; break;
            case JsonValueKind.False: type = Type.BOOL; b = false; break;
        }
    }

    public int Count { get { return list == null ? -1 : list.Count; } }

    public JSONObject this[int index] { get { return list[index]; } }

    // The field's value, or null when this is not an object or has no such field.
    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT) return null;
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    public void AddField(string name, string value)
    {
        if (type == Type.NULL) { type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>(); }
        if (type != Type.OBJECT) return;
        keys.Add(name);
        list.Add(value == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = value });
    }

    public string Print()
    {
        var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            Write(writer);
        return Encoding.UTF8.GetString(buffer.ToArray());
    }

    private void Write(Utf8JsonWriter writer)
    {
        switch (type)
        {
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int i = 0; i < list.Count; i++) { writer.WritePropertyName(keys[i]); list[i].Write(writer); }
                writer.WriteEndObject();
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (JSONObject item in list) item.Write(writer);
                writer.WriteEndArray();
                break;
            case Type.STRING: writer.WriteStringValue(str); break;
            case Type.NUMBER: writer.WriteRawValue(n.ToString("R", CultureInfo.InvariantCulture), true); break;
            case Type.BOOL: writer.WriteBooleanValue(b); break;
            default: writer.WriteNullValue(); break;
        }
    }

    public override string ToString() { return Print(); }
}
