/*
 * Stand-in for FMOD's Unity integration: the two one-shot routes the mod hooks. NoInlining keeps
 * every call going through the method, so Harmony's patches hold at each call.
 */
using System.Runtime.CompilerServices;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity;

public static class RuntimeManager
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PlayOneShot(string path, Vector3 position) =>
        new EventInstance(path, nameof(PlayOneShot)).start();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PlayOneShotAttached(string path, GameObject gameObject) =>
        new EventInstance(path, nameof(PlayOneShotAttached)).start();
}
