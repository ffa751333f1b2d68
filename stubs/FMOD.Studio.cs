/*
 * Stand-in for FMOD Studio's event instances, which no registry serves. Starting an instance
 * records its path, the route that started it and its volume in SoundOutput, which stands for
 * what the player hears, so that a run tells heard sounds from muted ones.
 */
namespace FMOD.Studio;

public sealed class EventInstance(string path, string route)
{
    private float _volume = 1f;

    public void setVolume(float volume) => _volume = volume;

    public void start() => SoundOutput.Played.Add(new PlayedSound(path, route, _volume));
}

public sealed record PlayedSound(string Path, string Route, float Volume);

/// <summary>Every sound started since the game started, oldest first.</summary>
public static class SoundOutput
{
    public static List<PlayedSound> Played { get; } = [];
}
