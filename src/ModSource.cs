using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace Hugin;

/// <summary>
/// The mod behind a prefab. When Jötunn is there, its ModQuery gives the answer. Without it
/// we watch the registrations ourselves: the scene's and ObjectDB's lists are counted before
/// and after each mod's patch on their Awake, and the difference is that mod's. Asset bundles
/// a mod loads and the scripts on the thing itself are the fallbacks.
/// </summary>
internal static class ModSource {
  // UnknownMod is what the overlay says when something isn't vanilla but no mod's name goes with it.
  internal const string JotunnGuid = "com.jotunn.jotunn", Vanilla = "Valheim", UnknownMod = "a mod";

  /// <summary>
  /// Names from ZNetScene's two prefab lists as its Awake begins, before any mod's patch on it has
  /// run.
  /// </summary>
  private static readonly HashSet<string> VanillaPrefabs = new();
  /// <summary>
  /// First claim wins: a prefab a later patch re-adds keeps the mod that added it first.
  /// </summary>
  private static readonly Dictionary<string, string> AddedBy = new();
  /// <summary>
  /// Keys are lower-case file stems, because bundle asset names come back lower-cased; lookups
  /// lower-case the prefab to match.
  /// </summary>
  private static readonly Dictionary<string, string> BundleAsset = new();
  private static readonly Dictionary<string, string> Cache = new();
  private static Dictionary<Assembly, string> _plugins;
  private static int _pluginCount = -1;
  private static MethodInfo _jotunnGetPrefab;
  private static PropertyInfo _jotunnSourceMod;
  private static bool _snapshotTaken;
  /// <summary>
  /// A stack rather than one field, so a watched patch that runs while another is still running
  /// pops its own count, not the outer one's.
  /// </summary>
  private static readonly Stack<int> Counts = new();
  private static ZNetScene _scene;
  private static ObjectDB _objectDB;

  internal static bool HasJotunn => _jotunnGetPrefab != null;

  /// <summary>
  /// Jötunn is optional, so it is reached by reflection: one static call for the whole
  /// answer, which it already computed.
  /// </summary>
  internal static void Init() {
    try {
      var query = System.Type.GetType("Jotunn.Utils.ModQuery, Jotunn");
      if (query == null) return;
      // Enable is looked up by name and skipped when absent; GetPrefab below is what HasJotunn
      // depends on.
      query.GetMethod("Enable", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null);
      _jotunnGetPrefab = query.GetMethod("GetPrefab", BindingFlags.Public | BindingFlags.Static,
        null, new[] { typeof(string) }, null);
      _jotunnSourceMod = System.Type.GetType("Jotunn.Utils.IModPrefab, Jotunn")?.GetProperty("SourceMod");
      Plugin.Log.LogInfo("Jötunn found: using its ModQuery to name the mods things come from.");
    } catch (System.Exception ex) {
      // Any failure leaves HasJotunn false, so the snapshot and bundle paths take over.
      _jotunnGetPrefab = null;
      Plugin.Log.LogWarning($"Couldn't use Jötunn's ModQuery: {ex.Message}");
    }
  }

  // Answers, empty ones too, are cached once the vanilla snapshot has been taken.
  internal static string Of(string prefab, GameObject target) {
    if (string.IsNullOrEmpty(prefab)) return null;
    if (Cache.TryGetValue(prefab, out var known)) return known;
    string result = Find(prefab, target);
    // Before the snapshot every answer is null, so caching it would keep vanilla things nameless
    // for the rest of the session.
    if (_snapshotTaken) Cache[prefab] = result;
    return result;
  }

  private static string Find(string prefab, GameObject target) {
    // No snapshot, no answer yet: nothing is known to be vanilla before it.
    if (!_snapshotTaken) return null;
    // Vanilla comes first, so a mod that patches a vanilla prefab or loads a bundle holding a
    // same-named asset never takes credit for it.
    if (VanillaPrefabs.Contains(prefab)) return Vanilla;
    string owner = FromJotunn(prefab);
    if (owner != null) return owner;
    if (AddedBy.TryGetValue(prefab, out owner)) return owner;
    if (BundleAsset.TryGetValue(prefab.ToLowerInvariant(), out owner)) return owner;
    if (FromScripts(target) is { } nearby) return nearby;
    // Not vanilla, not Jötunn's, not a registration we saw, not a bundle asset and no mod's
    // script on it: something in the scene that the scene itself doesn't know has no answer.
    if (target != null && !Registered(target)) return null;
    return UnknownMod;
  }

