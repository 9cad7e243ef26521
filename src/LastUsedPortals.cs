/*
 * Records which portal the player went through and where it led, keeping each link both ways as
 * "position>position" pairs joined by "|" in the local player's custom data. Record adds a link,
 * ApplyLinks rewrites portal connections in the world to match the saved links, and GetTarget
 * answers lookups from a copy that is reloaded at most every half second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TargetPortal;

// Remembers which portals the player travels between and points the network
// at that link again. Keyed by the portals' positions. Stored per character.
public static class LastUsedPortals
{
  private const string Key = "TargetPortal LastUsed";
  private static Dictionary<string, string> cache;
  private static float cacheTime = -10f;
  private static Dictionary<string, ZDO> byPosition = new Dictionary<string, ZDO>();

  private static string Id(ZDO zdo) => zdo.GetPosition().ToString();

  private static Dictionary<string, string> Load()
  {
    var links = new Dictionary<string, string>();
    if (Player.m_localPlayer != null && Player.m_localPlayer.m_customData.TryGetValue(Key, out string data))
      foreach (string pair in data.Split('|'))
      {
        // An entry that '>' does not split into exactly two parts is skipped, so an empty string
        // yields no links.
        string[] ends = pair.Split('>');
        if (ends.Length == 2)
          links[ends[0]] = ends[1];
      }
    return links;
  }

  /// <summary>
  /// Picks the closest known portal less than 6 units from the position, or null if there is none.
  /// </summary>
  public static ZDO FindSource(Vector3 position) =>
    TargetPortal.knownPortals
      .Where(z => Vector3.Distance(z.GetPosition(), position) < 6f)
      .OrderBy(z => Vector3.Distance(z.GetPosition(), position))
      .FirstOrDefault();

  public static void Record(Vector3 sourcePosition, ZDO destination)
  {
    ZDO source = FindSource(sourcePosition);
    if (source == null || Player.m_localPlayer == null)
      return;
    Debug.Log($"TargetPortal: last used {source.GetString("tag")} -> {destination.GetString("tag")}, picture available: {!string.IsNullOrEmpty(destination.GetString("pv_id"))}");

    var links = Load();
    // Both directions are stored so the link resolves from either end.
    links[Id(source)] = Id(destination);
    links[Id(destination)] = Id(source);
    Player.m_localPlayer.m_customData[Key] = string.Join("|", links.Select(p => p.Key + ">" + p.Value));
  }

  public static void ApplyLinks()
  {
    if (Player.m_localPlayer == null)
      return;
    var links = Load();
    if (links.Count == 0)
      return;
    // Portals whose positions print the same share one id, and only the first of each group is
    // used as a target.
    var byPosition = TargetPortal.knownPortals.GroupBy(Id).ToDictionary(g => g.Key, g => g.First());
    foreach (ZDO zdo in TargetPortal.knownPortals)
    {
      if (!links.TryGetValue(Id(zdo), out string destination) || !byPosition.TryGetValue(destination, out ZDO target))
        continue;
      // Writes only when the current connection differs from the saved target.
      if (zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal) != target.m_uid)
        zdo.SetConnection(ZDOExtraData.ConnectionType.Portal, target.m_uid);
    }
  }

  public static ZDO GetTarget(ZDO source)
  {
    if (Player.m_localPlayer == null)
      return null;
    // cacheTime starts at -10, so the first call always reloads.
    if (cache == null || Time.realtimeSinceStartup - cacheTime > 0.5f)
    {
      cache = Load();
      byPosition = TargetPortal.knownPortals.GroupBy(Id).ToDictionary(g => g.Key, g => g.First());
      cacheTime = Time.realtimeSinceStartup;
    }
    return cache.TryGetValue(Id(source), out string destination) && byPosition.TryGetValue(destination, out ZDO target) ? target : null;
  }
}
