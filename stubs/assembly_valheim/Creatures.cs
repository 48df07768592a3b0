// Stand-in for the game's creatures and players (Valheim's assembly_valheim). Health, level, taming and
// breeding answer from the creature's ZDO, as the host set it; the private members keep the names the
// plug-in reaches by reflection.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Health, level, taming, alert and breeding state come from the creature's ZDO, with m_health and
/// level 1 given as fallbacks. Player's hover target, place mode and inventory are plain fields.
/// </summary>
public class Character : MonoBehaviour
{
    public enum Faction { Players, ForestMonsters }

    public string m_name = "";
    public bool m_boss;
    public float m_health = 10f;
    public Faction m_faction = Faction.ForestMonsters;
    public HitData.DamageModifiers m_damageModifiers;

    public int GetLevel() => this.Zdo().GetInt(ZDOVars.s_level, 1);
    public float GetMaxHealth() => this.Zdo().GetFloat(ZDOVars.s_maxHealth, m_health);
    public float GetHealth() => this.Zdo().GetFloat(ZDOVars.s_health, GetMaxHealth());
    public float GetHealthPercentage() => GetHealth() / GetMaxHealth();
    public bool IsDead() => GetHealth() <= 0f;
    public bool IsBoss() => m_boss;
    public bool IsTamed() => this.Zdo().GetBool(ZDOVars.s_tamed);
    public BaseAI GetBaseAI() => GetComponent<BaseAI>();
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public GameObject m_hovering;
    public bool m_placeMode;
    public Inventory m_inventory = new Inventory(8, 4);

    public GameObject GetHoverObject() => m_hovering;
    public bool InPlaceMode() => m_placeMode;
    public string GetPlayerName() => m_name;
    public Inventory GetInventory() => m_inventory;
}

public class BaseAI : MonoBehaviour
{
    public bool m_passiveAggresive;
    public bool m_aggravatable;

    public bool IsAlerted() => this.Zdo().GetBool(ZDOVars.s_alert);
    public bool IsAggravatable() => m_aggravatable;
    public bool IsAggravated() => this.Zdo().GetBool(ZDOVars.s_aggravated);

    // Creatures of different factions are enemies.
    public static bool IsEnemy(Character a, Character b) => a.m_faction != b.m_faction;
}

public class AnimalAI : BaseAI { }

public class Tameable : MonoBehaviour
{
    public bool IsHungry() => this.Zdo().GetBool(ZDOVars.s_hungry);
    public string GetText() => this.Zdo().GetString(ZDOVars.s_tamedName);
    private int GetTameness() => this.Zdo().GetInt(ZDOVars.s_tameness);
    private bool HaveSaddle() => this.Zdo().GetBool(ZDOVars.s_haveSaddle);
}

public class Procreation : MonoBehaviour
{
    public float m_pregnancyDuration = 60f;

    public bool ReadyForProcreation() => this.Zdo().GetBool(ZDOVars.s_readyForProcreation);
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    public class Drop
    {
        public GameObject m_prefab;
    }
}

public class Ragdoll : MonoBehaviour { }