  // Whether the scene knows the object's prefab. Without a ZDO, anything with a ZNetView counts.
  private static bool Registered(GameObject target) {
    var view = target.GetComponentInParent<ZNetView>();
    var zdo = view != null ? view.GetZDO() : null;
    // No ZDO: having a ZNetView is taken as known, lacking one as unknown.
    if (zdo == null) return view != null;
    // Without a ZNetScene instance nothing can be checked, so the object counts as known.
    return ZNetScene.instance == null || ZNetScene.instance.GetPrefab(zdo.GetPrefab()) != null;
  }

  private static string FromJotunn(string prefab) {
    if (_jotunnGetPrefab == null) return null;
    try {
      var info = _jotunnGetPrefab.Invoke(null, new object[] { prefab });
      // A null or non-matching result from either reflected call ends as null, letting the next
      // fallback try.
      return (_jotunnSourceMod?.GetValue(info, null) as BepInEx.BepInPlugin)?.Name;
    } catch (System.Exception) {
      return null;
    }
  }

  // The last resort: the first mod script on the thing or under it, other than our own.
  private static string FromScripts(GameObject target) {
    if (target == null) return null;
    // Inactive children are included, so a disabled mod script still names its mod.
    foreach (var script in target.GetComponentsInChildren<MonoBehaviour>(true)) {
      // Unity's overloaded == makes a destroyed script, or one whose type didn't load, compare
      // equal to null.
      if (script == null) continue;
      string owner = PluginOf(script.GetType().Assembly);
      // This mod's own scripts are skipped, so the overlay never names itself.
      if (owner != null && owner != typeof(ModSource).Assembly.GetName().Name) return owner;
    }
    return null;
  }

