/*
 * Stand-in for BepInEx's IL2CPP loader: the plug-in base class, the list of loaded plug-ins, and
 * the step that loads one. Initialize stands for a new start of the game with BepInEx, so each
 * start (the example's, or a test's) begins with nothing loaded and no game state.
 */
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMOD.Studio;
using GameCore.HotUpdate;
using UnityEngine;

namespace BepInEx.Unity.IL2CPP;

/// <summary>The class a plug-in derives from; Log and Config are made for its own [BepInPlugin].</summary>
public abstract class BasePlugin
{
    protected BasePlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException($"{GetType().Name} has no [BepInPlugin]");
        Log = Logger.CreateLogSource(info.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), info);
    }

    public ManualLogSource Log { get; }
    public ConfigFile Config { get; }

    public abstract void Load();

    /// <summary>Hands a new component to the engine, which runs its Update every frame.</summary>
    public T AddComponent<T>() where T : MonoBehaviour => Engine.AddComponent<T>();
}

public sealed class IL2CPPChainloader
{
    public static IL2CPPChainloader Instance { get; private set; } = new();

    /// <summary>The loaded plug-ins, keyed by GUID.</summary>
    public Dictionary<string, BasePlugin> Plugins { get; } = new();

    /// <summary>Starts the game anew in gameFolder: fresh folders, loader, engine and game state.</summary>
    public static void Initialize(string gameFolder)
    {
        Paths.SetGameRootPath(gameFolder);
        Instance = new IL2CPPChainloader();
        Engine.Reset();
        BaseSingleton<ConfigManager>.Reset();
        FmodManager.Reset();
        SoundOutput.Played.Clear();
    }

    /// <summary>Creates the plug-in, lists it under its GUID, then calls its Load.</summary>
    public BasePlugin LoadPlugin(Type pluginType)
    {
        var plugin = (BasePlugin)Activator.CreateInstance(pluginType)!;
        Plugins[pluginType.GetCustomAttribute<BepInPlugin>()!.GUID] = plugin;
        plugin.Load();
        return plugin;
    }
}
