using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Hugin
{
    /// <summary>
    /// Who made a thing, on its tooltip. Vanilla items only say so when that's asked for.
    ///
    /// That tooltip is built the same way wherever it's shown, so one patch here covers all
    /// of them. The mod behind the item is appended below the tooltip text.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip",
        new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    internal static class ItemTooltipPatch
    {
        // The prefab register, kept by shared name. Where two prefabs claim a name, that name
        // is ambiguous, and neither of them is trusted to speak for it.
        private static readonly Dictionary<string, GameObject> ByName = new Dictionary<string, GameObject>();
        // The database the name register was last built from; a different instance means the
        // register is stale.
        private static ObjectDB _builtFor;

        private static void Postfix(ItemDrop.ItemData item, bool appending, ref string __result)
        {
            // Appended tooltips are skipped so the mod line is only added once, to the tooltip's
            // main text.
            if (appending || item == null || !Plugin.ItemTooltips.Value) return;

            // The item's own drop prefab is preferred; the shared-name lookup is only a fallback.
            var prefab = item.m_dropPrefab != null ? item.m_dropPrefab : Find(item.m_shared.m_name);
            if (prefab == null) return;

            var mod = ModSource.Of(prefab.name, prefab);
            if (mod == null || (mod == "Valheim" && !Plugin.ShowVanilla.Value)) return;
            // The plain "a mod" result becomes a full sentence, since it would read oddly as a
            // bare label.
            var label = mod == "a mod" ? "Added by a mod" : mod;
            // Trailing newlines are trimmed first so there is exactly one blank line above the
            // label.
            __result = __result.TrimEnd('\n') + "\n\n<color=#8ab4f8><i>" + label + "</i></color>";
        }

        private static GameObject Find(string sharedName)
        {
            var db = ObjectDB.instance;
            if (db == null || string.IsNullOrEmpty(sharedName)) return null;

            // ObjectDB is rebuilt on every scene load, and everything from the last one it's
            // now holding is gone.
            if (db != _builtFor)
            {
                _builtFor = db;
                ByName.Clear();
                foreach (var go in db.m_items)
                {
                    var drop = go != null ? go.GetComponent<ItemDrop>() : null;
                    if (drop == null) continue;
                    var name = drop.m_itemData.m_shared.m_name;
                    // The second prefab seen with a name turns its entry into null, and so does
                    // every later one, so an ambiguous name never resolves.
                    ByName[name] = ByName.ContainsKey(name) ? null : go;
                }
            }
            return ByName.TryGetValue(sharedName, out var prefab) ? prefab : null;
        }
    }
}
