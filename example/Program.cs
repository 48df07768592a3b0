// Starts Hugin as the loader and the game would, puts a creature, a chest and an item in front of the
// player, and prints what the panel draws for each, then presses the toggle key.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using static Host;

// A fresh config file each run, so the toggle below always starts from the default.
Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "config");
if (Directory.Exists(Paths.ConfigPath)) Directory.Delete(Paths.ConfigPath, true);
StartPlugins();

foreach (var (token, word) in new[] { ("enemy_greyling", "Greyling"), ("piece_chestwood", "Chest"), ("item_wood", "Wood"), ("item_stone", "Stone"), ("item_trophy_greyling", "Greyling trophy"), ("item_resin", "Resin") })
    Localization.instance.AddWord(token, word);
var wood = Item("Wood", "$item_wood");
wood.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize = 50;
wood.GetComponent<ItemDrop>().m_itemData.m_shared.m_weight = 2f;
var stone = Item("Stone", "$item_stone");
var resin = Item("Resin", "$item_resin");
var trophy = Item("TrophyGreyling", "$item_trophy_greyling", ItemDrop.ItemData.ItemType.Trophie);
StartGame(new[] { "Greyling", "piece_chest_wood", "Wood", "Stone", "Resin", "TrophyGreyling" }.Select(Prefab), new[] { wood, stone, resin, trophy });

// A two-star greyling, hurt, weak to fire and resisting pierce, that drops resin and its trophy.
var greyling = Spawn("Greyling", new Vector3(0f, 1f, 6f), typeof(Character), typeof(BaseAI), typeof(CharacterDrop));
var c = greyling.GetComponent<Character>();
c.m_name = "$enemy_greyling";
c.m_health = 40f;
c.m_damageModifiers.m_fire = HitData.DamageModifier.Weak;
c.m_damageModifiers.m_pierce = HitData.DamageModifier.Resistant;
greyling.Zdo().Set(ZDOVars.s_health, 27.5f);
greyling.Zdo().Set(ZDOVars.s_level, 3);
greyling.GetComponent<CharacterDrop>().m_drops.AddRange(new[] { resin, trophy }.Select(p => new CharacterDrop.Drop { m_prefab = p }));

// A wooden chest holding wood and stone.
var chest = Spawn("piece_chest_wood", new Vector3(4f, 1f, 0f), typeof(Piece), typeof(Container), typeof(WearNTear));
chest.GetComponent<Piece>().m_name = "$piece_chestwood";
chest.GetComponent<Container>().m_name = "$piece_chestwood";
chest.GetComponent<Container>().GetInventory().AddItem(wood.GetComponent<ItemDrop>().m_itemData);
chest.GetComponent<Container>().GetInventory().AddItem(stone.GetComponent<ItemDrop>().m_itemData);

// Twelve pieces of wood on the ground.
var pile = Spawn("Wood", new Vector3(-3f, 0.5f, 0f), typeof(ItemDrop));
pile.GetComponent<ItemDrop>().m_itemData = new ItemDrop.ItemData { m_shared = wood.GetComponent<ItemDrop>().m_itemData.m_shared, m_stack = 12, m_dropPrefab = wood };

foreach (var thing in new[] { greyling, chest, pile })
{
    LookAt(thing);
    Frames();
    System.Console.WriteLine($"Looking at {thing.name}:");
    Texts().ForEach(t => System.Console.WriteLine("  " + t));
    Input.Held.Add(KeyCode.LeftAlt);
    Frames(2);
    System.Console.WriteLine("  with Alt held:");
    Texts().ForEach(t => System.Console.WriteLine("    " + t));
    Input.Held.Clear();
}

Input.Pressed.Add(KeyCode.Insert);
Frames(1);
System.Console.WriteLine("After Insert, the config file says: " + File.ReadLines(Path.Combine(Paths.ConfigPath, "Hugin.cfg")).First(l => l.StartsWith("Show panel")));
