// Stand-in for the Unity engine, which can't be had here: only the members that the plug-in calls.
// The colour math is real; GameObject does the engine's part of starting components and sending
// them messages.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector2
{
  public float x, y;
  public Vector2(float x, float y) { this.x = x; this.y = y; }
}

public struct Vector3
{
  public float x, y, z;
  public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
  public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
  public static float Distance(Vector3 a, Vector3 b) =>
    MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
  public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Color
{
  public float r, g, b, a;
  public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
  public static Color white => new Color(1f, 1f, 1f);
  public static Color black => new Color(0f, 0f, 0f);
  public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);

  public static void RGBToHSV(Color c, out float h, out float s, out float v)
  {
    v = Mathf.Max(c.r, c.g, c.b);
    float range = v - Math.Min(c.r, Math.Min(c.g, c.b));
    s = v > 0f ? range / v : 0f;
    if (range == 0f)
      h = 0f;
    else if (v == c.r)
      h = ((c.g - c.b) / range + 6f) % 6f / 6f;
    else if (v == c.g)
      h = ((c.b - c.r) / range + 2f) / 6f;
    else
      h = ((c.r - c.g) / range + 4f) / 6f;
  }

  public static Color HSVToRGB(float h, float s, float v)
  {
    float k(float n) => (n + h * 6f) % 6f;
    float f(float n) => v - v * s * Mathf.Clamp01(Math.Min(k(n), 4f - k(n)));
    return new Color(f(5f), f(3f), f(1f));
  }
}

public static class ColorUtility
{
  public static string ToHtmlStringRGB(Color c) =>
    string.Concat(new[] { c.r, c.g, c.b }.Select(x => ((int)Math.Round(Mathf.Clamp01(x) * 255f)).ToString("X2")));
}

public static class Mathf
{
  public static float Max(params float[] values) => values.Max();
  public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
  public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
  public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
  public static float Round(float value) => MathF.Round(value);
}

public static class Time
{
  private static readonly Stopwatch clock = Stopwatch.StartNew();
  public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
  /// <summary>
  /// This stub reads the running clock on every call, unlike Unity, where unscaledTime stays fixed
  /// for the whole frame. Here it keeps advancing while one frame's code runs.
  /// </summary>
  public static float unscaledTime => realtimeSinceStartup;
}

public static class Debug
{
  public static void Log(object message) => Console.WriteLine(message);
  public static void LogWarning(object message) => Console.Error.WriteLine(message);
}

public class Transform
{
  public Vector3 position;
}

public class RectTransform : Transform { }

public class GameObject
{
  public readonly Transform transform = new Transform();
  private readonly List<Component> components = new List<Component>();

  public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

  public T AddComponent<T>() where T : Component, new()
  {
    var component = new T { gameObject = this };
    components.Add(component);
    Call(component, "Awake", null);
    return component;
  }

  public void SendMessage(string methodName, object value = null)
  {
    foreach (Component component in components.ToList())
      Call(component, methodName, value);
  }

  private static void Call(Component component, string methodName, object value)
  {
    MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    // A message that no component has a method for is dropped silently here, while Unity's
    // SendMessage logs an error by default.
    method?.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
  }
}

public class Component
{
  public GameObject gameObject { get; internal set; }
  public Transform transform => gameObject.transform;
  public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }

public class Collider : Component { }
