using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace TargetPortal;

/// Shared panel theme. One config file serves every mod when shared mode is
/// on, otherwise each mod has its own. Edits to the file apply live.
internal static class SelsavikTheme
{
  /// <summary>
  /// The three preset arrays are parallel by index and must stay the same length.
  /// </summary>
  public static readonly string[] PresetNames =
    { "Gold", "Ember", "Emerald", "Frost", "Crimson", "Amethyst" };
  static readonly string[] PresetAccent =
    { "FFB83B", "FF7A2E", "4FD18B", "6EC6FF", "FF5A5A", "B58CFF" };
  static readonly string[] PresetPanel =
    { "050403", "0A0403", "030805", "03060A", "0A0304", "06030A" };

  public const float DefaultScale = 0.576f;
  public const float DefaultOpacity = 0.96f;
  public const float PanelMaxBrightness = 0.4f;

  const float MinScale = DefaultScale * 0.6f;
  const float MaxScale = DefaultScale * 1.4f;

  /// <summary>
  /// Set these through Mutate, because the colours in use are only rebuilt from them in Clamp.
  /// </summary>
  public static string AccentHex = PresetAccent[0];
  public static string PanelHex = PresetPanel[0];
  public static float Opacity = DefaultOpacity;
  public static float Scale = DefaultScale;
  /// Panel position: 0 left, 1 middle, 2 right.
  public static int Align = 1;
  public static int AlignY = 1;
  static Color accent = Color.white;
  static Color panelBase = Color.black;
  static string modName = "";
  static Func<bool> useShared = () => true;
  static string loadedPath = "";
  static DateTime loadedStamp;
  static float nextCheck;
  static float nextApply;
  static bool unsaved;
  static bool rebuildOnCommit;
  static bool hold;
  static float heldScale;
  static bool pending;

  /// While held, a pending rebuild waits. Turning the hold ON captures the
  /// current scale.
  public static bool Hold
  {
    get => hold;
    set
    {
      if (value && !hold)
        heldScale = Scale;
      hold = value;
    }
  }

  /// The scale windows place themselves at.
  public static float LayoutScale => hold ? heldScale : Scale;

  /// Where the panel sits on screen.
  public static Vector2 LayoutAnchor => new Vector2(Align * 0.5f, 1f - AlignY * 0.5f);
  /// <summary>
  /// Align 0 anchors left with x offset +40, 2 anchors right with -40, and 1 centres with 0. AlignY
  /// 0 is the top edge with y offset -40.
  /// </summary>
  public static Vector2 LayoutPosition => new Vector2((1 - Align) * 40f, (AlignY - 1) * 40f);
  /// Bumps whenever a value changes.
  public static int Version { get; private set; }

  public static Color Accent => accent;
  public static Color Panel => Rgb(panelBase, Opacity);
  /// <summary>
  /// Multiplied bases can exceed 1, so Rgb clamps each channel. Alpha never drops below 0.85.
  /// </summary>
  public static Color Field => Rgb(panelBase * 5.7f, Mathf.Max(0.99f * Opacity, 0.85f));
  public static Color ButtonFill => Rgb(panelBase * 1.5f, Mathf.Max(0.92f * Opacity, 0.65f));
  public static Color ButtonHover => Rgb(accent * 0.3f, 0.94f);
  public static Color Border => Rgb(accent * 0.85f, 0.8f);
  public static Color Divider => Rgb(accent * 0.85f, 0.85f);
  public static Color Row => new Color(0f, 0f, 0f, 0.5f * Opacity);
  /// <summary>
  /// Opacity 0.96 gives alpha 0.384. At low opacity the scrim's alpha can win instead.
  /// </summary>
  public static Color ListBg => new Color(0f, 0f, 0f, Mathf.Max(PanelMaxBrightness * Opacity, ScrimAlpha));

  public static Color PanelSolid => Rgb(panelBase, 1f);

  /// The dim behind a window, stronger the more transparent the panel is.
  public static float ScrimAlpha => 0.55f * (1f - Mathf.Clamp01(Opacity / 0.6f));

  /// <summary>
  /// ScrimAlpha falls from 0.55 at Opacity 0 to 0 at Opacity 0.6 and above. Opacity 0.3 gives
  /// 0.275.
  /// </summary>
  public static Color Scrim => new Color(0f, 0f, 0f, ScrimAlpha);

