/*
 * Fills an Info with object-specific lines, a title or a progress bar: production state for
 * smelters, fermenters, beehives and cooking stations, status of wards, beds, graves, portals and
 * stands, and a creature's temper, tame name and breeding. Production and Base test each component
 * on its own, so an object carrying several of them gets several entries. Most private game
 * members are reached through Call and Field, which look a member up by runtime type and name once
 * and cache the result, a failed lookup included, in the two dictionaries. Time formats every
 * duration shown and is also used from outside.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Hugin
{
	/// <summary>
	/// Object-specific lines: what a production station is working on,
	/// who owns a building, how a creature behaves. Game internals are
	/// read through cached reflection.
	/// </summary>
	internal static class Details
	{
		/// <summary>
		/// Bar colour shared by the fermenter and beehive progress bars.
		/// </summary>
		private static readonly Color WorkColor = new Color(0.95f, 0.75f, 0.3f);

		/// <summary>
		/// Resolved once when the type loads; Cooking writes nothing if either lookup came back
		/// null.
		/// </summary>
		private static readonly MethodInfo GetSlot       = AccessTools.Method(typeof(CookingStation), "GetSlot");
		private static readonly MethodInfo GetConversion = AccessTools.Method(typeof(CookingStation), "GetItemConversion");

		/// <summary>
		/// Keys are the target's runtime type full name plus the member name; a failed lookup is
		/// stored as null so it is not repeated on every hover.
		/// </summary>
		private static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();
		private static readonly Dictionary<string, FieldInfo>  Fields  = new Dictionary<string, FieldInfo>();

		/// <summary>
		/// Each component is checked independently, so an object with both a Smelter and a
		/// CookingStation gets both sets of entries; zdo is not read here.
		/// </summary>
		internal static void Production(GameObject go, ZDO zdo, Info info) {
			Smelter smelter = go.GetComponent<Smelter>();
			if (smelter != null) {
				Smelter(smelter, info);
			}
			Fermenter fermenter = go.GetComponent<Fermenter>();
			if (fermenter != null) {
				Fermenter(fermenter, info);
			}
			Beehive hive = go.GetComponent<Beehive>();
			if (hive != null) {
				Beehive(hive, info);
			}
			CookingStation station = go.GetComponent<CookingStation>();
			if (station != null) {
				Cooking(station, info);
			}
		}

		/// <summary>
		/// Without a ZDO nothing is added. Ward and bed values come through Call, so a missing
		/// method yields "" or false instead of throwing.
		/// </summary>
		internal static void Base(GameObject go, ZDO zdo, Info info) {
			if (zdo == null) {
				return;
			}
			PrivateArea ward = go.GetComponent<PrivateArea>();
			if (ward != null) {
				string creator = Call<string>(ward, "GetCreatorName") ?? "";
				bool   enabled = Call<bool>(ward, "IsEnabled");
				// A ward that is enabled with creator "X" reads "Active, X's"; a disabled ward
				// with no creator name reads just "Off".
				info.Lines.Add((enabled ? "<color=#9be07a>Active</color>" : "Off") + (creator.Length > 0 ? ", " + creator + "'s" : ""));
			}
			Bed bed = go.GetComponent<Bed>();
			if (bed != null) {
				string owner = Call<string>(bed, "GetOwnerName") ?? "";
				info.Lines.Add(owner.Length > 0 ? owner + "'s bed" : "No owner");
			}
			TombStone grave = go.GetComponent<TombStone>();
			if (grave != null) {
				string owner = grave.GetOwnerName();
				if (!string.IsNullOrEmpty(owner)) {
					// A grave replaces the title instead of adding a line.
					info.Title = owner + "'s grave";
				}
			}
			TeleportWorld portal = go.GetComponent<TeleportWorld>();
			if (portal != null) {
				string tag = portal.GetText();
				info.Lines.Add(string.IsNullOrEmpty(tag) ? "No tag" : "Tag: " + tag);
			}
			ItemStand stand = go.GetComponent<ItemStand>();
			if (stand != null) {
				// HaveAttachment guards GetAttachedItem; ItemName returns null for an unknown
				// hash, so that case also reads "Empty".
				string held = stand.HaveAttachment() ? ItemName(stand.GetAttachedItem()) : null;
				info.Lines.Add(held != null ? "Holds " + held : "Empty");
			}
			ArmorStand armor = go.GetComponent<ArmorStand>();
			if (armor != null && armor.m_slots != null) {
				// Counts slots that report an attachment, e.g. 2 filled of 7 gives "2 / 7 slots
				// used".
				int used = 0;
				for (int i = 0; i < armor.m_slots.Count; i++) {
					if (armor.HaveAttachment(i)) {
						used++;
					}
				}
				info.Lines.Add(used == 0 ? "Empty" : string.Format("{0} / {1} slots used", used, armor.m_slots.Count));
			}
		}

		/// <summary>
		/// Untamed creatures get a temper line; a temper containing "Hostile" goes to More, any
		/// other non-empty one to Lines.
		/// </summary>
		internal static void Creature(Character c, Info info) {
			if (!c.IsTamed()) {
				string temper = Temper(c);
				if (temper.Contains("Hostile")) {
					info.More.Add(temper);
				} else if (temper.Length > 0) {
					info.Lines.Add(temper);
				}
			}
			Tameable tame = c.GetComponent<Tameable>();
			if (tame != null && c.IsTamed()) {
				string name = tame.GetText();
				if (!string.IsNullOrEmpty(name)) {
					// A tame named "Bjorn" whose title is "Boar" becomes "Bjorn (Boar)" with the
					// old title greyed.
					info.Title = name + " <color=#b9ad98>(" + info.Title + ")</color>";
				}
				if (Call<bool>(tame, "HaveSaddle")) {
					info.Lines.Add("Saddled");
				}
			}
			Procreation breeding = c.GetComponent<Procreation>();
			ZNetView    view     = c.GetComponent<ZNetView>();
			if (breeding != null && c.IsTamed() && view != null && view.IsValid() && ZNet.instance != null) {
				// The stored value is read as DateTime ticks of the moment the pregnancy began; 0
				// means not pregnant.
				long pregnant = view.GetZDO().GetLong(ZDOVars.s_pregnant, 0L);
				if (pregnant != 0L) {
					// Example: duration 60 with 45 s elapsed gives "due in 15 s"; once past due it
					// reads "any moment now". The return keeps a pregnant creature from also
					// showing "Ready to breed".
					double elapsed = (ZNet.instance.GetTime() - new DateTime(pregnant)).TotalSeconds;
					double left    = breeding.m_pregnancyDuration - elapsed;
					info.Lines.Add(left > 0d ? "Expecting, due in " + Time(left) : "Expecting, any moment now");
					return;
				}
				if (breeding.ReadyForProcreation()) {
					info.Lines.Add("Ready to breed");
				}
			}
		}

		/// <summary>
		/// Checks run in order and the first match wins, so any AnimalAI reads "Runs away" whatever
		/// its relation to the player, and a calm aggravatable creature reads neutral before the
		/// passive-aggressive flag or the world setting are looked at. Returns "" without an AI or
		/// a local player.
		/// </summary>
		private static string Temper(Character c) {
			BaseAI ai     = c.GetBaseAI();
			Player player = Player.m_localPlayer;
			if (ai == null || player == null) {
				return "";
			}
			if (ai is AnimalAI) {
				return "Runs away";
			}
			if (!BaseAI.IsEnemy(c, player)) {
				return "<color=#9be07a>Friendly</color>";
			}
			if (ai.IsAggravatable() && !ai.IsAggravated()) {
				return "Neutral until provoked";
			}
			if (ai.m_passiveAggresive) {
				return "Attacks if attacked";
			}
			if (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.PassiveMobs)) {
				return "Passive (world setting)";
			}
			return "<color=#ff6f55>Hostile</color>";
		}

		private static void Smelter(Smelter s, Info info) {
			// All five values come through reflection; a missing member reads as 0, 0f or null.
			int    queued    = Call<int>(s, "GetQueueSize");
			int    processed = Call<int>(s, "GetProcessedQueueSize");
			float  fuel      = Call<float>(s, "GetFuel");
			float  bake      = Call<float>(s, "GetBakeTimer");
			string ore       = Call<string>(s, "GetQueuedOre");
			if (s.m_maxOre > 0) {
				// The queued ore's prefab name is turned into its item name token and localized,
				// falling back to the raw prefab name when no item matches.
				info.Lines.Add(queued > 0 ? string.Format("{0}: {1} / {2}", L(ItemNameByPrefab(ore) ?? ore), queued, s.m_maxOre) : "Nothing to smelt");
			}
			if (s.m_maxFuel > 0) {
				// Fuel 7 of 20 gives a 0.35 bar and "7 / 20"; fuel is rounded up, so 6.2 shows as
				// 7.
				info.Bar      = Mathf.Clamp01(fuel / s.m_maxFuel);
				info.BarColor = new Color(0.95f, 0.6f, 0.2f);
				info.BarText  = string.Format("{0} {1} / {2}", L(s.m_fuelItem != null ? s.m_fuelItem.m_itemData.m_shared.m_name : "Fuel"), Mathf.CeilToInt(fuel), s.m_maxFuel);
			}
			// A countdown appears only when ore is queued and the smelter either uses no fuel or
			// has some; stop reasons are tried roof, then smoke, then wind, first one wins.
			if (queued > 0 && s.m_secPerProduct > 0f && (s.m_maxFuel == 0 || fuel > 0f)) {
				string stop = s.m_requiresRoof && !Field<bool>(s, "m_haveRoof") ? "needs a roof"
					: Field<bool>(s, "m_blockedSmoke") ? "smoke is blocked"
					: s.m_windmill != null && s.m_windmill.GetPowerOutput() <= 0f ? "no wind"
					: null;
				// Time to the next product is m_secPerProduct minus the bake timer, clamped at 0,
				// e.g. 30 − 12 gives "Next in 18 s".
				info.Lines.Add(stop != null ? "<color=#ff6f55>Stopped: " + stop + "</color>" : "Next in " + Time(Mathf.Max(0f, s.m_secPerProduct - bake)));
			}
			if (processed > 0) {
				info.Lines.Add(string.Format("<color={0}>{1} ready to take</color>", "#9be07a", processed));
			}
		}

		private static void Fermenter(Fermenter f, Info info) {
			object statusValue = CallObject(f, "GetStatus");
			// The status is compared by its string form, so the checks below rely on the names
			// "Empty" and "Ready".
			string status      = statusValue != null ? statusValue.ToString() : null;
			string content     = Call<string>(f, "GetContentName");
			if (status == "Empty" || string.IsNullOrEmpty(content)) {
				info.Lines.Add("Empty");
				return;
			}
			info.Lines.Add(L(content));
			// Roof and exposure are read before the Ready check but used only after it, so a ready
			// fermenter shows ready whatever its shelter.
			bool roof    = Field<bool>(f, "m_hasRoof");
			bool exposed = Field<bool>(f, "m_exposed");
			if (status == "Ready") {
				info.Lines.Add("<color=#9be07a>Ready to tap</color>");
				return;
			}
			if (!roof) {
				info.Lines.Add("<color=#ff6f55>Won't ferment: needs a roof</color>");
				return;
			}
			if (exposed) {
				info.Lines.Add("<color=#ff6f55>Won't ferment: too exposed, needs walls</color>");
				return;
			}
			double elapsed = Call<double>(f, "GetFermentationTime");
			// Example: 1200 s of a 2400 s duration gives a half bar and "Ready in 20 min"; a zero
			// duration leaves the bar empty.
			info.Bar      = f.m_fermentationDuration > 0f ? Mathf.Clamp01((float)(elapsed / f.m_fermentationDuration)) : 0f;
			info.BarColor = WorkColor;
			info.BarText  = "Ready in " + Time(f.m_fermentationDuration - elapsed);
		}

		private static void Beehive(Beehive b, Info info) {
			int honey = Call<int>(b, "GetHoneyLevel");
			// The cast makes 3 of 4 honey give 0.75 instead of integer division's 0.
			info.Bar      = b.m_maxHoney > 0 ? Mathf.Clamp01((float)honey / b.m_maxHoney) : 0f;
			info.BarColor = WorkColor;
			info.BarText  = string.Format("Honey {0} / {1}", honey, b.m_maxHoney);
		}

		private static void Cooking(CookingStation station, Info info) {
			if (GetSlot == null || GetConversion == null || station.m_slots == null) {
				return;
			}
			int   cooking   = 0;
			int   done      = 0;
			int   burnt     = 0;
			float firstDone = float.MaxValue;
			float firstBurn = float.MaxValue;
			for (int i = 0; i < station.m_slots.Length; i++) {
				// GetSlot fills its out parameters back into args: index 1 is the item name, 2 the
				// cooked time, 3 the status. If any call throws, the whole summary is abandoned
				// with no lines.
				object[] args = new object[] { i, null, 0f, null, false };
				try {
					GetSlot.Invoke(station, args);
				} catch (Exception) {
					return;
				}
				string item = args[1] as string;
				if (string.IsNullOrEmpty(item)) {
					continue;
				}
				float cookedTime = (float)args[2];
				int   status     = Convert.ToInt32(args[3]);
				CookingStation.ItemConversion conversion = GetConversion.Invoke(station, new object[] { item }) as CookingStation.ItemConversion;
				// Status 2 counts as burnt, 1 as done, anything else as still cooking.
				if (status == 2) {
					burnt++;
				} else if (status == 1) {
					done++;
					if (conversion != null && station.m_canOvercookItems) {
						// Burning is taken as twice the cook time, e.g. cook time 25 with 30 s
						// cooked gives 20 s until it burns.
						firstBurn = Mathf.Min(firstBurn, conversion.m_cookTime * 2f - cookedTime);
					}
				} else {
					cooking++;
					if (conversion != null) {
						// Keeps the soonest slot, e.g. slots at 10 and 20 of 25 s give "first done
						// in 5 s"; float.MaxValue means no conversion was found.
						firstDone = Mathf.Min(firstDone, conversion.m_cookTime - cookedTime);
					}
				}
			}
			if (cooking + done + burnt == 0) {
				info.Lines.Add("Nothing cooking");
				return;
			}
			bool fueled  = station.m_useFuel && Call<float>(station, "GetFuel") > 0f;
			// Working means a required fire is lit, or the station uses fuel and has some left.
			bool working = (station.m_requireFire && Call<bool>(station, "IsFireLit")) || fueled;
			// Burnt items alone don't trigger the stop warning, since nothing is left to cook.
			if (!working && cooking + done > 0) {
				info.Lines.Add("<color=#ff6f55>Stopped: " + (station.m_useFuel ? "no fuel" : "no fire under it") + "</color>");
			}
			if (cooking > 0) {
				info.Lines.Add(string.Format("{0} cooking", cooking) + (working && firstDone < float.MaxValue ? ", first done in " + Time(Mathf.Max(0f, firstDone)) : ""));
			}
			if (done > 0) {
				info.Lines.Add(string.Format("<color={0}>{1} done</color>", "#9be07a", done) + (working && firstBurn < float.MaxValue ? "<color=#f0b04a>, burns in " + Time(Mathf.Max(0f, firstBurn)) + "</color>" : ""));
			}
			if (burnt > 0) {
				info.Lines.Add(string.Format("<color={0}>{1} burnt</color>", "#ff6f55", burnt));
			}
		}

		/// <summary>
		/// Only parameterless overloads are looked up. Returns null when the method is missing or
		/// the invocation throws.
		/// </summary>
		private static object CallObject(object target, string method) {
			string key = target.GetType().FullName + "." + method;
			MethodInfo m;
			if (!Methods.TryGetValue(key, out m)) {
				m = AccessTools.Method(target.GetType(), method, Type.EmptyTypes);
				Methods[key] = m;
			}
			if (m == null) {
				return null;
			}
			try {
				return m.Invoke(target, null);
			} catch (Exception) {
				return null;
			}
		}

		private static T Call<T>(object target, string method) {
			object v = CallObject(target, method);
			// A null result or a value of another type becomes default(T), such as 0 or false.
			return v is T ? (T)v : default(T);
		}

		private static T Field<T>(object target, string field) {
			string key = target.GetType().FullName + "." + field;
			FieldInfo f;
			if (!Fields.TryGetValue(key, out f)) {
				Fields[key] = f = AccessTools.Field(target.GetType(), field);
			}
			// A missing field or a value of another type gives default(T).
			return f != null && f.GetValue(target) is T ? (T)f.GetValue(target) : default(T);
		}

		private static string ItemName(int hash) {
			// Null when ObjectDB isn't ready, the hash has no prefab, or the prefab has no
			// ItemDrop.
			GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
			ItemDrop item     = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
			return item != null ? L(item.m_itemData.m_shared.m_name) : null;
		}

		private static string ItemNameByPrefab(string prefab) {
			if (string.IsNullOrEmpty(prefab) || ObjectDB.instance == null) {
				return null;
			}
			GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
			// Returns the unlocalized name token; the smelter line localizes it through L.
			return go != null ? go.GetComponent<ItemDrop>() != null ? go.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : null : null;
		}

		/// <summary>Localizes an item or recipe token.</summary>
		private static string L(string token) {
			return Looking.L(token);
		}

		/// <summary>
		/// Under a minute, seconds are rounded up; otherwise whole minutes are rounded up, so 61 s
		/// gives "2 min" and 3700 s gives 62 minutes, shown as "1 h 2 min". Negative input stays in
		/// the seconds branch.
		/// </summary>
		internal static string Time(double seconds) {
			if (seconds < 60d) {
				return string.Format("{0} s", Mathf.CeilToInt((float)seconds));
			}
			int minutes = Mathf.CeilToInt((float)(seconds / 60d));
			if (minutes < 60) {
				return string.Format("{0} min", minutes);
			}
			return string.Format("{0} h {1} min", minutes / 60, minutes % 60);
		}
	}
}
