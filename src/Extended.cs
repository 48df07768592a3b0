/*
 * Adds general entries to an Info: resistance groups as text, icons of what an object drops, item
 * weight, value and stack size, and a note on which tool it needs. ToolNeed chains Requirement and
 * Set to get a tool kind and minimum tier from the object's damage modifiers, then Weakest to find
 * the lowest-tier item in the item database that does that damage, then Carrying to check the
 * player's inventory. Without a fitting tool it adds a red line; with one, a note in More only for
 * tiers above 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Hugin
{
	/// <summary>
	/// Extra lines: resistance groups by name, drop lists, item weight,
	/// value and stack size, and the tool an object needs.
	/// </summary>
	internal static class Extended
	{
		/// <summary>
		/// Phrase cache keyed "Tool/tier"; only built phrases are stored, so a null result is
		/// retried on the next hover.
		/// </summary>
		private static readonly Dictionary<string, string> ToolNames = new Dictionary<string, string>();

		internal static void Resistances(List<Weakness.Group> groups, Info info) {
			foreach (Weakness.Group group in groups) {
				List<string> names = new List<string>();
				foreach (Weakness.Icon icon in group.Icons) {
					// An icon with an amount reads "Name (Amount)", otherwise just its name.
					names.Add(icon.Amount != null ? icon.Name + " (" + icon.Amount + ")" : icon.Name);
				}
				info.More.Add(group.Text + " " + string.Join(", ", names.ToArray()));
			}
		}

		internal static void Drops(GameObject go, Info info) {
			// Icons are deduplicated by sprite, so an item listed by several sources appears once.
			HashSet<Sprite> seen = new HashSet<Sprite>();
			CharacterDrop drops = go.GetComponent<CharacterDrop>();
			if (drops != null) {
				foreach (CharacterDrop.Drop drop in drops.m_drops) {
					Add(drop.m_prefab, info, seen);
				}
			}
			TreeBase        tree      = go.GetComponent<TreeBase>();
			TreeLog         log       = go.GetComponent<TreeLog>();
			MineRock        rock      = go.GetComponent<MineRock>();
			MineRock5       rock5     = go.GetComponent<MineRock5>();
			DropOnDestroyed destroyed = go.GetComponent<DropOnDestroyed>();
			// Every source is checked; null tables are skipped inside AddTable.
			AddTable(tree != null ? tree.m_dropWhenDestroyed : null, info, seen);
			AddTable(log != null ? log.m_dropWhenDestroyed : null, info, seen);
			AddTable(rock != null ? rock.m_dropItems : null, info, seen);
			AddTable(rock5 != null ? rock5.m_dropItems : null, info, seen);
			AddTable(destroyed != null ? destroyed.m_dropWhenDestroyed : null, info, seen);
			Pickable pickable = go.GetComponent<Pickable>();
			if (pickable != null) {
				Add(pickable.m_itemPrefab, info, seen);
				AddTable(pickable.m_extraDrops, info, seen);
			}
		}

		private static void AddTable(DropTable table, Info info, HashSet<Sprite> seen) {
			if (table == null || table.m_drops == null) {
				return;
			}
			foreach (DropTable.DropData drop in table.m_drops) {
				Add(drop.m_item, info, seen);
			}
		}

		private static void Add(GameObject prefab, Info info, HashSet<Sprite> seen) {
			ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
			Sprite   icon = item != null ? item.m_itemData.GetIcon() : null;
			if (icon != null && seen.Add(icon)) {
				info.Drops.Add(icon);
			}
		}

		internal static void Item(ItemDrop.ItemData data, Info info) {
			ItemDrop.ItemData.SharedData shared = data.m_shared;
			if (!shared.m_teleportable) {
				info.Lines.Add("<color=#ff6f55>Can't go through portals</color>");
			}
			// The stack's total weight comes from GetWeight(-1); the per-unit weight is appended
			// only for stacks above one.
			info.More.Add(string.Format("Weight {0:0.#}", data.GetWeight(-1)) + (data.m_stack > 1 ? string.Format(" ({0:0.#} each)", shared.m_weight) : ""));
			if (shared.m_value > 0) {
				// Value is per unit times the stack, e.g. 10 each with 3 in the stack gives "Sells
				// for 30 coins".
				info.More.Add(string.Format("Sells for {0} coins", shared.m_value * data.m_stack));
			}
			if (shared.m_maxStackSize > 1) {
				info.More.Add(string.Format("Stacks to {0}", shared.m_maxStackSize));
			}
		}

		/// <summary>
		/// If the hovered object can only be damaged by a pickaxe or an axe, names the weakest one that works.
		/// </summary>
		internal static void ToolNeed(GameObject go, Info info) {
			Tool tool;
			int  tier;
			if (!Requirement(go, out tool, out tier) || tool == Tool.None) {
				return;
			}
			string need = Weakest(tool, tier);
			if (need == null) {
				return;
			}
			// Not carrying a fitting tool gives a red warning; carrying one at tier 0 adds
			// nothing.
			if (!Carrying(tool, tier)) {
				info.Lines.Add("<color=#ff6f55>Needs " + need + "</color>");
			} else if (tier > 0) {
				info.More.Add("Needs " + need);
			}
		}

		private static bool Requirement(GameObject go, out Tool tool, out int tier) {
			tool = Tool.None;
			tier = 0;
			MineRock      rock5   = go.GetComponent<MineRock>();
			MineRock5     column5 = go.GetComponent<MineRock5>();
			TreeBase      stump   = go.GetComponent<TreeBase>();
			TreeLog       trunk   = go.GetComponent<TreeLog>();
			Destructible  block   = go.GetComponent<Destructible>();
			// The first component found in this order decides the requirement.
			if (rock5 != null) {
				Set(rock5.m_damageModifiers, rock5.m_minToolTier, out tool, out tier);
			} else if (column5 != null) {
				Set(column5.m_damageModifiers, column5.m_minToolTier, out tool, out tier);
			} else if (stump != null) {
				Set(stump.m_damageModifiers, stump.m_minToolTier, out tool, out tier);
			} else if (trunk != null) {
				Set(trunk.m_damages, trunk.m_minToolTier, out tool, out tier);
			} else if (block != null) {
				Set(block.m_damages, block.m_minToolTier, out tool, out tier);
			} else {
				return false;
			}
			return true;
		}

		private static void Set(HitData.DamageModifiers m, int minTier, out Tool tool, out int tier) {
			tier = minTier;
			// Only objects that ignore blunt, slash and pierce damage need a specific tool.
			bool rock = Immune(m.m_blunt) && Immune(m.m_slash) && Immune(m.m_pierce);
			// Pickaxe when the object resists other damage and chop but not pickaxe damage; Axe is
			// the mirror case; anything else, including both getting through, needs no specific
			// tool.
			if (rock && !Immune(m.m_pickaxe) && Immune(m.m_chop)) {
				tool = Tool.Pickaxe;
			} else if (rock && !Immune(m.m_chop) && Immune(m.m_pickaxe)) {
				tool = Tool.Axe;
			} else {
				tool = Tool.None;
			}
		}

		private static bool Immune(HitData.DamageModifier m) {
			return m == HitData.DamageModifier.Immune || m == HitData.DamageModifier.Ignore;
		}

		private static bool Fits(ItemDrop.ItemData.SharedData shared, Tool tool, int tier) {
			if (shared.m_toolTier < tier) {
				return false;
			}
			// An item fits when its tool tier reaches the minimum and it deals a nonzero amount of
			// the matching damage.
			return tool == Tool.Pickaxe ? shared.m_damages.m_pickaxe > 0f : shared.m_damages.m_chop > 0f;
		}

		private static bool Carrying(Tool tool, int tier) {
			Player player = Player.m_localPlayer;
			if (player == null) {
				return true; // unknown; don't warn
			}
			foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems()) {
				if (Fits(item.m_shared, tool, tier)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>The lowest-tier fitting item as a phrase, cached per tool and tier.</summary>
		private static string Weakest(Tool tool, int tier) {
			// Example key: "Pickaxe/2".
			string key = tool + "/" + tier;
			string name;
			if (ToolNames.TryGetValue(key, out name)) {
				return name;
			}
			ItemDrop.ItemData.SharedData best = null;
			if (ObjectDB.instance != null) {
				foreach (GameObject prefab in ObjectDB.instance.m_items) {
					ItemDrop.ItemData.SharedData shared = prefab != null ? prefab.GetComponent<ItemDrop>() != null ? prefab.GetComponent<ItemDrop>().m_itemData.m_shared : null : null;
					if (shared == null || !Fits(shared, tool, tier) || shared.m_itemType == ItemDrop.ItemData.ItemType.None) {
						continue;
					}
					// Strict less-than keeps the first item in m_items order when tiers tie.
					if (best == null || shared.m_toolTier < best.m_toolTier) {
						best = shared;
					}
				}
			}
			if (best == null || Localization.instance == null) {
				return null;
			}
			name = Looking.L(best.m_name);
			// At tier 0 a generic phrase is used, though a fitting item must still have been
			// found.
			if (tier == 0) {
				name = tool == Tool.Pickaxe ? "a pickaxe" : "an axe";
			} else {
				name = name.ToLowerInvariant();
				// The article follows the first letter, e.g. "Iron pickaxe" becomes "an iron
				// pickaxe or better".
				name = ("aeiou".IndexOf(name[0]) >= 0 ? "an " : "a ") + name + " or better";
			}
			ToolNames[key] = name;
			return name;
		}

		private enum Tool
		{
			None,
			Pickaxe,
			Axe
		}
	}
}
