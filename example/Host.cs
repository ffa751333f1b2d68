/*
 * Does the host's part for the plug-in, as BepInEx and the game would: starts the game in
 * GAMEFOLDER, loads Exiled's Toolkit first when asked (--toolkit), then Quiet Toilet through the
 * loader stand-in, and then plays the game from commands read one a line:
 *   tables FILE               the game fills its action and voice tables from FILE
 *   wait SECONDS              the game runs that long, in frames of FrameSeconds
 *   play ROUTE PATH           the game starts PATH through ROUTE; prints heard or muted
 *   set SECTION KEY VALUE     a settings screen changes one of the plug-in's settings
 */
using System.Globalization;
using BepInEx.Unity.IL2CPP;
using ExiledToolkit;
using FMOD.Studio;
using FMODUnity;
using GameCore.HotUpdate;
using UnityEngine;

namespace QuietToilet.Example;

public static class Host
{
    private const float FrameSeconds = 0.5f;

    public static int Main(string[] args) => Run(args, Console.In, Console.Out);

    /// <summary>One start of the game, run until the commands end.</summary>
    public static int Run(string[] args, TextReader commands, TextWriter output)
    {
        if (args.Length == 0 || args[0].StartsWith('-'))
        {
            output.WriteLine("usage: dotnet run --project example -- GAMEFOLDER [--toolkit]");
            return 2;
        }

        IL2CPPChainloader.Initialize(args[0]);
        if (args.Contains("--toolkit"))
            IL2CPPChainloader.Instance.LoadPlugin(typeof(ToolkitPlugin));
        var plugin = IL2CPPChainloader.Instance.LoadPlugin(typeof(Plugin));

        while (commands.ReadLine() is { } line)
        {
            var words = line.Trim().Split(' ', 2);
            try
            {
                switch (words[0])
                {
                    case "tables":
                        LoadTables(words[1]);
                        break;
                    case "wait":
                        var seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
                        for (var elapsed = 0f; elapsed < seconds; elapsed += FrameSeconds)
                            Engine.RunFrame(FrameSeconds);
                        break;
                    case "play":
                        var sound = words[1].Split(' ', 2);
                        output.WriteLine($"{(Play(sound[0], sound[1]) ? "heard" : "muted")} {sound[1]} via {sound[0]}");
                        break;
                    case "set":
                        var setting = words[1].Split(' ', 3);
                        plugin.Config[setting[0], setting[1]].SetSerializedValue(setting.Length > 2 ? setting[2] : "");
                        break;
                    case "":
                        break;
                    default:
                        output.WriteLine($"unknown command: {line}");
                        break;
                }
            }
            catch (Exception e)
            {
                // A mistyped line is reported, and the game goes on with the next one.
                output.WriteLine($"could not run '{line}': {e.Message}");
            }
        }

        return 0;
    }

    /// <summary>Rows: action ID Name Name_Local NameDoing NameDoing_Local FmodPath, or voice ActionID FmodPath.</summary>
    private static void LoadTables(string file)
    {
        var tables = ConfigManager.Instance;
        foreach (var row in File.ReadLines(file).Select(line => line.Split('\t')))
        {
            if (row[0] == "action")
                tables._Config_Action_Dict[int.Parse(row[1])] = new Config_Action
                {
                    ID = int.Parse(row[1]), Name = row[2], Name_Local = row[3], NameDoing = row[4],
                    NameDoing_Local = row[5], FmodPath = PathOrNone(row[6])
                };
            else if (row[0] == "voice")
                tables._Config_ActionVoice_Dict[tables._Config_ActionVoice_Dict.Count] =
                    new Config_ActionVoice { ActionID = int.Parse(row[1]), FmodPath = PathOrNone(row[2]) };
        }
    }

    private static string PathOrNone(string field) => field.Length == 0 ? null : field;

    /// <summary>True when the sound reached the output at a volume above zero.</summary>
    private static bool Play(string route, string path)
    {
        var before = SoundOutput.Played.Count;
        switch (route)
        {
            case nameof(FmodManager.Play2dAction): FmodManager.Play2dAction(path); break;
            case nameof(FmodManager.PlayBattle3dAction): FmodManager.PlayBattle3dAction(path, default); break;
            case nameof(FmodManager.PlayBattle3dActionFollow): FmodManager.PlayBattle3dActionFollow(path, new GameObject()); break;
            case nameof(FmodManager.PlayEnv3dAction): FmodManager.PlayEnv3dAction(path, default); break;
            case nameof(FmodManager.GetOrCreateInstance): FmodManager.GetOrCreateInstance(path).Instance.start(); break;
            case nameof(RuntimeManager.PlayOneShot): RuntimeManager.PlayOneShot(path, default); break;
            case nameof(RuntimeManager.PlayOneShotAttached): RuntimeManager.PlayOneShotAttached(path, new GameObject()); break;
            default: throw new ArgumentException($"no route {route}");
        }

        return SoundOutput.Played.Skip(before).Any(sound => sound.Volume > 0f);
    }
}
