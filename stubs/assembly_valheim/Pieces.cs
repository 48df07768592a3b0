// Stand-in for the game's building pieces and world objects (Valheim's assembly_valheim): plants,
// pickables, fires, containers, stations, trees and rocks. State comes from the object's ZDO or its
// fields, as the host set them; the private members keep the names the plug-in reaches by reflection.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Pieces and world objects answer from their ZDO or from fields the host sets. None of them runs
/// the game's periodic updates, so derived state such as roof, smoke, exposure and plant status
/// stays at its field value.
/// </summary>
public class Piece : MonoBehaviour
{
    public string m_name = "";
    public Sprite m_icon;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;

    public float GetHealthPercentage() => Mathf.Clamp01(this.Zdo().GetFloat(ZDOVars.s_health, m_health) / m_health);
}

public class Plant : MonoBehaviour
{
    public enum Status { Healthy, NoSun, NoSpace, WrongBiome, NotCultivated, NoGroundContact, TooHot, TooCold }

    public float m_growTime = 3000f;
    /// <summary>
    /// Stays Healthy here, as nothing updates it, where the game refreshes it from its sun, space
    /// and biome checks.
    /// </summary>
    private Status m_status;

    private double TimeSincePlanted() => this.SecondsSince(ZDOVars.s_plantTime);

    private float GetGrowTime() => m_growTime;
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public float m_respawnTimeMinutes;
    public DropTable m_extraDrops = new DropTable();

    public bool CanBePicked() => !this.Zdo().GetBool(ZDOVars.s_picked);
}

public class Fireplace : MonoBehaviour
{
    public bool m_infiniteFuel;
    public float m_maxFuel = 10f;
}

public class Container : MonoBehaviour, Hoverable
{
    public string m_name = "";
    public Inventory m_inventory = new Inventory(5, 2);

    public Inventory GetInventory() => m_inventory;
    public string GetHoverName() => m_name;
}

public class CraftingStation : MonoBehaviour
{
    public int m_level = 1;

    /// <summary>
    /// checkExtensions is ignored and nearby extensions add nothing, unlike the game.
    /// </summary>
    public int GetLevel(bool checkExtensions = true) => m_level;
}

public class Windmill : MonoBehaviour
{
    public float m_power;

    /// <summary>
    /// Returns the field's value as set, where the game derives output from the wind.
    /// </summary>
    public float GetPowerOutput() => m_power;
}

public class Smelter : MonoBehaviour
{
    public int m_maxOre = 10;
    public int m_maxFuel = 20;
    public ItemDrop m_fuelItem;
    public float m_secPerProduct = 30f;
    public bool m_requiresRoof;
    public Windmill m_windmill;
    private bool m_haveRoof = true;
    private bool m_blockedSmoke;

    private int GetQueueSize() => this.Zdo().GetInt(ZDOVars.s_queued);
    private int GetProcessedQueueSize() => this.Zdo().GetInt(ZDOVars.s_spawnAmount);
    private float GetFuel() => this.Zdo().GetFloat(ZDOVars.s_fuel);
    private float GetBakeTimer() => this.Zdo().GetFloat(ZDOVars.s_bakeTimer);
    private string GetQueuedOre() => this.Zdo().GetString(ZDOVars.s_item);
}

public class Fermenter : MonoBehaviour
{
    public enum Status { Empty, Fermenting, Exposed, Ready }

    public float m_fermentationDuration = 2400f;
    private bool m_hasRoof = true;
    private bool m_exposed;

    private Status GetStatus() => (Status)this.Zdo().GetInt(ZDOVars.s_status);
    private string GetContentName() => this.Zdo().GetString(ZDOVars.s_content);

    private double GetFermentationTime() => this.SecondsSince(ZDOVars.s_startTime);
}

public class Beehive : MonoBehaviour
{
    public int m_maxHoney = 4;

    private int GetHoneyLevel() => this.Zdo().GetInt(ZDOVars.s_level);
}

public class CookingStation : MonoBehaviour
{
    public enum Status { NotDone, Done, Burnt }

    public Transform[] m_slots = new Transform[0];
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public bool m_canOvercookItems = true;
    public bool m_useFuel;
    public bool m_requireFire = true;

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    // Slot i keeps its item's prefab name under "slot<i>", its cooked time under "slot<i>_t" and its
    // status under "slot<i>_s".
    private void GetSlot(int slot, out string itemName, out float cookedTime, out Status status, out bool hasItem)
    {
        var zdo = this.Zdo();
        itemName = zdo.GetString(("slot" + slot).GetStableHashCode());
        cookedTime = zdo.GetFloat(("slot" + slot + "_t").GetStableHashCode());
        status = (Status)zdo.GetInt(("slot" + slot + "_s").GetStableHashCode());
        hasItem = itemName != "";
    }

    private ItemConversion GetItemConversion(string itemName) =>
        m_conversion.FirstOrDefault(c => c.m_from != null && c.m_from.gameObject.name == itemName);

    private float GetFuel() => this.Zdo().GetFloat(ZDOVars.s_fuel);
    private bool IsFireLit() => this.Zdo().GetBool(ZDOVars.s_fireLit);
}

public class PrivateArea : MonoBehaviour
{
    private string GetCreatorName() => this.Zdo().GetString(ZDOVars.s_creatorName);
    private bool IsEnabled() => this.Zdo().GetBool(ZDOVars.s_enabled);
}

public class Bed : MonoBehaviour
{
    private string GetOwnerName() => this.Zdo().GetString(ZDOVars.s_ownerName);
}

public class TombStone : MonoBehaviour
{
    public string GetOwnerName() => this.Zdo().GetString(ZDOVars.s_ownerName);
}

public class TeleportWorld : MonoBehaviour
{
    public string GetText() => this.Zdo().GetString(ZDOVars.s_tag);
}

public class ItemStand : MonoBehaviour
{
    public bool HaveAttachment() => this.Zdo().GetString(ZDOVars.s_item) != "";

    // The attached item's prefab, as the hash of its name.
    public int GetAttachedItem() => this.Zdo().GetString(ZDOVars.s_item).GetStableHashCode();
}

public class ArmorStand : MonoBehaviour
{
    public List<ArmorStandSlot> m_slots = new List<ArmorStandSlot>();

    public class ArmorStandSlot { }

    public bool HaveAttachment(int index) => this.Zdo().GetString((index + "_item").GetStableHashCode()) != "";
}

public class TreeBase : MonoBehaviour
{
    public float m_health = 100f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class TreeLog : MonoBehaviour
{
    public float m_health = 60f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class MineRock : MonoBehaviour
{
    public float m_health = 100f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;
    public DropTable m_dropItems = new DropTable();
}

public class MineRock5 : MonoBehaviour
{
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;
    public DropTable m_dropItems = new DropTable();
}

public class Destructible : MonoBehaviour
{
    public float m_health = 10f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}
