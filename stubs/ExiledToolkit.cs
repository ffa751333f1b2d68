/*
 * Stand-in for the optional Exiled's Toolkit plug-in, which no registry serves: a plug-in of its
 * own, and LiveSettings.Watch, which runs a setting's apply callback at once and again whenever
 * one of the watched entries changes.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;

namespace ExiledToolkit;

[BepInPlugin("com.dev.survivallog.exiledtoolkit", "Exiled's Toolkit", "0.4.0")]
public sealed class ToolkitPlugin : BasePlugin
{
    public override void Load()
    {
    }
}

public static class LiveSettings
{
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        apply();
        foreach (var file in entries.Select(entry => entry.ConfigFile).Distinct())
            file.SettingChanged += (_, changed) =>
            {
                if (entries.Contains(changed.ChangedSetting)) apply();
            };
    }
}
