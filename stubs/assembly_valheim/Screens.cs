// Stand-in for the game's camera, HUD and screens (Valheim's assembly_valheim): the host sets whether
// each has the screen, and the enemy HUD's health bars.
using System.Collections.Generic;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public bool m_freeFly;

    private void Awake() { instance = this; }

    public static bool InFreeFly() => instance != null && instance.m_freeFly;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focus;

    private void Awake() { instance = this; }

    public bool HasFocus() => m_focus;
}

public static class Hud
{
    public static bool m_userHidden;
    public static bool IsUserHidden() => m_userHidden;
}

public static class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class Minimap
{
    public static bool m_open;
    public static bool IsOpen() => m_open;
}

public static class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class StoreGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class EnemyHud : MonoBehaviour
{
    public static EnemyHud instance;
    private readonly Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    // One creature's health display; m_gui holds a "Health" RectTransform under a Canvas.
    public class HudData
    {
        public GameObject m_gui;
    }

    private void Awake() { instance = this; }
}
