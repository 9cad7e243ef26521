using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace TargetPortal;

// The plug-in: starts the theme, keeps the list of the world's portals and joins the game through
// Harmony.
[BepInPlugin("TargetPortal", "TargetPortal", "1.0.0")]
public class TargetPortal : BaseUnityPlugin
{
  private const string PortalPrefab = "portal_wood";

  /// The portal ZDOs of the world.
  public static List<ZDO> knownPortals = new List<ZDO>();

  private float nextRefresh;

  private void Awake()
  {
    ConfigEntry<bool> shared = Config.Bind("Theme", "Shared", true, "One theme file for every mod, or one of this mod's own.");
    SelsavikTheme.Init("TargetPortal", () => shared.Value);
    new Harmony("TargetPortal").PatchAll();
  }

  private void Update()
  {
    // This mod draws no themed panel, so a rebuild has nothing to redraw.
    SelsavikTheme.Tick();
    if (Time.unscaledTime < nextRefresh)
      return;
    nextRefresh = Time.unscaledTime + 1f;
    knownPortals = ZDOMan.instance.m_objects.Where(z => z.m_prefab == PortalPrefab).ToList();
    // The links stored with the character point the portal network at them again.
    LastUsedPortals.ApplyLinks();
  }

  // Every portal gets a CloseMap, so that walking off it cancels a teleport in progress.
  [HarmonyPatch(typeof(TeleportWorld), "Awake")]
  private static class AddCloseMap
  {
    private static void Postfix(TeleportWorld __instance) => __instance.gameObject.AddComponent<CloseMap>();
  }
}