  // The assembly-to-plugin map, rebuilt whenever the number of loaded plugins changes.
  // Plugins are matched to assemblies by their file location.
  internal static string PluginOf(Assembly assembly) {
    // PluginInfos only grows as the chainloader loads plugins, so a changed count is the sign that
    // the map is stale.
    if (_plugins == null || _pluginCount != Chainloader.PluginInfos.Count) {
      _pluginCount = Chainloader.PluginInfos.Count;
      _plugins = new Dictionary<Assembly, string>();
      var byLocation = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
      foreach (var info in Chainloader.PluginInfos.Values)
        if (!string.IsNullOrEmpty(info.Location) && !byLocation.ContainsKey(info.Location))
          byLocation[info.Location] = info.Metadata.Name;
      foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies()) {
        string location;
        // Dynamic assemblies have no Location and reading it throws, so they are left out.
        try { location = asm.IsDynamic ? null : asm.Location; } catch (System.Exception) { location = null; }
        if (!string.IsNullOrEmpty(location) && byLocation.TryGetValue(location, out var name))
          _plugins[asm] = name;
      }
    }
    return assembly != null && _plugins.TryGetValue(assembly, out var found) ? found : null;
  }

  // The snapshot: every mod's patch on the target gets our prefix and postfix, which read the
  // list's count before and after it, so whatever it added is claimed for its mod.
  private static void Wrap(Harmony harmony, MethodBase target, bool scene) {
    var info = target != null ? Harmony.GetPatchInfo(target) : null;
    if (info == null) return;
    var pre = new HarmonyMethod(AccessTools.Method(typeof(ModSource),
      scene ? nameof(BeforeScene) : nameof(BeforeDB)));
    var post = new HarmonyMethod(AccessTools.Method(typeof(ModSource),
      scene ? nameof(AfterScene) : nameof(AfterDB)));
    foreach (var patch in info.Prefixes.Concat(info.Postfixes)) {
      var owner = patch.PatchMethod;
      // Our own patches and any patch from an assembly that isn't a plugin are left unwatched:
      // neither could be credited to a mod.
      if (owner == null || owner.DeclaringType?.Assembly == typeof(ModSource).Assembly
          || PluginOf(owner.DeclaringType?.Assembly) == null) continue;
      try {
        // The prefix and postfix go on the mod's patch method itself, not on Awake, so the count
        // covers just that one patch.
        harmony.Patch(owner, prefix: pre, postfix: post);
      } catch (System.Exception ex) {
        Plugin.Log.LogDebug($"Couldn't watch {owner.DeclaringType?.Name}.{owner.Name}: {ex.Message}");
      }
    }
  }

  private static void BeforeScene() =>
    Counts.Push(_scene != null ? _scene.m_prefabs.Count : 0);
  private static void AfterScene(MethodBase __originalMethod) {
    // Popping when the stack is empty falls back to zero, which can over-credit but never throws.
    int before = Counts.Count > 0 ? Counts.Pop() : 0;
    // The pop always happens first, even with no scene, so the stack stays balanced.
    if (_scene == null) return;
    // __originalMethod is the mod's patch method that was wrapped, so its assembly names the
    // plugin.
    Claim(_scene.m_prefabs, before, __originalMethod);
  }
  private static void BeforeDB() =>
    Counts.Push(_objectDB != null ? _objectDB.m_items.Count : 0);
  private static void AfterDB(MethodBase __originalMethod) {
    int before = Counts.Count > 0 ? Counts.Pop() : 0;
    if (_objectDB == null) return;
    Claim(_objectDB.m_items, before, __originalMethod);
  }

  private static void Claim(List<GameObject> list, int from, MethodBase patch) {
    string owner = PluginOf(patch?.DeclaringType?.Assembly);
    if (owner == null) return;
    for (int i = from; i < list.Count; i++) {
      // Only entries past the count taken before this patch ran are claimed; earlier ones keep
      // their owner.
      if (list[i] == null || AddedBy.ContainsKey(list[i].name)) continue;
      AddedBy[list[i].name] = owner;
    }
  }

  // Vanilla's own list, taken before any mod's additions arrive.
  [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
  private static class VanillaSnapshotPatch {
    /// <summary>
    /// Highest priority so this prefix runs before any mod's prefix could add to m_prefabs.
    /// </summary>
    [HarmonyPriority(int.MaxValue)]
    private static void Prefix(ZNetScene __instance) {
      _scene = __instance;
      VanillaPrefabs.Clear();
      // The cache is dropped too, since a new scene means a new snapshot and old answers may be
      // stale.
      Cache.Clear();
      foreach (var prefab in __instance.m_prefabs)
        if (prefab != null) VanillaPrefabs.Add(prefab.name);
      foreach (var prefab in __instance.m_nonNetViewPrefabs)
        if (prefab != null) VanillaPrefabs.Add(prefab.name);
      _snapshotTaken = true;
    }
  }

  [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
  private static class ObjectDBFirstPatch {
    [HarmonyPriority(int.MaxValue)]
    private static void Prefix(ObjectDB __instance) => _objectDB = __instance;
  }

  // Once, at the start screen, when every mod has applied its patches. Not with Jötunn,
  // which already knows the answer.
  [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.Awake))]
  private static class WrapPatchesPatch {
    private static bool _done;

    private static void Postfix() {
      // FejdStartup.Awake runs each time the start screen comes back, so _done limits the wrapping
      // to the first time.
      if (_done || HasJotunn) return;
      _done = true;
      var harmony = new Harmony("Hugin.ModSource");
      Wrap(harmony, AccessTools.Method(typeof(ZNetScene), nameof(ZNetScene.Awake)), scene: true);
      Wrap(harmony, AccessTools.Method(typeof(ObjectDB), nameof(ObjectDB.Awake)), scene: false);
      // CopyOtherDB also fills m_items, so patches on it are watched against the ObjectDB list as
      // well.
      Wrap(harmony, AccessTools.Method(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB)), scene: false);
    }
  }

  // Every asset in a bundle a mod loads is credited to the first mod found on the call stack.
  [HarmonyPatch]
  private static class BundlePatch {
    private static IEnumerable<MethodBase> TargetMethods() =>
      typeof(UnityEngine.AssetBundle).GetMethods(BindingFlags.Public | BindingFlags.Static)
        .Where(m => (m.Name == "LoadFromFile" || m.Name == "LoadFromMemory" || m.Name == "LoadFromStream")
                    && m.ReturnType == typeof(UnityEngine.AssetBundle) && m.GetMethodBody() != null);

    private static void Postfix(UnityEngine.AssetBundle __result) {
      if (__result == null) return;
      try {
        string owner = Caller();
        if (owner == null) return;
        foreach (var asset in __result.GetAllAssetNames()) {
          var stem = System.IO.Path.GetFileNameWithoutExtension(asset);
          // First loader wins, as in AddedBy.
          if (!BundleAsset.ContainsKey(stem)) BundleAsset[stem] = owner;
        }
      } catch (System.Exception) { }
    }

    private static string Caller() {
      // Skipping two frames starts the walk at the code that asked for the bundle; frames from
      // this assembly are skipped as well.
      var frames = new StackTrace(2, false).GetFrames() ?? new StackFrame[0];
      foreach (var frame in frames) {
        var asm = frame.GetMethod()?.DeclaringType?.Assembly;
        if (asm == null || asm == typeof(ModSource).Assembly) continue;
        string owner = PluginOf(asm);
        if (owner != null) return owner;
      }
      return null;
    }
  }
}
