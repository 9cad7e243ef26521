/*
 * Tests SelsavikTheme on its own, each test with a fresh temp folder holding the shared
 * selsavik.theme.ini and Init told to use the shared file. The tests cover defaults and clamping
 * on load, reloading after outside edits, Hold, Mutate's save and rebuild flags, preset wrapping
 * and hex parsing.
 */
using BepInEx;

namespace TargetPortal;

public class ThemeTests
{
  private static string File(string content = null)
  {
    string path = Path.Combine(Paths.ConfigPath, "selsavik.theme.ini");
    // With no content, the path is only returned, so a test can read back what the theme saved.
    if (content != null)
      System.IO.File.WriteAllText(path, content);
    return path;
  }

  // A fresh folder, the theme started in it, and any rebuild an earlier test left pending let out.
  private static void Fresh(string content = null)
  {
    SelsavikTheme.Hold = false;
    Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
    File(content);
    SelsavikTheme.Init("Test", () => true);
    // Waits past the 0.25 s poll, then ticks until Tick reports no rebuild pending.
    Thread.Sleep(300);
    while (SelsavikTheme.Tick()) { }
  }

  [Fact]
  public void InitReadsTheFileClamped()
  {
    Fresh();
    // The values with no file present.
    Assert.Equal(("FFB83B", "050403", 0.96f, 0.576f, 1), (SelsavikTheme.AccentHex, SelsavikTheme.PanelHex, SelsavikTheme.Opacity, SelsavikTheme.Scale, SelsavikTheme.Align));

    // The lower-case accent is upper-cased, the white panel is held to 666666, and 0.456 rounds to
    // 0.46. Align stays 1, and "Scale 0.5" has no '=' and changes nothing.
    Fresh("Accent=6ec6ff\nPanel=FFFFFF\nOpacity=0.456\nAlign=1.9\nScale 0.5");
    Assert.Equal(("6EC6FF", "666666", 0.46f, 0.576f, 1), (SelsavikTheme.AccentHex, SelsavikTheme.PanelHex, SelsavikTheme.Opacity, SelsavikTheme.Scale, SelsavikTheme.Align));

    // Both values are rejected and the defaults kept.
    Fresh("Accent=101010\nPanel=12345");
    Assert.Equal(("FFB83B", "050403"), (SelsavikTheme.AccentHex, SelsavikTheme.PanelHex));
  }

  [Fact]
  public void OutsideEditsReloadAndHoldDelaysTheRebuild()
  {
    Fresh();
    File("Accent=4FD18B");
    // The edit is not seen until the 0.25 s poll comes round.
    Assert.False(SelsavikTheme.Tick());
    Thread.Sleep(300);
    Assert.True(SelsavikTheme.Tick());
    Assert.Equal("4FD18B", SelsavikTheme.AccentHex);

    SelsavikTheme.Hold = true;
    File("Scale=0.7");
    Thread.Sleep(300);
    Assert.False(SelsavikTheme.Tick());
    // Scale reloads under Hold, but LayoutScale keeps its old value until the rebuild runs.
    Assert.Equal((0.7f, 0.576f), (SelsavikTheme.Scale, SelsavikTheme.LayoutScale));
    SelsavikTheme.Hold = false;
    Assert.True(SelsavikTheme.Tick());
    Assert.Equal(0.7f, SelsavikTheme.LayoutScale);
  }

  [Fact]
  public void MutateSavesAndRebuildsUnlessToldToWait()
  {
    Fresh();
    SelsavikTheme.Mutate(() => SelsavikTheme.Opacity = 0.5f);
    Assert.Contains("Opacity=0.5", System.IO.File.ReadAllText(File()));
    // Rebuilds are spaced 0.08 s apart.
    Thread.Sleep(100);
    Assert.True(SelsavikTheme.Tick());

    // Changes the value only; nothing is written and no rebuild is queued.
    SelsavikTheme.Mutate(() => SelsavikTheme.Opacity = 0.3f, save: false, rebuild: false);
    Thread.Sleep(300);
    Assert.False(SelsavikTheme.Tick());
    Assert.Contains("Opacity=0.5", System.IO.File.ReadAllText(File()));
    SelsavikTheme.SaveNow();
    Assert.Contains("Opacity=0.3", System.IO.File.ReadAllText(File()));
    // SaveNow also leaves a rebuild pending.
    Assert.True(SelsavikTheme.Tick());
  }

  [Fact]
  public void PresetsWrapAndHexIsNormalised()
  {
    Fresh();
    SelsavikTheme.ApplyPreset(-1);
    // The index wraps: -1 gives 5 and 6 gives 0, so there are six presets.
    Assert.Equal(5, SelsavikTheme.PresetIndex());
    SelsavikTheme.ApplyPreset(6);
    Assert.Equal(0, SelsavikTheme.PresetIndex());

    // A leading '#', lower case and surrounding spaces are accepted, while five digits are not.
    Assert.True(SelsavikTheme.TryHex("#ffb83b ", out string hex));
    Assert.Equal("FFB83B", hex);
    Assert.False(SelsavikTheme.TryHex("FFB83", out _));
  }
}
