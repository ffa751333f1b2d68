/*
 * Recognises log messages that report a failed hook by their fixed prefix.
 */
namespace QuietToilet.Core;

public static class HookFailure
{
    public const string Prefix = "could not hook";

    public static bool Is(string message) => message.StartsWith(Prefix, StringComparison.Ordinal);
}
