// Stand-in for the game, which can't be had here: the local player, the map, the world's objects
// (ZDOs) and their store, and the portal component, with only the members that the plug-in calls.
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
  public static Player m_localPlayer;
  // Saved with the character.
  public Dictionary<string, string> m_customData = new Dictionary<string, string>();

  public void TeleportTo(Vector3 position) => transform.position = position;
}

public class Minimap : MonoBehaviour
{
  public enum MapMode { Small, Large }

  public class PinData
  {
    public string m_name;
  }

  public static Minimap instance;
  public MapMode m_mode = MapMode.Small;
  public bool m_dragView;
  // The world point that the large map is centred on.
  public Vector3 m_mapCenter;
  public readonly List<PinData> m_pins = new List<PinData>();

  private void Awake() => instance = this;

  public void SetMapMode(MapMode mode) => m_mode = mode;

  public void ShowPointOnMap(Vector3 point)
  {
    SetMapMode(MapMode.Large);
    m_mapCenter = point;
  }

  // Where a pin is drawn is the game's drawing, which is not rebuilt.
  public PinData AddPin(Vector3 pos, string name)
  {
    var pin = new PinData { m_name = name };
    m_pins.Add(pin);
    return pin;
  }

  public void RemovePin(PinData pin) => m_pins.Remove(pin);

  // A left click on the map at a world point. The game's own handling of it is not rebuilt.
  public void OnMapLeftClick(Vector3 point) { }
}

public readonly record struct ZDOID(uint id);

public static class ZDOExtraData
{
  public enum ConnectionType { Portal }
}

public class ZDO
{
  private static uint lastId;
  public readonly ZDOID m_uid = new ZDOID(++lastId);
  public readonly string m_prefab;
  private readonly Vector3 position;
  private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
  private readonly Dictionary<ZDOExtraData.ConnectionType, ZDOID> connections = new Dictionary<ZDOExtraData.ConnectionType, ZDOID>();

  public ZDO(string prefab, Vector3 position)
  {
    m_prefab = prefab;
    this.position = position;
  }

  public Vector3 GetPosition() => position;
  public string GetString(string name) => strings.GetValueOrDefault(name, "");
  public void Set(string name, string value) => strings[name] = value;
  public ZDOID GetConnectionZDOID(ZDOExtraData.ConnectionType type) => connections.GetValueOrDefault(type);
  public void SetConnection(ZDOExtraData.ConnectionType type, ZDOID target) => connections[type] = target;
}

// The store of the world's ZDOs.
public class ZDOMan
{
  public static ZDOMan instance = new ZDOMan();
  public readonly List<ZDO> m_objects = new List<ZDO>();
}

// The portal component, on the portal's object. Its trigger is what the player walks into.
public class TeleportWorld : MonoBehaviour
{
  private void Awake() { }

  // The game's own teleport through the portal's connection is not rebuilt.
  private void OnTriggerEnter(Collider collider) { }
}
