// Stand-in for BepInEx's configuration (BepInEx.Configuration): a real .cfg file, written for this project's build and tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BepInEx.Configuration;

public class ConfigFile
{
    readonly Dictionary<(string, string), ConfigEntryBase> entries = new();
    readonly Dictionary<(string, string), string> unbound = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (File.Exists(configPath)) Read();
        if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        if (entries.TryGetValue((section, key), out var old)) return (ConfigEntry<T>)old;
        var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, description);
        if (unbound.TryGetValue((section, key), out string text))
        {
            try { entry.SetText(text); } catch (Exception) { }
            unbound.Remove((section, key));
        }
        entries[(section, key)] = entry;
        Save();
        return entry;
    }

    void Read()
    {
        string section = "";
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
            else if (!line.StartsWith("#") && eq > 0) unbound[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
        }
    }

    internal void Save()
    {
        var sb = new StringBuilder();
        var sections = entries.Keys.Concat(unbound.Keys).Select(k => k.Item1).Distinct().OrderBy(s => s, StringComparer.Ordinal);
        foreach (string section in sections)
        {
            sb.Append('[').Append(section).Append("]\n\n");
            foreach (var e in entries.Values.Where(e => e.Definition.Section == section).OrderBy(e => e.Definition.Key, StringComparer.Ordinal))
            {
                var d = e.Description;
                if (!string.IsNullOrEmpty(d.Description)) sb.Append("## ").Append(d.Description.Replace("\n", "\n## ")).Append('\n');
                sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                sb.Append("# Default value: ").Append(Format(e.DefaultValue)).Append('\n');
                if (d.AcceptableValues != null) sb.Append(d.AcceptableValues.ToDescriptionString()).Append('\n');
                sb.Append(e.Definition.Key).Append(" = ").Append(Format(e.BoxedValue)).Append("\n\n");
            }
            foreach (var u in unbound.Where(u => u.Key.Item1 == section))
                sb.Append(u.Key.Item2).Append(" = ").Append(u.Value).Append("\n\n");
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, sb.ToString());
    }

    internal static string Format(object value) => value switch
    {
        bool b => b ? "true" : "false",
        string s => Regex.Replace(s, @"[\\\r\n]", m => m.Value == "\\" ? @"\\" : m.Value == "\n" ? @"\n" : @"\r"),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };

    internal static object Parse(string text, Type type) => type == typeof(string)
        ? Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value)
        : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}

public sealed class ConfigDefinition
{
    public ConfigDefinition(string section, string key)
    {
        Section = section;
        Key = key;
    }

    public string Section { get; }
    public string Key { get; }
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value) =>
        MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

    public override string ToDescriptionString() =>
        "# Acceptable value range: From " + ConfigFile.Format(MinValue) + " to " + ConfigFile.Format(MaxValue);
}

public abstract class ConfigEntryBase
{
    internal ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
    {
        Definition = definition;
        Description = description;
    }

    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    internal abstract Type SettingType { get; }
    internal abstract object DefaultValue { get; }
    internal abstract object BoxedValue { get; }
    internal abstract void SetText(string text);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    readonly ConfigFile file;
    readonly T defaultValue;
    T current;

    internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(definition, description)
    {
        this.file = file;
        this.defaultValue = defaultValue;
        current = Clamp(defaultValue);
    }

    public event EventHandler SettingChanged;

    public T Value
    {
        get => current;
        set
        {
            value = Clamp(value);
            if (EqualityComparer<T>.Default.Equals(current, value)) return;
            current = value;
            file.Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    internal override Type SettingType => typeof(T);
    internal override object DefaultValue => defaultValue;
    internal override object BoxedValue => current;
    internal override void SetText(string text) => current = Clamp((T)ConfigFile.Parse(text, typeof(T)));

    T Clamp(T v) => Description.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v);
}
