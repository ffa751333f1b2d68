/*
 * Stand-in for BepInEx's log sources: each line goes to the console with its level and source
 * name, as BepInEx's console shows it.
 */
namespace BepInEx.Logging;

public sealed class ManualLogSource(string sourceName)
{
    public string SourceName { get; } = sourceName;

    public void LogInfo(object data) => Write("Info", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
}

public static class Logger
{
    public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
}
