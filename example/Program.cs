/*
 * Reads commands one a line from standard input until it ends, echoes each after "> ", acts on its
 * first word, and then always runs one plug-in frame and prints the player's position, the map
 * mode, the pins, each known portal's link and the theme values. Portals made by "portal" join the
 * plug-in's list only at its refresh, which runs on the first frame and then at most once a
 * second. A "wait 1" may therefore be needed before "enter" shows a new portal's pin.
 */
using System.Globalization;
using BepInEx;
using TargetPortal;
using UnityEngine;

// Does the host's part, which BepInEx and the game do in play: loads the plug-in, makes the map and
// the local player, runs frames, and turns one command a line into what a player would do.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
// The first argument, or else the current folder, is where the theme files are read and written.
Paths.ConfigPath = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
// The stub's AddComponent runs the plug-in's Awake at once, which binds Shared, starts the theme
// and applies the patches.
var plugin = new GameObject().AddComponent<TargetPortal.TargetPortal>();
new GameObject().AddComponent<Minimap>();
var body = new GameObject();
Player.m_localPlayer = body.AddComponent<Player>();
// The collider sits on the player's own object, so the enter patch finds the local player through
// it.
var collider = body.AddComponent<Collider>();
var portals = new Dictionary<string, GameObject>();
// The portal last entered, for "leave"; until the first "enter" it is null and "leave" does
// nothing.
GameObject at = null;

string line;
while ((line = Console.ReadLine()) != null)
{
  // A missing argument makes w[i] throw, and nothing catches it, so the loop ends.
  string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
  float F(int i) => float.Parse(w[i]);
  // Any second word other than exactly "on", or none, counts as off.
  bool on = w.Length > 1 && w[1] == "on";
  Console.WriteLine("> " + line);
  switch (w.FirstOrDefault())
  {
    case "portal":
      // "portal TAG X Z": X and Z are the map's x and z, and y is 0.
      var zdo = new ZDO("portal_wood", new Vector3(F(2), 0f, F(3)));
      zdo.Set("tag", w[1]);
      ZDOMan.instance.m_objects.Add(zdo);
      portals[w[1]] = new GameObject();
      portals[w[1]].transform.position = zdo.GetPosition();
      portals[w[1]].AddComponent<TeleportWorld>();
      break;
    case "enter":
      at = portals[w[1]];
      // The player is put on the portal first, because the enter patch finds the source portal
      // from the player's position.
      body.transform.position = at.transform.position;
      at.SendMessage("OnTriggerEnter", collider);
      break;
    case "leave": at?.SendMessage("OnTriggerExit", collider); break;
    case "click": Minimap.instance.OnMapLeftClick(new Vector3(F(1), 0f, F(2))); break;
    case "wait":
      // Runs a frame every 20 ms for the given seconds, so the timed refresh and the theme's
      // polling happen as in play.
      for (float end = Time.unscaledTime + F(1); Time.unscaledTime < end; Thread.Sleep(20))
        plugin.gameObject.SendMessage("Update");
      break;
    case "preset": SelsavikTheme.ApplyPreset(int.Parse(w[1])); break;
    case "accent": SelsavikTheme.Mutate(() => SelsavikTheme.AccentHex = w[1], save: false); break;
    case "panel": SelsavikTheme.Mutate(() => SelsavikTheme.PanelHex = w[1], save: false); break;
    case "opacity": SelsavikTheme.Mutate(() => SelsavikTheme.Opacity = F(1), save: false); break;
    case "save": SelsavikTheme.SaveNow(); break;
    case "scale": SelsavikTheme.Mutate(() => SelsavikTheme.Scale = F(1)); break;
    case "hold": SelsavikTheme.Hold = on; break;
    case "align": SelsavikTheme.Mutate(() => { SelsavikTheme.Align = int.Parse(w[1]); SelsavikTheme.AlignY = int.Parse(w[2]); }); break;
    case "reset": SelsavikTheme.Reset(); break;
    // Binding the same key again returns the plug-in's own entry, so this changes what its Shared
    // lambda reads.
    case "shared": plugin.Config.Bind("Theme", "Shared", true, "").Value = on; break;
    default:
      Console.WriteLine("commands: portal TAG X Z, enter TAG, leave, click X Z, wait SECONDS, preset N, accent HEX, " +
        "panel HEX, opacity F, save, scale F, hold on|off, align X Y, reset, shared on|off");
      break;
  }
  plugin.gameObject.SendMessage("Update");
  var known = TargetPortal.TargetPortal.knownPortals;
  // A portal with no link has the default ZDOID. Stub ids start at 1, so it matches no portal and
  // shows "-".
  string Tag(ZDOID id) => known.FirstOrDefault(z => z.m_uid == id)?.GetString("tag") ?? "-";
  Console.WriteLine($"  player {body.transform.position}, map {Minimap.instance.m_mode}, teleporting {Map.Teleporting}, " +
    $"pins [{string.Join(" ", Minimap.instance.m_pins.Select(p => p.m_name))}]");
  Console.WriteLine("  links " + string.Join(" ", known.Select(z => z.GetString("tag") + ">" + Tag(z.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal)))));
  Console.WriteLine($"  theme accent {SelsavikTheme.AccentHex}, panel {SelsavikTheme.PanelHex}, opacity {SelsavikTheme.Opacity}, " +
    $"scale {SelsavikTheme.Scale}, layout {SelsavikTheme.LayoutScale}, preset {SelsavikTheme.PresetIndex()}, version {SelsavikTheme.Version}");
}
