/*
 * Stand-in for the Unity engine, which no registry serves: the component base class, unscaled
 * time, and the engine's frame step, which calls Update on each enabled component that
 * AddComponent created, found by name as Unity finds it.
 */
using System.Reflection;

namespace UnityEngine;

public struct Vector3;

public sealed class GameObject;

public static class Time
{
    public static float unscaledTime { get; internal set; }
}

public class MonoBehaviour
{
    /// <summary>IL2CPP components are made through a pointer to the native object.</summary>
    public MonoBehaviour(IntPtr pointer)
    {
    }

    public bool enabled { get; set; } = true;
}

/// <summary>The engine's own side: the components it runs, and one frame at a time.</summary>
public static class Engine
{
    private static readonly List<MonoBehaviour> Components = [];

    internal static T AddComponent<T>() where T : MonoBehaviour
    {
        var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero)!;
        Components.Add(component);
        return component;
    }

    /// <summary>Advances unscaled time, then runs Update on every enabled component.</summary>
    public static void RunFrame(float seconds)
    {
        Time.unscaledTime += seconds;
        foreach (var component in Components.Where(component => component.enabled).ToList())
            component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
    }

    internal static void Reset()
    {
        Components.Clear();
        Time.unscaledTime = 0f;
    }
}
