using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace TargetPortal;

// The teleport: entering a portal opens the large map with a pin on each known portal, and a click
// near one of them takes the player there and links the two portals.
public static class Map
{
  public static bool Teleporting;
  private static readonly List<Minimap.PinData> pins = new List<Minimap.PinData>();

  public static void CancelTeleport()
  {
    Teleporting = false;
    foreach (Minimap.PinData pin in pins)
      Minimap.instance.RemovePin(pin);
    pins.Clear();
  }

  [HarmonyPatch(typeof(TeleportWorld), "OnTriggerEnter")]
  private static class Enter
  {
    // Replaces the game's own teleport for the local player. Any other collider is left to the game.
    private static bool Prefix(Collider collider)
    {
      Player player = collider.GetComponent<Player>();
      if (player == null || player != Player.m_localPlayer)
        return true;
      Teleporting = true;
      ZDO source = LastUsedPortals.FindSource(player.transform.position);
      ZDO target = source == null ? null : LastUsedPortals.GetTarget(source);
      // Opens at the last portal travelled to from here, so the usual pick is one click away.
      Minimap.instance.ShowPointOnMap(target?.GetPosition() ?? player.transform.position);
      Minimap.instance.m_dragView = true;
      foreach (ZDO portal in TargetPortal.knownPortals)
        pins.Add(Minimap.instance.AddPin(portal.GetPosition(), portal.GetString("tag")));
      return false;
    }
  }

  [HarmonyPatch(typeof(Minimap), "OnMapLeftClick")]
  private static class Click
  {
    private static bool Prefix(Vector3 point)
    {
      if (!Teleporting)
        return true;
      ZDO target = LastUsedPortals.FindSource(point);
      // A click away from every portal does nothing, and the teleport stays in progress.
      if (target == null)
        return false;
      Player player = Player.m_localPlayer;
      LastUsedPortals.Record(player.transform.position, target);
      LastUsedPortals.ApplyLinks();
      Minimap.instance.m_dragView = false;
      Minimap.instance.SetMapMode(Minimap.MapMode.Small);
      CancelTeleport();
      // Lands just outside the target's trigger, so arriving does not start another teleport.
      player.TeleportTo(target.GetPosition() + new Vector3(0f, 0f, 3f));
      return false;
    }
  }
}
