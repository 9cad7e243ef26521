using BepInEx;
using HarmonyLib;

// The theme, Map and the plug-in are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TargetPortal;

// The loader's and the game's part: a fresh config folder, an empty world, the map, the local
// player and the plug-in started as BepInEx starts it.
internal static class World
{
  public static TargetPortal Plugin;
  public static Collider PlayerCollider;

  public static void Start(string sharedTheme = null)
  {
    // Each start applies the patches again, so the last start's are taken off first.
    new Harmony("tests").UnpatchAll();
    Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
    if (sharedTheme != null)
      File.WriteAllText(Path.Combine(Paths.ConfigPath, "selsavik.theme.ini"), sharedTheme);
    ZDOMan.instance.m_objects.Clear();
    Map.CancelTeleport();
    new GameObject().AddComponent<Minimap>();
    var body = new GameObject();
    Player.m_localPlayer = body.AddComponent<Player>();
    PlayerCollider = body.AddComponent<Collider>();
    Plugin = new GameObject().AddComponent<TargetPortal>();
    // GetTarget keeps what it read for 0.5 s; waiting that out keeps one test's links from the next.
    Thread.Sleep(600);
  }

  public static void Frame() => Plugin.gameObject.SendMessage("Update");

  public static (ZDO, GameObject) Portal(string tag, float x)
  {
    var zdo = new ZDO("portal_wood", new Vector3(x, 0f, 0f));
    zdo.Set("tag", tag);
    ZDOMan.instance.m_objects.Add(zdo);
    var portal = new GameObject();
    portal.transform.position = zdo.GetPosition();
    portal.AddComponent<TeleportWorld>();
    return (zdo, portal);
  }

  public static void Enter(GameObject portal)
  {
    Player.m_localPlayer.transform.position = portal.transform.position;
    portal.SendMessage("OnTriggerEnter", PlayerCollider);
  }

  public static string Id(ZDO zdo) => zdo.GetPosition().ToString();
}
