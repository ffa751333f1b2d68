/*
 * A fresh temporary game folder, started through the example host as the loader and the game
 * would start it. Tests read what the mod left behind: the settings file, the log file, and what
 * the host and the mod's console printed.
 */
using QuietToilet.Example;

namespace QuietToilet.Tests;

internal sealed class GameFolder : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("quiet-toilet-").FullName;
    public string ConfigPath => Path.Combine(Root, "BepInEx", "config", "com.dev.lorrinex.quiettoilet.cfg");
    public string LogPath => Path.Combine(Root, "BepInEx", "quiet-toilet.log");
    public string Log => File.ReadAllText(LogPath);

    /// <summary>Starts the game, runs the commands to their end, and returns what was printed.</summary>
    public string Start(bool withToolkit, params string[] commands)
    {
        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try
        {
            Host.Run(withToolkit ? [Root, "--toolkit"] : [Root], new StringReader(string.Join('\n', commands)), printed);
        }
        finally
        {
            Console.SetOut(console);
        }

        return printed.ToString();
    }

    /// <summary>A settings file as a player or an older version left it.</summary>
    public void WriteConfig(params string[] lines)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllLines(ConfigPath, lines);
    }

    /// <summary>Writes the game's tables, tab-separated, and returns the file's path.</summary>
    public string WriteTables(params string[] rows)
    {
        var path = Path.Combine(Root, "tables.tsv");
        File.WriteAllLines(path, rows);
        return path;
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);
}
