// Stand-in for the Unity engine: the frame loop, time, random numbers, logging and keyboard input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class EngineLoop
{
    public static float FrameTime = 0.5f;
    internal static readonly List<(Object obj, float due)> s_Pending = new();

    // One frame: pending Starts, Updates, deferred Destroys, input reset, then time advances.
    public static void Frame()
    {
        var live = Object.s_All.OfType<MonoBehaviour>().Where(b => Object.Alive(b) && b.m_GameObject is not null).ToArray();
        foreach (var b in live)
            if (Object.Alive(b) && b.m_Awoken && !b.m_Started && b.isActiveAndEnabled) { b.m_Started = true; b.Call("Start"); }
        foreach (var b in live)
            if (Object.Alive(b) && b.m_Started && b.isActiveAndEnabled) b.Call("Update");

        float now = Time.time + 1e-4f;
        for (int pass = 0; pass < 1000; pass++)
        {
            var due = s_Pending.FindAll(p => p.due <= now);
            if (due.Count == 0) break;
            s_Pending.RemoveAll(p => p.due <= now);
            foreach (var p in due) Object.DestroyNow(p.obj);
        }
        Object.s_All.RemoveAll(o => o.m_Destroyed);
        Input.EndFrame();
        Time.Advance(FrameTime);
    }

    // Leaves the scene: every root object not kept by DontDestroyOnLoad is destroyed at once, and held keys are let go.
    public static void UnloadScene()
    {
        s_Pending.Clear();
        foreach (var g in Object.s_All.OfType<GameObject>().Where(g => Object.Alive(g) && g.transform.m_Parent is null && !g.m_DontDestroy).ToList())
            Object.DestroyNow(g);
        Object.s_All.RemoveAll(o => o.m_Destroyed);
        Input.Reset();
    }
}

public static class Time
{
    public static float time { get; private set; }
    /// <summary>
    /// With no timeScale in this stub, unscaled time always equals scaled time.
    /// </summary>
    public static float unscaledTime => time;
    public static float deltaTime => EngineLoop.FrameTime;
    public static int frameCount { get; private set; }
    internal static void Advance(float seconds) { time += seconds; frameCount++; }
}

public static class Random
{
    static System.Random s_Random = new(12345);
    public static void InitState(int seed) => s_Random = new System.Random(seed);
    /// <summary>
    /// NextDouble never returns 1, while Unity's Random.value and float Range can return their
    /// upper bound.
    /// </summary>
    public static float value => (float)s_Random.NextDouble();
    public static float Range(float min, float max) => min + value * (max - min);
    public static int Range(int min, int max) => max <= min ? min : s_Random.Next(min, max);
}

public static class Debug
{
    public static Action<string> LogHandler = System.Console.WriteLine;
    public static void Log(object message) => Write("Info", message);
    public static void LogWarning(object message) => Write("Warning", message);
    public static void LogError(object message) => Write("Error", message);
    public static void LogException(Exception exception) => Write("Error", exception);
    static void Write(string level, object message) => LogHandler?.Invoke($"[{level}] {message}");
}

public static class Input
{
    static readonly HashSet<KeyCode> s_Held = new(), s_Once = new(), s_Down = new(), s_Up = new();
    static float s_Scroll;

    public static bool GetKey(KeyCode key) => s_Held.Contains(key) || s_Once.Contains(key);
    public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
    public static Vector2 mouseScrollDelta => new(0f, s_Scroll);

    // For the host program: simulated input for the coming frame.
    public static void Press(KeyCode key) { s_Down.Add(key); s_Once.Add(key); }
    public static void Hold(KeyCode key) { s_Down.Add(key); s_Held.Add(key); }
    public static void Release(KeyCode key) { s_Up.Add(key); s_Held.Remove(key); s_Once.Remove(key); }
    public static void Scroll(float delta) => s_Scroll += delta;

    internal static void EndFrame() { s_Once.Clear(); s_Down.Clear(); s_Up.Clear(); s_Scroll = 0f; }
    internal static void Reset() { EndFrame(); s_Held.Clear(); }
}

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    BackQuote = 96,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Delete = 127,
    Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
    KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
    UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
    F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
}
