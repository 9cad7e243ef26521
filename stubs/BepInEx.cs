// Stand-in for BepInEx, the loader that starts the plug-in inside the game: the plug-in's base
// class, its attribute, the config folder and settings kept for the session.
using System;
using System.Collections.Generic;

namespace BepInEx
{
  public static class Paths
  {
    // Set by whoever loads the plug-in.
    public static string ConfigPath = "";
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class BepInPlugin : Attribute
  {
    public BepInPlugin(string GUID, string Name, string Version) { }
  }

  public class BaseUnityPlugin : UnityEngine.MonoBehaviour
  {
    public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
  }
}

namespace BepInEx.Configuration
{
  public class ConfigFile
  {
    private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

    // Binding the same key again gives the same entry, so a change made through one is seen by all.
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
      if (!entries.TryGetValue(section + "." + key, out object entry))
        entries[section + "." + key] = entry = new ConfigEntry<T> { Value = defaultValue };
      return (ConfigEntry<T>)entry;
    }
  }

  public class ConfigEntry<T>
  {
    public T Value { get; set; }
  }
}
