/*
 * Sends each message to the BepInEx console and appends a timestamped copy to a file. Messages
 * recognised as hook failures go to the console as errors. File appends and the start-up trim
 * share one lock so they never interleave, and both swallow IO failures.
 */
using BepInEx.Logging;
using QuietToilet.Core;

namespace QuietToilet.Adapters;

/// <summary>
/// Writes to the BepInEx console and to a log file beside the mod.
/// </summary>
internal sealed class QuietLog
{
    /// <summary>
    /// Trimming starts only above 1,048,576 bytes and keeps roughly the last 204,800 bytes.
    /// </summary>
    private const long TrimAboveBytes = 1024 * 1024;
    private const int KeepBytes = 200 * 1024;

    private readonly ManualLogSource _bepinex;
    private readonly string _path;
    private readonly object _gate = new();

    public QuietLog(ManualLogSource bepinex, string path)
    {
        _bepinex = bepinex;
        _path = path;
    }

    public void Write(string message)
    {
        if (HookFailure.Is(message)) _bepinex.LogError(message); else _bepinex.LogInfo(message);
        WriteFileOnly(message);
    }

    public void WriteFileOnly(string message)
    {
        lock (_gate)
        {
            try
            {
                // Local time to the millisecond, one line per message.
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
            catch (Exception)
            {
                // Out of disk space must not take the mod down with it.
            }
        }
    }

    /// <summary>Keeps the newest part of an oversized log when the game starts.</summary>
    public void TrimIfLarge()
    {
        lock (_gate)
        {
            try
            {
                var current = new FileInfo(_path);
                if (!current.Exists || current.Length <= TrimAboveBytes) return;

                var bytes = File.ReadAllBytes(_path);
                // Example: for a 1,300,000-byte file, cut is 1,300,000 − 204,800 = 1,095,200. The
                // search then moves forward to the next newline so the kept part starts on a whole
                // line. If no newline follows, IndexOf gives −1, lineStart becomes 0, and the raw
                // cut is used.
                var cut = bytes.Length - KeepBytes;
                var lineStart = Array.IndexOf(bytes, (byte)'\n', cut) + 1;
                File.WriteAllBytes(_path, bytes[(lineStart > 0 ? lineStart : cut)..]);
            }
            catch (Exception)
            {
                // A failed trim only leaves the log larger.
            }
        }
    }
}
