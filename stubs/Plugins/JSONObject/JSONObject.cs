// Stand-in for the JSONObject plug-in (global namespace): parses and prints JSON through Newtonsoft.Json; only the members the code calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Parses text into a tree of nodes through Newtonsoft's reader and prints it back through Print.
/// An object keeps its keys and its values in parallel lists. Every number is kept only as a float,
/// so 16777217 reads back as 16777216. The constructor ignores maxDepth, storeExcessLevels and
/// strict.
/// </summary>
public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public bool b;

    public JSONObject() { }

    // Invalid or empty text gives a NULL object (empty list and keys), as the callers expect no exception.
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        if (string.IsNullOrWhiteSpace(str)) return;
        try
        {
            using var reader = new JsonTextReader(new StringReader(str)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
            if (!reader.Read()) return;
            JSONObject parsed = Read(reader);
            if (reader.Read()) return; // trailing text: not JSON
            (type, list, keys, this.str, n, b) = (parsed.type, parsed.list, parsed.keys, parsed.str, parsed.n, parsed.b);
        }
        catch (JsonException) { }
    }

    public static JSONObject Create(Type t) => new JSONObject { type = t };

    static JSONObject Read(JsonTextReader reader)
    {
        var o = new JSONObject();
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                o.type = Type.OBJECT;
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    string key = (string)reader.Value;
                    reader.Read();
                    o.keys.Add(key);
                    o.list.Add(Read(reader));
                }
                if (reader.TokenType != JsonToken.EndObject) throw new JsonReaderException("unterminated object");
                break;
            case JsonToken.StartArray:
                o.type = Type.ARRAY;
                while (reader.Read() && reader.TokenType != JsonToken.EndArray) o.list.Add(Read(reader));
                if (reader.TokenType != JsonToken.EndArray) throw new JsonReaderException("unterminated array");
                break;
            case JsonToken.String: o.type = Type.STRING; o.str = (string)reader.Value; break;
            case JsonToken.Integer:
            case JsonToken.Float: o.type = Type.NUMBER; o.n = Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture); break;
            case JsonToken.Boolean: o.type = Type.BOOL; o.b = (bool)reader.Value; break;
            case JsonToken.Null: break;
            default: throw new JsonReaderException("unexpected token " + reader.TokenType);
        }
        return o;
    }

    public float f => n;
    public int Count => list.Count;
    public bool isContainer => type == Type.ARRAY || type == Type.OBJECT;
    public bool IsNull => type == Type.NULL;
    public bool IsObject => type == Type.OBJECT;
    public bool IsArray => type == Type.ARRAY;
    public bool IsString => type == Type.STRING;
    public bool IsNumber => type == Type.NUMBER;
    public bool IsBool => type == Type.BOOL;

    public JSONObject this[int index] => list[index];
    public JSONObject this[string name] => GetField(name);

    public bool HasField(string name) => keys.Contains(name);

    public JSONObject GetField(string name)
    {
        int i = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return i < 0 ? null : list[i];
    }

    public void AddField(string name, JSONObject obj)
    {
        if (type == Type.NULL) type = Type.OBJECT;
        keys.Add(name);
        list.Add(obj ?? new JSONObject());
    }

    public void Add(string value)
    {
        if (type == Type.NULL) type = Type.ARRAY;
        list.Add(new JSONObject { type = Type.STRING, str = value });
    }

    void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING: sb.Append(JsonConvert.ToString(str)); break;
            case Type.NUMBER: sb.Append(n.ToString("R", CultureInfo.InvariantCulture)); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.NULL: sb.Append("null"); break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool isObject = type == Type.OBJECT;
                sb.Append(isObject ? '{' : '[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (isObject) sb.Append(JsonConvert.ToString(keys[i])).Append(':');
                    list[i].Print(sb);
                }
                sb.Append(isObject ? '}' : ']');
                break;
        }
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }
}
