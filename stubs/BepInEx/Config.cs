// Stand-in for BepInEx configuration: a config file of sections and keys, its entries and value ranges; only what the mod calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
{
    public string Section { get; }
    public string Key { get; }

    public ConfigDefinition(string section, string key)
    {
        Section = section;
        Key = key;
    }

    public bool Equals(ConfigDefinition other) => other is not null && Section == other.Section && Key == other.Key;
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public override string ToString() => $"{Section}.{Key}";
}

public class ConfigDescription
{
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }

    /// <summary>
    /// A null description becomes empty in this stub, while BepInEx throws ArgumentNullException.
    /// </summary>
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description ?? string.Empty;
        AcceptableValues = acceptableValues;
        Tags = tags ?? Array.Empty<object>();
    }

    public static ConfigDescription Empty { get; } = new(string.Empty);
}

public abstract class AcceptableValueBase
{
    protected AcceptableValueBase(Type valueType) => ValueType = valueType;
    public Type ValueType { get; }
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public T MinValue { get; }
    public T MaxValue { get; }

    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
    {
        if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue must be at least minValue");
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public override object Clamp(object value)
    {
        var v = (T)value;
        return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
    }

    public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
}

public sealed class SettingChangedEventArgs : EventArgs
{
    public ConfigEntryBase ChangedSetting { get; }
    public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;
}

public abstract class ConfigEntryBase
{
    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    /// <summary>
    /// This stub does not check that the range's value type fits the setting type; BepInEx throws
    /// ArgumentException when it does not.
    /// </summary>
    protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        ConfigFile = file;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = description ?? ConfigDescription.Empty;
    }

    public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

    // A value that cannot be read keeps the current one, as the real loader does.
    public void SetSerializedValue(string value)
    {
        try { BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType); }
        catch (Exception e) { System.Console.WriteLine($"[Warning:   Config] Could not read '{value}' for {Definition}: {e.Message}"); }
    }

    protected T ClampValue<T>(T value) => Description.AcceptableValues is { } range ? (T)range.Clamp(value) : value;

    /// <summary>
    /// Enum settings without a range get no "# Acceptable values" line listing the enum names here,
    /// unlike the file BepInEx writes.
    /// </summary>
    internal void Write(StringBuilder sb)
    {
        foreach (string line in Description.Description.Split('\n'))
            if (line.Trim('\r').Length > 0) sb.Append("## ").AppendLine(line.Trim('\r'));
        sb.AppendLine($"# Setting type: {SettingType.Name}");
        sb.AppendLine($"# Default value: {TomlTypeConverter.ConvertToString(DefaultValue, SettingType)}");
        if (Description.AcceptableValues is { } range) sb.AppendLine(range.ToDescriptionString());
        sb.AppendLine($"{Definition.Key} = {GetSerializedValue()}").AppendLine();
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    T _value;

    public event EventHandler SettingChanged;

    internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(file, definition, typeof(T), defaultValue, description) => _value = ClampValue(defaultValue);

    public T Value
    {
        get => _value;
        set
        {
            value = ClampValue(value);
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            var args = new SettingChangedEventArgs(this);
            SettingChanged?.Invoke(this, args);
            ConfigFile.OnSettingChanged(this, args);
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public class ConfigFile
{
    readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
    // Values read from the file whose entries are not bound yet; kept and written back.
    readonly Dictionary<ConfigDefinition, string> _orphans = new();

    public string ConfigFilePath { get; }
    public BepInPlugin OwnerMetadata { get; }
    public bool SaveOnConfigSet { get; set; } = true;
    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
    {
        ConfigFilePath = Path.GetFullPath(configPath);
        OwnerMetadata = ownerMetadata;
        if (File.Exists(ConfigFilePath)) Reload();
        else if (saveOnInit) Save();
    }

    public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
    {
        if (!TomlTypeConverter.CanConvert(typeof(T)))
            throw new ArgumentException($"Type {typeof(T)} is not supported by the config system");
        if (_entries.TryGetValue(configDefinition, out var existing)) return (ConfigEntry<T>)existing;

        var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
        _entries[configDefinition] = entry;
        if (_orphans.Remove(configDefinition, out string saved)) entry.SetSerializedValue(saved);
        if (SaveOnConfigSet) Save();
        return entry;
    }

    /// <summary>
    /// This stub raises no ConfigReloaded event after reading, unlike BepInEx.
    /// </summary>
    public void Reload()
    {
        string section = string.Empty;
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1].Trim();
                continue;
            }

            int eq = line.IndexOf('=');
            if (eq < 0) continue;
            var def = new ConfigDefinition(section, line[..eq].Trim());
            string value = line[(eq + 1)..].Trim();
            if (_entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
            else _orphans[def] = value;
        }
    }

    public void Save()
    {
        var sb = new StringBuilder();
        if (OwnerMetadata != null)
            sb.AppendLine($"## Settings file was created by plugin {OwnerMetadata.Name} v{OwnerMetadata.Version}")
                .AppendLine($"## Plugin GUID: {OwnerMetadata.GUID}").AppendLine();

        var all = _entries.Keys.Select(d => (def: d, entry: _entries[d], orphan: (string)null))
            .Concat(_orphans.Select(o => (def: o.Key, entry: (ConfigEntryBase)null, orphan: o.Value)));
        foreach (var section in all.GroupBy(x => x.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            sb.AppendLine($"[{section.Key}]").AppendLine();
            foreach (var (def, entry, orphan) in section.OrderBy(x => x.def.Key, StringComparer.Ordinal))
            {
                if (entry != null) entry.Write(sb);
                else sb.AppendLine($"{def.Key} = {orphan}").AppendLine();
            }
        }

        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
        File.WriteAllText(ConfigFilePath, sb.ToString());
    }

    internal void OnSettingChanged(object sender, SettingChangedEventArgs args)
    {
        SettingChanged?.Invoke(sender, args);
        if (SaveOnConfigSet) Save();
    }
}
