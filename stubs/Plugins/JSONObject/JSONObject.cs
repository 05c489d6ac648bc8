// Stand-in for the JSONObject plug-in: not its code. Parsing and writing are handed on to
// Newtonsoft.Json; this class holds the tree that the game builds and reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A JSON value: an object (keys and list side by side), an array (list), a string (str), a
/// number, a bool or null. ToString writes it as JSON text, and the string constructor reads
/// such text back into the same tree.
/// </summary>
public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;

    double _number;
    long _integer;
    bool _isInteger;
    bool _bool;

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.OBJECT || t == Type.ARRAY)
        {
            list = new List<JSONObject>();
            if (t == Type.OBJECT)
                keys = new List<string>();
        }
    }

    /// <summary>Parses JSON text. Text that is not JSON gives a NULL object.</summary>
    public JSONObject(string json, bool strict = false)
    {
        JToken token;
        try
        {
            using (var reader = new JsonTextReader(new StringReader(json ?? string.Empty)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                token = JToken.ReadFrom(reader);
            }
        }
        catch (JsonException)
        {
            if (strict)
                throw;
            return;
        }
        CopyFrom(FromToken(token));
    }

    public int Count
    {
        get { return list == null ? 0 : list.Count; }
    }

    // ---- building ----

    public void Add(JSONObject obj)
    {
        if (obj == null)
            return;
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            list = list ?? new List<JSONObject>();
        }
        list.Add(obj);
    }

    public void AddField(string name, JSONObject obj)
    {
        // A null object becomes a NULL field in this stub, unlike the plug-in, which adds nothing
        // when the object is null.
        if (obj == null)
            obj = new JSONObject(Type.NULL);
        if (type != Type.OBJECT)
        {
            type = Type.OBJECT;
            list = list ?? new List<JSONObject>();
            keys = new List<string>();
            while (keys.Count < list.Count)
                keys.Add(keys.Count.ToString(CultureInfo.InvariantCulture));
        }
        keys.Add(name);
        list.Add(obj);
    }

    public void AddField(string name, string value)
    {
        AddField(name, value == null ? new JSONObject(Type.NULL) : new JSONObject(Type.STRING) { str = value });
    }

    public void AddField(string name, bool value)
    {
        AddField(name, new JSONObject(Type.BOOL) { _bool = value });
    }

    public void AddField(string name, int value)
    {
        AddField(name, (long)value);
    }

    public void AddField(string name, long value)
    {
        AddField(name, new JSONObject(Type.NUMBER) { _integer = value, _number = value, _isInteger = true });
    }

    public void AddField(string name, float value)
    {
        AddField(name, (double)value);
    }

    public void AddField(string name, double value)
    {
        AddField(name, new JSONObject(Type.NUMBER) { _number = value, _integer = (long)value });
    }

    // ---- reading ----

    /// <summary>The first field of that name, or null.</summary>
    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT || keys == null)
            return null;
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    public bool GetField(ref string field, string name)
    {
        var value = GetField(name);
        if (value == null || value.type != Type.STRING)
            return false;
        field = value.str;
        return true;
    }

    public bool GetField(ref bool field, string name)
    {
        var value = GetField(name);
        if (value == null || value.type != Type.BOOL)
            return false;
        field = value._bool;
        return true;
    }

    public bool GetField(ref int field, string name)
    {
        var value = GetField(name);
        if (value == null || value.type != Type.NUMBER)
            return false;
        field = value._isInteger ? (int)value._integer : (int)value._number;
        return true;
    }

    // ---- writing ----

    public override string ToString()
    {
        return ToString(false);
    }

    public string ToString(bool pretty)
    {
        var text = new StringWriter(CultureInfo.InvariantCulture);
        using (var writer = new JsonTextWriter(text) { Formatting = pretty ? Formatting.Indented : Formatting.None })
        {
            Write(writer);
        }
        return text.ToString();
    }

    void Write(JsonWriter writer)
    {
        switch (type)
        {
            case Type.STRING:
                writer.WriteValue(str);
                break;
            case Type.NUMBER:
                if (_isInteger)
                    writer.WriteValue(_integer);
                else
                    writer.WriteValue(_number);
                break;
            case Type.BOOL:
                writer.WriteValue(_bool);
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (var item in list)
                    item.Write(writer);
                writer.WriteEndArray();
                break;
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int i = 0; i < list.Count; i++)
                {
                    writer.WritePropertyName(keys[i]);
                    list[i].Write(writer);
                }
                writer.WriteEndObject();
                break;
            default:
                writer.WriteNull();
                break;
        }
    }

    static JSONObject FromToken(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var obj = new JSONObject(Type.OBJECT);
                foreach (var property in ((JObject)token).Properties())
                    obj.AddField(property.Name, FromToken(property.Value));
                return obj;
            case JTokenType.Array:
                var array = new JSONObject(Type.ARRAY);
                foreach (var item in (JArray)token)
                    array.list.Add(FromToken(item));
                return array;
            case JTokenType.Integer:
                var value = ((JValue)token).Value;
                long integer = value is System.Numerics.BigInteger big ? (long)big : Convert.ToInt64(value, CultureInfo.InvariantCulture);
                return new JSONObject(Type.NUMBER) { _integer = integer, _number = integer, _isInteger = true };
            case JTokenType.Float:
                double number = token.Value<double>();
                return new JSONObject(Type.NUMBER) { _number = number, _integer = (long)number };
            case JTokenType.Boolean:
                return new JSONObject(Type.BOOL) { _bool = token.Value<bool>() };
            case JTokenType.String:
                return new JSONObject(Type.STRING) { str = (string)token };
            case JTokenType.Date:
            case JTokenType.Guid:
            case JTokenType.Uri:
            case JTokenType.TimeSpan:
                return new JSONObject(Type.STRING) { str = token.ToString() };
            default:
                return new JSONObject(Type.NULL);
        }
    }

    void CopyFrom(JSONObject other)
    {
        type = other.type;
        list = other.list;
        keys = other.keys;
        str = other.str;
        _number = other._number;
        _integer = other._integer;
        _isInteger = other._isInteger;
        _bool = other._bool;
    }
}
