/*
 * Stores named values for a block as pairs of a type tag and a text form, and writes them to one
 * string as key:tag>value entries separated by '|'. Each setter replaces whatever entry sits under
 * its key. Each getter succeeds only when the key exists with the matching tag, and then parses
 * the text. Strings and byte arrays are kept as Base64, which never contains ':', '>' or '|'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace VoxelGame.Engine.Blocks;

/// <summary>
///     Block State handler to load/save any arbitrary data from/to.
///     Allows blocks to be able to define custom properties.
/// </summary>
public class StateStorage
{
    /// <summary>
    /// Tags written before '&gt;'; getters compare against them to reject a value stored under
    /// another type.
    /// </summary>
    private const string DATA_BYTE = "B";
    private const string DATA_BYTEARRAY = "BARR";
    private const string DATA_INT = "INT";
    private const string DATA_UINT = "UINT";
    private const string DATA_STRING = "STR";
    private const string DATA_GUID = "GUID";
    private const string DATA_FLOAT = "F";

    /// <summary>
    /// Key to (type tag, text value).
    /// </summary>
    private readonly Dictionary<string, (string, string)> _stateData = [];

    public void Deserialize(string data)
    {
        LoadFromString(data);
    }

    /// <summary>
    /// Example: a byte 2 under "x" and an int 5 under "n" give "x:B&gt;2|n:INT&gt;5", in the
    /// dictionary's enumeration order; the trailing separator is dropped, and an empty store gives
    /// "".
    /// </summary>
    public string Serialize()
    {
        var sb = "";

        foreach (var pair in _stateData)
        {
            sb += pair.Key + ":" + pair.Value.Item1 + ">" + pair.Value.Item2 + "|";
        }

        return sb.Length > 0 ? sb[..^1] : sb;
    }

    /// <summary>
    /// Keys and values must not contain ':' or '|', and values must not contain '&gt;'. Empty
    /// segments, such as those from an empty input, are skipped, and Add throws when a key is
    /// already present, including one set before loading.
    /// </summary>
    private void LoadFromString(string data)
    {
        var lines = data.Split('|');
        foreach (var line in lines)
        {
            if (line.Length == 0) continue;

            var split = line.Split(':');
            var typeAndValue = split[1].Split('>');
            var type = typeAndValue[0];
            var value = typeAndValue[1];

            _stateData.Add(split[0], (type, value));
        }
    }

    /// <summary>
    /// The comparison after Parse is always true and only lets the assignment sit inside the
    /// condition, so the result depends on key and tag alone; malformed text throws from Parse
    /// instead of returning false.
    /// </summary>
    public bool GetByte(string key, out byte output)
    {
        output = 0;
        return _stateData.TryGetValue(key, out var data)
            && data.Item1 == DATA_BYTE
            && (output = byte.Parse(data.Item2, CultureInfo.InvariantCulture)) > -1;
    }

    public void SetByte(string key, byte value)
    {
        _stateData[key] = new(DATA_BYTE, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Decodes the Base64 text; a missing key or a different tag leaves an empty array.
    /// </summary>
    public bool GetByteArray(string key, out byte[] output)
    {
        output = [];
        return _stateData.TryGetValue(key, out var data)
            && data.Item1 == DATA_BYTEARRAY
            && (output = Convert.FromBase64String(data.Item2)).Length > -1;
    }

    public void SetByteArray(string key, byte[] value)
    {
        _stateData[key] = new(DATA_BYTEARRAY, Convert.ToBase64String(value));
    }

    public bool GetInt(string key, out int output)
    {
        output = 0;
        return _stateData.TryGetValue(key, out var data)
            && data.Item1 == DATA_INT
            && (output = int.Parse(data.Item2, CultureInfo.InvariantCulture)) >= int.MinValue;
    }

    public void SetInt(string key, int value)
    {
        _stateData[key] = new(DATA_INT, value.ToString(CultureInfo.InvariantCulture));
    }

    public bool GetUInt(string key, out uint output)
    {
        output = 0;
        return _stateData.TryGetValue(key, out var data)
            && data.Item1 == DATA_UINT
                    && (output = uint.Parse(data.Item2, CultureInfo.InvariantCulture)) >= uint.MinValue;
    }

    public void SetUInt(string key, uint value)
    {
        _stateData[key] = new(DATA_UINT, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Reads an entry tagged as a byte array and decodes its bytes as UTF-8 text; SetString writes
    /// the STR tag, which GetString reads.
    /// </summary>
    public bool GetByteArray(string key, out string output)
    {
        output = "";
        return _stateData.TryGetValue(key, out var data)
            && data.Item1 == DATA_BYTEARRAY
            && (output = Encoding.UTF8.GetString(Convert.FromBase64String(data.Item2))).Length > -1;
    }

    public void SetString(string key, string value)
    {
        // Stored as Base64 of the UTF-8 bytes, so separator characters inside the text cannot
        // break the format.
        _stateData[key] = new(DATA_STRING, Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
    }

    public bool GetString(string key, out string output)
    {
        output = "";
        return _stateData.TryGetValue(key, out var data)
            && data.Item1 == DATA_STRING
            && (output = Encoding.UTF8.GetString(Convert.FromBase64String(data.Item2))).Length > -1;
    }

    public void SetGuid(string key, Guid guid)
    {
        // Written in the default Guid format: hyphen-separated hex digits with none of the
        // separator characters.
        _stateData[key] = new(DATA_GUID, guid.ToString());
    }

    public bool GetGuid(string key, out Guid guid)
    {
        guid = Guid.Empty;

        if (!_stateData.TryGetValue(key, out var data) || data.Item1 != DATA_GUID) return false;

        guid = Guid.Parse(data.Item2);
        return true;
    }

    public void SetFloat(string key, float value)
    {
        // The invariant culture keeps '.' as the decimal point, so text written under one locale
        // parses under another.
        _stateData[key] = new(DATA_FLOAT, value.ToString(CultureInfo.InvariantCulture));
    }

    public bool GetFloat(string key, out float value)
    {
        value = 0.0f;
        if (!_stateData.TryGetValue(key, out var data) || data.Item1 != DATA_FLOAT) return false;

        value = float.Parse(data.Item2, CultureInfo.InvariantCulture);
        return true;
    }
}
