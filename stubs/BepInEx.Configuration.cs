/*
 * Stand-in for BepInEx's settings file. When created it reads the values saved in an existing
 * file; Bind returns an entry holding the saved value, else the default; binding and setting a
 * value save the whole file, whose first line names the plug-in and version that wrote it.
 * Setting a value raises SettingChanged. Values are string or bool.
 */
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

public sealed class ConfigDescription(string description, params object[] tags)
{
    public string Description { get; } = description;

    /// <summary>Hints for settings screens, such as ModManager.Advanced.</summary>
    public object[] Tags { get; } = tags;
}

public sealed class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs
{
    public ConfigEntryBase ChangedSetting { get; } = changedSetting;
}

public abstract class ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
{
    public ConfigFile ConfigFile { get; } = configFile;
    public string Section { get; } = section;
    public string Key { get; } = key;
    public ConfigDescription Description { get; } = description;

    public abstract string GetSerializedValue();

    /// <summary>What a settings screen calls with the text the player typed.</summary>
    public abstract void SetSerializedValue(string value);
}

public sealed class ConfigEntry<T>(ConfigFile configFile, string section, string key, T value, ConfigDescription description)
    : ConfigEntryBase(configFile, section, key, description)
{
    private T _value = value;

    public T Value
    {
        get => _value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            ConfigFile.Save();
            ConfigFile.OnSettingChanged(this);
        }
    }

    /// <summary>
    /// Writes a bool as True or False, whereas BepInEx's own converter writes it lowercase, as true
    /// or false.
    /// </summary>
    public override string GetSerializedValue() => Convert.ToString(_value, CultureInfo.InvariantCulture) ?? "";

    /// <summary>
    /// Text that does not parse throws here, whereas BepInEx logs a warning and keeps the old
    /// value.
    /// </summary>
    public override void SetSerializedValue(string value) => Value = Parse(value);

    internal static T Parse(string text) => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
}

public sealed class ConfigFile
{
    private readonly BepInPlugin _owner;
    private readonly Dictionary<(string Section, string Key), string> _saved = new();
    private readonly List<ConfigEntryBase> _entries = [];

    public ConfigFile(string configPath, BepInPlugin ownerMetadata)
    {
        ConfigFilePath = configPath;
        _owner = ownerMetadata;
        if (!File.Exists(configPath)) return;

        var section = "";
        foreach (var line in File.ReadLines(configPath).Select(line => line.Trim()))
        {
            if (line.StartsWith('[') && line.EndsWith(']'))
                section = line[1..^1];
            else if (!line.StartsWith('#') && line.IndexOf('=') is var equals and > 0)
                _saved[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
        }
    }

    public string ConfigFilePath { get; }

    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ConfigEntryBase this[string section, string key] =>
        _entries.FirstOrDefault(entry => entry.Section == section && entry.Key == key)
        ?? throw new KeyNotFoundException($"no setting [{section}] {key}");

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        var value = _saved.TryGetValue((section, key), out var saved) ? ConfigEntry<T>.Parse(saved) : defaultValue;
        var entry = new ConfigEntry<T>(this, section, key, value, description);
        // Binding the same section and key again adds a second entry, whereas BepInEx returns the
        // entry already bound.
        _entries.Add(entry);
        Save();
        return entry;
    }

    public void Save()
    {
        var text = new StringBuilder($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}\n");
        // Only bound entries are written, so a saved value that no setting binds is dropped from
        // the file, whereas BepInEx keeps such orphaned values.
        foreach (var section in _entries.GroupBy(entry => entry.Section))
        {
            text.Append($"\n[{section.Key}]\n");
            foreach (var entry in section)
            {
                foreach (var line in entry.Description.Description.Split('\n'))
                    text.Append($"\n## {line}");
                text.Append($"\n{entry.Key} = {entry.GetSerializedValue()}\n");
            }
        }

        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    internal void OnSettingChanged(ConfigEntryBase entry) => SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
}