  static Color Rgb(Color c, float a) =>
    new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), Mathf.Clamp01(a));

  // Resolved on every check, not fixed at Init: the setting can change
  // mid-session.
  static string CurrentPath => Path.Combine(BepInEx.Paths.ConfigPath,
    useShared() ? "selsavik.theme.ini" : "selsavik." + modName + ".theme.ini");

  public static void Init(string mod, Func<bool> shared)
  {
    modName = mod;
    useShared = shared;
    Load();
  }

  /// <summary>
  /// True means rebuild now. Rebuilds are spaced at least 0.08 s apart, and the file is polled
  /// every 0.25 s.
  /// </summary>
  public static bool Tick()
  {
    if (pending && !hold && Time.unscaledTime >= nextApply)
    {
      pending = false;
      nextApply = Time.unscaledTime + 0.08f;
      return true;
    }
    if (Time.unscaledTime < nextCheck)
      return false;

    nextCheck = Time.unscaledTime + 0.25f;
    string path = CurrentPath;
    // A missing file stamps MinValue, so deleting the file reloads the defaults.
    DateTime stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
    if (path != loadedPath || stamp != loadedStamp)
    {
      Load();
      // While held, the reload still happens but the rebuild waits for release.
      if (hold)
        pending = true;
      else
        return true;
    }
    return false;
  }

  /// Change the theme, clamp it and save. save: false leaves the write to
  /// SaveNow; rebuild: false leaves the rebuild to it too.
  public static void Mutate(Action change, bool save = true, bool rebuild = true)
  {
    change();
    // Clamp bumps Version on every call, even when nothing changed.
    Clamp();
    if (save)
      Save();
    else
      unsaved = true;
    if (rebuild)
      pending = true;
    else
      rebuildOnCommit = true;
  }

  /// Write out a change that ran without saving, and commit any rebuild that
  /// ran without applying.
  public static void SaveNow()
  {
    if (unsaved)
      Save();
    if (rebuildOnCommit)
    {
      rebuildOnCommit = false;
      pending = true;
    }
  }

  public static void ApplyPreset(int index)
  {
    // Wraps both ways: -1 selects the last preset, and 6 selects the first.
    index = ((index % PresetNames.Length) + PresetNames.Length) % PresetNames.Length;
    Mutate(() => { AccentHex = PresetAccent[index]; PanelHex = PresetPanel[index]; });
  }

  public static int PresetIndex()
  {
    for (int i = 0; i < PresetNames.Length; i++)
      if (string.Equals(AccentHex, PresetAccent[i], StringComparison.OrdinalIgnoreCase) &&
        string.Equals(PanelHex, PresetPanel[i], StringComparison.OrdinalIgnoreCase))
        return i;
    return -1;
  }

  public static void Reset() => Mutate(SetDefaults);

  public static bool TryHex(string text, out string hex)
  {
    // hex is set even when this returns false. "#ffb83b " becomes "FFB83B".
    hex = text.Trim().TrimStart('#').ToUpperInvariant();
    return hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);
  }

  /// Any panel brighter than PanelMaxBrightness is pulled back to it.
  static string LimitBrightness(string hex)
  {
    Color c = FromHex(hex);
    Color.RGBToHSV(c, out float h, out float s, out float v);
    // Keeps hue and saturation and lowers value to the cap, so FFFFFF becomes 666666.
    return v <= PanelMaxBrightness ? hex : ColorUtility.ToHtmlStringRGB(Color.HSVToRGB(h, s, PanelMaxBrightness));
  }

  static Color FromHex(string hex)
  {
    int n = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    return new Color(((n >> 16) & 0xFF) / 255f, ((n >> 8) & 0xFF) / 255f, (n & 0xFF) / 255f);
  }

  static void SetDefaults()
  {
    AccentHex = PresetAccent[0];
    PanelHex = PresetPanel[0];
    Opacity = DefaultOpacity;
    Scale = DefaultScale;
    Align = 1;
    AlignY = 1;
  }

  static void Clamp()
  {
    // The normalised text is written back through out.
    if (!TryHex(AccentHex, out AccentHex))
      AccentHex = PresetAccent[0];
    if (!TryHex(PanelHex, out PanelHex))
      PanelHex = PresetPanel[0];
    // Only runs after both hex checks, since FromHex throws on invalid text.
    PanelHex = LimitBrightness(PanelHex);
    Color a = FromHex(AccentHex);
    // A near-black accent falls back to Gold.
    if (Mathf.Max(a.r, a.g, a.b) < 0.35f)
      AccentHex = PresetAccent[0];
    // Rounded to two places to match the "0.##" that Save writes.
    Opacity = Mathf.Clamp(Mathf.Round(Opacity * 100f) / 100f, 0f, 1f);
    Scale = Mathf.Clamp(Scale, MinScale, MaxScale);
    Align = Mathf.Clamp(Align, 0, 2);
    AlignY = Mathf.Clamp(AlignY, 0, 2);
    accent = FromHex(AccentHex);
    panelBase = FromHex(PanelHex);
    Version++;
  }

  static void Load()
  {
    // Defaults come first, so keys absent from the file, or a missing file, leave defaults in
    // place.
    SetDefaults();
    string path = CurrentPath;
    loadedPath = path;
    try
    {
      if (File.Exists(path))
        foreach (string line in File.ReadAllLines(path))
        {
          int eq = line.IndexOf('=');
          // Lines with no '=' or starting with '=' are skipped, and unknown keys are ignored.
          if (eq <= 0)
            continue;
          string key = line.Substring(0, eq).Trim();
          string value = line.Substring(eq + 1).Trim();
          bool number = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f);
          switch (key)
          {
            case "Accent": AccentHex = value; break;
            case "Panel": PanelHex = value; break;
            case "Opacity": if (number) Opacity = f; break;
            case "Scale": if (number) Scale = f; break;
            // The cast truncates, so 1.9 becomes 1. Clamp then keeps it within 0 to 2.
            case "Align": if (number) Align = (int)f; break;
            case "AlignY": if (number) AlignY = (int)f; break;
          }
        }
      // If reading throws, the stamp keeps its old value, so a changed file is read again at the
      // next check.
      loadedStamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
    }
    catch (Exception e)
    {
      Debug.LogWarning("Selsavik theme: could not read " + path + ": " + e.Message);
    }
    // Runs even after a failed read, so bad values fall back.
    Clamp();
  }

  static void Save()
  {
    string path = CurrentPath;
    try
    {
      string content =
        "Accent=" + AccentHex + Environment.NewLine +
        "Panel=" + PanelHex + Environment.NewLine +
        "Opacity=" + Opacity.ToString("0.##", CultureInfo.InvariantCulture) + Environment.NewLine +
        "Scale=" + Scale.ToString("0.####", CultureInfo.InvariantCulture) + Environment.NewLine +
        "Align=" + Align + Environment.NewLine +
        "AlignY=" + AlignY + Environment.NewLine;
      File.WriteAllText(path, content);
      // Recording this write keeps Tick from reloading it as an outside edit.
      loadedPath = path;
      loadedStamp = File.GetLastWriteTimeUtc(path);
      // Cleared only on success, so SaveNow retries a failed write.
      unsaved = false;
    }
    catch (Exception e)
    {
      Debug.LogWarning("Selsavik theme: could not write " + path + ": " + e.Message);
    }
  }
}

internal static class SelsavikColorExtensions
{
  public static Color WithAlpha(this Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);
}

/// What a widget needs from the mod that draws it: its builders and the
/// colors it was painted with.
internal sealed class ThemeHost
{
  public Func<Transform, string, Color, bool, UnityEngine.UI.Image> Image;
  public Func<Transform, string, string, bool, float, Color, TMPro.TextAlignmentOptions, TMPro.TextMeshProUGUI> Text;
  public Func<Transform, string, Action, RectTransform> Button;
  public Func<Transform, Color, List<UnityEngine.UI.Image>> Border;
  public Func<UnityEngine.UI.Image, string, TMPro.TMP_InputField> Input;
  public Func<bool> GetSync;
  public Action<bool> SetSync;
  /// Where the host panel is right now.
  public Func<RectTransform> Anchor;
  /// Re-run a host's placement, if it has one.
  public Action ApplyLayout;
  /// Whether the host's screen is the one on screen right now.
  public Func<bool> HostOpen;
  public Color Cream;
  public Color Dim;
  /// The row width the control is placed into.
  public float Width;
  public bool HorizontalPosition;
  /// The section's own label.
  public string Title = "";
}
