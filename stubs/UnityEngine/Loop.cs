// Stand-in for Unity's player loop: its clock, the keyboard, the screen and the IMGUI event. The host
// runs a frame with Engine.RunFrame, which calls Update and then OnGUI, as a repaint, on every live
// script, the way Unity does once a frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            var scripts = Object.Live.OfType<MonoBehaviour>().ToList();
            foreach (var s in scripts) if (Running(s)) s.Send("Update");
            GUI.BeginFrame();
            foreach (var s in scripts) if (Running(s)) s.Send("OnGUI");
            Input.Pressed.Clear();
        }

        private static bool Running(MonoBehaviour s) => s && s.awoken && s.enabled && s.gameObject.activeInHierarchy;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = unscaledDeltaTime = dt;
            time += dt;
            unscaledTime += dt;
            frameCount++;
        }
    }

    // The host holds keys (Held) or presses them for the next frame only (Pressed).
    public static class Input
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => Held.Contains(key) || Pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum EventType { Repaint = 7 }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type { get; internal set; } = EventType.Repaint;
    }

    public enum KeyCode
    {
        None = 0, Insert = 277,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
    }
}
