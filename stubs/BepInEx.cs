/*
 * Stand-in for BepInEx's plug-in attributes and folders. BepInEx itself is not served by any
 * registry, so this holds only what the mod and the example host use.
 */
namespace BepInEx;

/// <summary>Names a plug-in; the loader lists it under GUID and names its config and log after it.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin(string guid, string name, string version) : Attribute
{
    public string GUID { get; } = guid;
    public string Name { get; } = name;
    public string Version { get; } = version;
}

/// <summary>Orders a plug-in after another; a soft dependency may be missing.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency(string dependencyGuid, BepInDependency.DependencyFlags flags) : Attribute
{
    public enum DependencyFlags
    {
        HardDependency = 1,
        SoftDependency = 2,
    }

    public string DependencyGUID { get; } = dependencyGuid;
    public DependencyFlags Flags { get; } = flags;
}

/// <summary>The folders BepInEx works in, all under the game's folder.</summary>
public static class Paths
{
    public static string BepInExRootPath { get; private set; } = "BepInEx";
    public static string ConfigPath { get; private set; } = Path.Combine("BepInEx", "config");

    /// <summary>Points the folders at GAMEFOLDER/BepInEx and makes them, as BepInEx's start does.</summary>
    internal static void SetGameRootPath(string gameFolder)
    {
        BepInExRootPath = Path.Combine(Path.GetFullPath(gameFolder), "BepInEx");
        ConfigPath = Path.Combine(BepInExRootPath, "config");
        Directory.CreateDirectory(ConfigPath);
    }
}
