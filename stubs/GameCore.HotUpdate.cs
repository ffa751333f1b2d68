/*
 * Stand-in for the game's own classes that the mod reads or hooks: the singleton base, the
 * ConfigManager with its action and voice tables, and the FmodManager's sound routes. Each route
 * starts its sound through an EventInstance, so SoundOutput records it. NoInlining keeps every
 * call going through the method, so Harmony's patches hold at each call.
 */
using System.Runtime.CompilerServices;
using FMOD.Studio;
using UnityEngine;

namespace GameCore.HotUpdate;

public class BaseSingleton<T> where T : class, new()
{
    private static T _instance;

    public static bool IsInstanceCreated => _instance != null;
    public static T Instance => _instance ??= new T();

    internal static void Reset() => _instance = null;
}

/// <summary>The game's data tables, filled while the game loads.</summary>
public sealed class ConfigManager : BaseSingleton<ConfigManager>
{
    public Dictionary<int, Config_Action> _Config_Action_Dict = new();
    public Dictionary<int, Config_ActionVoice> _Config_ActionVoice_Dict = new();
}

public sealed class Config_Action
{
    public int ID;
    public string Name;
    public string Name_Local;
    public string NameDoing;
    public string NameDoing_Local;
    public string FmodPath;
}

public sealed class Config_ActionVoice
{
    public int ActionID;
    public string FmodPath;
}

public sealed class FmodCache(EventInstance instance)
{
    public EventInstance Instance { get; } = instance;
}

public static class FmodManager
{
    private static readonly Dictionary<string, FmodCache> Cache = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Play2dAction(string path) => Start(path, nameof(Play2dAction));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PlayBattle3dAction(string path, Vector3 position) => Start(path, nameof(PlayBattle3dAction));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PlayBattle3dActionFollow(string path, GameObject follow) => Start(path, nameof(PlayBattle3dActionFollow));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PlayEnv3dAction(string path, Vector3 position) => Start(path, nameof(PlayEnv3dAction));

    /// <summary>Returns the path's cached instance, made on first use and not yet started.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static FmodCache GetOrCreateInstance(string path)
    {
        if (!Cache.TryGetValue(path, out var cache))
            Cache[path] = cache = new FmodCache(new EventInstance(path, nameof(GetOrCreateInstance)));
        return cache;
    }

    internal static void Reset() => Cache.Clear();

    private static void Start(string path, string route) => new EventInstance(path, route).start();
}
