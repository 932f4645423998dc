using System.Globalization;

/// <summary>
/// Tolerant getters for server JSON: numbers may arrive as strings, and a missing key or index
/// gives null (children, strings) or the default (numbers, bools).
/// </summary>
public static class JsonExtensions
{
    public static JSONObject GetChildByKey(this JSONObject json, string key)
    {
        return json.HasField(key) ? json[key] : null;
    }

    public static JSONObject GetChildByIndex(this JSONObject json, int index)
    {
        return index < json.list.Count ? json.list[index] : null;
    }

    public static string GetStringByKey(this JSONObject json, string key)
    {
        return json.HasField(key) ? json[key].GetString() : null;
    }

    public static string GetStringByIndex(this JSONObject json, int index)
    {
        return index < json.list.Count ? json.list[index].GetString() : null;
    }

    public static string GetStringKeyByIndex(this JSONObject json, int index)
    {
        return index < json.keys.Count ? json.keys[index] : null;
    }

    public static int GetIntByKey(this JSONObject json, string key, int defaultValue = 0)
    {
        return json.HasField(key) ? json[key].GetInt(defaultValue) : defaultValue;
    }

    public static int GetIntByIndex(this JSONObject json, int index, int defaultValue = 0)
    {
        return index < json.list.Count ? json.list[index].GetInt(defaultValue) : defaultValue;
    }

    public static int GetIntKeyByIndex(this JSONObject json, int index, int defaultValue = 0)
    {
        return index < json.keys.Count && int.TryParse(json.keys[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
            ? value
            : defaultValue;
    }

    /// <summary>
    /// True for true, a non-zero number, or the strings "true" and "1".
    /// </summary>
    public static bool GetBoolByKey(this JSONObject json, string key)
    {
        if (!json.HasField(key))
        {
            return false;
        }
        JSONObject value = json[key];
        if (value.IsString)
        {
            return value.str == "1" || value.str.ToLowerInvariant() == "true";
        }
        return value.b || value.n != 0;
    }

    /// <summary>
    /// A string's text; any other value as its JSON text ("null" for null).
    /// </summary>
    public static string GetString(this JSONObject json)
    {
        return json.IsString ? json.str : json.ToString();
    }

    public static int GetInt(this JSONObject json, int defaultValue = 0)
    {
        if (json.IsString)
        {
            return int.TryParse(json.str, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }
        return json.IsNumber ? (int)json.n : defaultValue;
    }
}
