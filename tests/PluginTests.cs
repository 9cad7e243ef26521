/*
 * Runs the plug-in through World's start, frames and portal helpers, a fresh world in each test.
 * The tests check that the theme follows the shared or own file, that stored links reach the
 * portals, and that entering and clicking teleports and links. They also check that walking off or
 * clicking away behaves as expected, and which portal a point belongs to.
 */
using BepInEx;

namespace TargetPortal;

public class PluginTests
{
  /// <summary>
  /// The character's custom-data key under which the last-used pairs are kept.
  /// </summary>
  private const string Key = "TargetPortal LastUsed";

  [Fact]
  public void StartJoinsThemePortalsAndStoredLinks()
  {
    World.Start("Accent=6EC6FF");
    Assert.Equal("6EC6FF", SelsavikTheme.AccentHex);

    File.WriteAllText(Path.Combine(Paths.ConfigPath, "selsavik.TargetPortal.theme.ini"), "Accent=FF5A5A");
    // A second Bind returns the same entry, so this switches the Shared lambda to the mod's own
    // file.
    World.Plugin.Config.Bind("Theme", "Shared", true, "").Value = false;
    // Start waited past the 0.25 s poll, so this first frame reads the mod's own file.
    World.Frame();
    Assert.Equal("FF5A5A", SelsavikTheme.AccentHex);

    var (a, portal) = World.Portal("A", 0f);
    var (b, _) = World.Portal("B", 50f);
    // A non-portal object, which the refresh must leave out of knownPortals.
    ZDOMan.instance.m_objects.Add(new ZDO("rock", new Vector3(9f, 0f, 0f)));
    Assert.NotNull(portal.GetComponent<CloseMap>());
    // Pairs stored as "source>target", with each id being World.Id's position text.
    Player.m_localPlayer.m_customData[Key] = World.Id(a) + ">" + World.Id(b);
    // The frame above refreshed and set the next refresh 1 s later, so this waits that out before
    // the links are applied.
    Thread.Sleep(1000);
    World.Frame();
    Assert.Equal(new[] { a, b }, TargetPortal.knownPortals);
    Assert.Equal(b.m_uid, a.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));
  }

  [Fact]
  public void ClickingBesidePortalTeleportsAndLinksBothWays()
  {
    World.Start();
    var (a, portalA) = World.Portal("A", 0f);
    var (b, portalB) = World.Portal("B", 50f);
    World.Frame();

    World.Enter(portalA);
    Assert.True(Map.Teleporting);
    Assert.Equal(Minimap.MapMode.Large, Minimap.instance.m_mode);
    // With no stored link from A, the map centres on the player, who stands on A.
    Assert.Equal(a.GetPosition(), Minimap.instance.m_mapCenter);
    Assert.Equal(new[] { "A", "B" }, Minimap.instance.m_pins.Select(p => p.m_name));

    // The click is about 2.24 from B, since the square root of 2² + 1² is about 2.24, which is
    // near enough to pick B.
    Minimap.instance.OnMapLeftClick(new Vector3(52f, 0f, 1f));
    Assert.Equal(50f, Player.m_localPlayer.transform.position.x);
    Assert.True(Vector3.Distance(b.GetPosition(), Player.m_localPlayer.transform.position) > 1f);
    // One click records both directions, A to B and then B to A.
    Assert.Equal(World.Id(a) + ">" + World.Id(b) + "|" + World.Id(b) + ">" + World.Id(a), Player.m_localPlayer.m_customData[Key]);
    Assert.Equal(b.m_uid, a.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));
    Assert.Equal(a.m_uid, b.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));
    Assert.Equal(Minimap.MapMode.Small, Minimap.instance.m_mode);
    Assert.Empty(Minimap.instance.m_pins);
    Assert.False(Map.Teleporting);

    Thread.Sleep(600);
    World.Enter(portalB);
    // B now opens on A, its last target.
    Assert.Equal(a.GetPosition(), Minimap.instance.m_mapCenter);
  }

  [Fact]
  public void WalkingOffCancelsOnlyForThePlayer()
  {
    World.Start();
    var (_, portal) = World.Portal("A", 0f);
    World.Frame();
    World.Enter(portal);

    // A collider without a Player leaves the teleport running.
    portal.SendMessage("OnTriggerExit", new GameObject().AddComponent<Collider>());
    Assert.True(Map.Teleporting);
    Assert.Equal(Minimap.MapMode.Large, Minimap.instance.m_mode);

    portal.SendMessage("OnTriggerExit", World.PlayerCollider);
    Assert.False(Map.Teleporting);
    Assert.False(Minimap.instance.m_dragView);
    Assert.Equal(Minimap.MapMode.Small, Minimap.instance.m_mode);
    Assert.Empty(Minimap.instance.m_pins);
  }

  [Fact]
  public void ClickAwayFromEveryPortalKeepsTheTeleport()
  {
    World.Start();
    var (_, portal) = World.Portal("A", 0f);
    World.Portal("B", 50f);
    World.Frame();
    World.Enter(portal);

    // This point is 25 from both portals, too far from either.
    Minimap.instance.OnMapLeftClick(new Vector3(25f, 0f, 0f));
    Assert.True(Map.Teleporting);
    Assert.Equal(0f, Player.m_localPlayer.transform.position.x);
    Assert.Equal(2, Minimap.instance.m_pins.Count);
  }

  [Fact]
  public void StoredPairsAndNearestPortalRules()
  {
    World.Start();
    var (a, _) = World.Portal("A", 0f);
    var (b, _) = World.Portal("B", 4f);
    var (c, _) = World.Portal("C", 50f);
    // The first entry holds three ids; the test shows it leaves A unlinked, while C>A still
    // applies.
    Player.m_localPlayer.m_customData[Key] = $"{World.Id(a)}>{World.Id(b)}>{World.Id(c)}|{World.Id(c)}>{World.Id(a)}";
    World.Frame();
    Assert.Equal(default, a.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));
    Assert.Equal(a.m_uid, c.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));

    // The point is 3 from A and 1 from B, and the nearer portal wins.
    Assert.Same(b, LastUsedPortals.FindSource(new Vector3(3f, 0f, 0f)));
    // The point is 6.5 from C, which is beyond reach.
    Assert.Null(LastUsedPortals.FindSource(new Vector3(56.5f, 0f, 0f)));
  }
}
