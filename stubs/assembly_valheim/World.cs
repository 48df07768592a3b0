// Stand-in for the game's world and network layer (Valheim's assembly_valheim): the scene's prefab
// lists, the item database, network objects and their data (ZDO), the clock, world keys, terrain,
// translations and the start screen. The game's rules are not rebuilt: getters answer from what the
// host set on the object or in its ZDO.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public interface Hoverable
{
    string GetHoverName();
}

public class ZDO
{
    internal static readonly ZDO None = new ZDO();
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
    private int _prefab;

    public int GetPrefab() => _prefab;
    public void SetPrefab(int prefab) => _prefab = prefab;
    public void Set(int hash, object value) => _values[hash] = value;

    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);

    private T Get<T>(int hash, T defaultValue) =>
        _values.TryGetValue(hash, out var v) ? (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
}

// The keys of the values a ZDO holds.
public static class ZDOVars
{
    public static readonly int s_health = H("health"), s_maxHealth = H("max_health"), s_level = H("level"),
        s_tamed = H("tamed"), s_alert = H("alert"), s_aggravated = H("aggravated"), s_tameness = H("tameness"),
        s_hungry = H("hungry"), s_haveSaddle = H("HaveSaddle"), s_tamedName = H("TamedName"), s_pregnant = H("pregnant"),
        s_readyForProcreation = H("ready"), s_fuel = H("fuel"), s_picked = H("picked"), s_pickedTime = H("picked_time"),
        s_plantTime = H("plantTime"), s_bakeTimer = H("bakeTimer"), s_spawnAmount = H("SpawnAmount"), s_queued = H("queued"),
        s_item = H("item"), s_content = H("Content"), s_startTime = H("StartTime"), s_status = H("status"),
        s_creatorName = H("creatorName"), s_enabled = H("enabled"), s_ownerName = H("ownerName"), s_tag = H("tag"),
        s_fireLit = H("fireLit");

    private static int H(string name) => name.GetStableHashCode();
}

public class ZNetView : MonoBehaviour
{
    // Only a view in the world has data; a prefab, never awoken, has none.
    private ZDO m_zdo;

    private void Awake() { m_zdo = new ZDO(); }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
}

internal static class Net
{
    // The component's network data; an empty one where the object has no network view.
    internal static ZDO Zdo(this Component c) => c.GetComponent<ZNetView>()?.GetZDO() ?? ZDO.None;

    // Seconds of game time since the moment (in ticks) kept under the key; none kept means now.
    internal static double SecondsSince(this Component c, int key) =>
        ZNet.instance == null ? 0d : (ZNet.instance.GetTime() - new DateTime(c.Zdo().GetLong(key, ZNet.instance.GetTime().Ticks))).TotalSeconds;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public DateTime m_time = new DateTime(2026, 1, 1);

    private void Awake() { instance = this; }

    public DateTime GetTime() => m_time;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { instance = this; }

    public GameObject GetPrefab(int hash) =>
        m_prefabs.Concat(m_nonNetViewPrefabs).FirstOrDefault(p => p != null && p.name.GetStableHashCode() == hash);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other) => m_items.AddRange(other.m_items.Where(i => !m_items.Contains(i)));

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i != null && i.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i != null && i.name.GetStableHashCode() == hash);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(s => s != null && s.name.GetStableHashCode() == nameHash);
}

public class StatusEffect : UnityEngine.Object
{
    public Sprite m_icon;
}

public class FejdStartup : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { }
}

public enum GlobalKeys { PassiveMobs }

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    private void Awake() { instance = this; }

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

public class Heightmap : MonoBehaviour
{
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }

    public Biome m_biome = Biome.Meadows;
    public float m_width = 64f;

    // The biome of the heightmap whose square holds the point.
    public static Biome FindBiome(Vector3 point)
    {
        foreach (var h in Resources.FindObjectsOfTypeAll<Heightmap>())
        {
            var p = h.transform.position;
            if (Math.Abs(point.x - p.x) <= h.m_width / 2f && Math.Abs(point.z - p.z) <= h.m_width / 2f) return h.m_biome;
        }
        return Biome.None;
    }
}

public class Location : MonoBehaviour { }
public class LocationProxy : MonoBehaviour { }
public class DungeonGenerator : MonoBehaviour { }

public class Localization
{
    public static Localization instance { get; } = new Localization();
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string value) => m_translations[key] = value;

    // Each $token with a translation is replaced; an unknown one stays as it is.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);
}

public static class StringExtensionMethods
{
    // A hash that stays the same from run to run, unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            var hash = (int)2166136261;
            foreach (var c in str) hash = (hash ^ c) * 16777619;
            return hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        var name = gameObject.name;
        var clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}
