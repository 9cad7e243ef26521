using UnityEngine;

namespace TargetPortal;

// A teleport in progress is cancelled when the player walks off the portal.
public class CloseMap : MonoBehaviour
{
  private void OnTriggerExit(Collider other)
  {
    // Only the local player leaving counts, and only while a teleport is in progress.
    if (!Map.Teleporting || other.GetComponent<Player>() != Player.m_localPlayer)
      return;
    Minimap.instance.m_dragView = false;
    Minimap.instance.SetMapMode(Minimap.MapMode.Small);
    Map.CancelTeleport();
  }
}
