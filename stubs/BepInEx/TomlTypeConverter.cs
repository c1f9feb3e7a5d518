// Stand-in for the BepInEx config value converters: values to and from the text of the config file, keyed by type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BepInEx.Configuration;

public class TypeConverter
{
    public Func<object, Type, string> ConvertToString { get; set; }
    public Func<string, Type, object> ConvertToObject { get; set; }
}

public static class TomlTypeConverter
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static readonly TypeConverter EnumConverter = new()
    {
        ConvertToString = (o, _) => o.ToString(),
        ConvertToObject = (s, t) => Enum.Parse(t, s, true),
    };

    static readonly Dictionary<Type, TypeConverter> Converters = new()
    {
        [typeof(string)] = new() { ConvertToString = (o, _) => Escape((string)o), ConvertToObject = (s, _) => Unescape(s) },
        [typeof(bool)] = new() { ConvertToString = (o, _) => (bool)o ? "true" : "false", ConvertToObject = (s, _) => bool.Parse(s) },
        [typeof(Color)] = new() { ConvertToString = (o, _) => ToHex((Color)o), ConvertToObject = (s, _) => FromHex(s) },
        [typeof(Vector2)] = new()
        {
            ConvertToString = (o, _) => FormattableString.Invariant($"{{\"x\":{((Vector2)o).x},\"y\":{((Vector2)o).y}}}"),
            ConvertToObject = (s, _) =>
            {
                // Takes any text holding exactly two numbers; BepInEx reads this value as JSON
                // through Unity's JsonUtility.
                var n = Regex.Matches(s, @"-?\d+(\.\d+)?([eE][-+]?\d+)?").Select(m => float.Parse(m.Value, Inv)).ToArray();
                return n.Length == 2 ? new Vector2(n[0], n[1]) : throw new FormatException("expected two numbers");
            },
        },
    };

    static TomlTypeConverter()
    {
        foreach (var t in new[] { typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
                     typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) })
            Converters[t] = new()
            {
                ConvertToString = (o, _) => Convert.ToString(o, Inv),
                ConvertToObject = (s, type) => Convert.ChangeType(s, type, Inv),
            };
    }

    /// <summary>
    /// A type that already has a converter gives false silently here; BepInEx also logs a warning.
    /// </summary>
    public static bool AddConverter(Type type, TypeConverter converter) => Converters.TryAdd(type, converter);
    public static TypeConverter GetConverter(Type valueType) => valueType.IsEnum ? EnumConverter : Converters.GetValueOrDefault(valueType);
    public static bool CanConvert(Type type) => GetConverter(type) != null;

    public static string ConvertToString(object value, Type valueType) =>
        (GetConverter(valueType) ?? throw new InvalidOperationException($"No converter for {valueType}")).ConvertToString(value, valueType);

    public static object ConvertToValue(string value, Type valueType) =>
        (GetConverter(valueType) ?? throw new InvalidOperationException($"No converter for {valueType}")).ConvertToObject(value, valueType);

    public static T ConvertToValue<T>(string value) => (T)ConvertToValue(value, typeof(T));

    // RRGGBBAA, the form the loader writes colours in.
    public static string ToHex(Color c) => string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => ((int)Math.Round(Mathf.Clamp01(v) * 255)).ToString("X2")));

    /// <summary>
    /// Only six- or eight-digit hex is read; BepInEx parses through Unity's ColorUtility, which
    /// also takes the three- and four-digit forms.
    /// </summary>
    public static Color FromHex(string s)
    {
        s = s.Trim().TrimStart('#');
        if (s.Length != 6 && s.Length != 8) throw new FormatException($"'{s}' is not a colour");
        float Part(int i) => int.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
        return new Color(Part(0), Part(1), Part(2), s.Length == 8 ? Part(3) : 1f);
    }

    static string Escape(string s) => s.Replace(@"\", @"\\").Replace("\n", @"\n").Replace("\r", @"\r").Replace("\t", @"\t");

    static string Unescape(string s)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
            char c = s[++i];
            sb.Append(c switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => c });
        }
        return sb.ToString();
    }
}
