// Stand-in for Jötunn, the modding library: a plug-in of its own, with which a mod adds a prefab
// (PrefabManager.AddPrefab) and which, once its ModQuery is enabled, answers which mod added it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Jotunn
{
    [BepInPlugin("com.jotunn.jotunn", "Jotunn", "2.20.0")]
    public class Main : BaseUnityPlugin { }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        // The prefab is credited to the plug-in whose assembly made the call.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddPrefab(GameObject prefab)
        {
            var caller = Assembly.GetCallingAssembly().Location;
            var mod = Chainloader.PluginInfos.Values.FirstOrDefault(p => string.Equals(p.Location, caller, StringComparison.OrdinalIgnoreCase));
            Utils.ModQuery.Prefabs[prefab.name] = new Utils.ModPrefab { SourceMod = mod?.Metadata };
        }
    }
}

namespace Jotunn.Utils
{
    public interface IModPrefab
    {
        BepInPlugin SourceMod { get; }
    }

    internal class ModPrefab : IModPrefab
    {
        public BepInPlugin SourceMod { get; set; }
    }

    public static class ModQuery
    {
        internal static readonly Dictionary<string, IModPrefab> Prefabs = new Dictionary<string, IModPrefab>();
        private static bool _enabled;

        public static void Enable() => _enabled = true;

        public static IModPrefab GetPrefab(string name) => _enabled && Prefabs.TryGetValue(name, out var p) ? p : null;
    }
}
