// The host's part, played with the stand-ins: the loader starts the plug-ins, the game comes up in its
// order (start screen, world, local player with a camera), things are put in the world and frames run.
// The example and the tests both use it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

internal static class Host
{
    internal static Player Player;
    internal static GameCamera Camera;
    internal static ObjectDB Items;

    // Hugin.dll, then any other plug-in assemblies, started as the loader starts them.
    internal static void StartPlugins(params string[] others) =>
        Chainloader.Start(new[] { Path.Combine(AppContext.BaseDirectory, "Hugin.dll") }.Concat(others).ToArray());

    // The start screen, then the world with the scene's prefabs and the item database, then the player.
    internal static void StartGame(IEnumerable<GameObject> prefabs, IEnumerable<GameObject> items)
    {
        new GameObject("_GameMain").AddComponent<FejdStartup>();
        var world = new GameObject("_ZNetScene");
        // Inactive while the lists are filled, so Awake sees them, as a loaded scene's objects do.
        world.SetActive(false);
        world.AddComponent<ZNetScene>().m_prefabs.AddRange(prefabs);
        Items = world.AddComponent<ObjectDB>();
        Items.m_items.AddRange(items);
        world.AddComponent<ZNet>();
        world.AddComponent<ZoneSystem>();
        world.AddComponent<EnemyHud>();
        world.SetActive(true);

        Player = new GameObject("Player").AddComponent<Player>();
        Player.m_name = "Ragnar";
        Player.m_faction = Character.Faction.Players;
        Player.m_localPlayer = Player;
        var body = new GameObject("Body", typeof(SphereCollider));
        body.transform.parent = Player.transform;
        body.transform.position = new Vector3(0f, 1f, 0f);
        Camera = new GameObject("Main Camera").AddComponent<GameCamera>();
        Camera.transform.position = new Vector3(0f, 1.6f, 0f);
    }

    // A prefab is kept inactive, as the game keeps its templates.
    internal static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    internal static GameObject Item(string prefab, string token, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
    {
        var go = Prefab(prefab);
        var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = token;
        shared.m_itemType = type;
        shared.m_icons = new[] { Icon(prefab) };
        return go;
    }

    internal static Sprite Icon(string name)
    {
        var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    // An instance of a prefab in the world, networked and with a collider the view ray can cross.
    internal static GameObject Spawn(string prefab, Vector3 at, params Type[] components)
    {
        var go = new GameObject(prefab + "(Clone)", new[] { typeof(ZNetView), typeof(SphereCollider) }.Concat(components).ToArray());
        go.transform.position = at;
        go.GetComponent<ZNetView>().GetZDO().SetPrefab(prefab.GetStableHashCode());
        return go;
    }

    internal static ZDO Zdo(this GameObject go) => go.GetComponent<ZNetView>().GetZDO();

    internal static void LookAt(GameObject go) =>
        Camera.transform.forward = (go.transform.position - Camera.transform.position).normalized;

    // Enough frames at 60 a second for the panel to describe its target and fade in.
    internal static void Frames(int count = 30)
    {
        for (var i = 0; i < count; i++) Engine.RunFrame();
    }

    // The text the last frame drew, in drawing order.
    internal static List<string> Texts() => GUI.Drawn.Where(d => !string.IsNullOrEmpty(d.text)).Select(d => d.text).ToList();
}
