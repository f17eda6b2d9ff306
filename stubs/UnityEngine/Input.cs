// Stand-in for Unity's engine (UnityEngine): input fed by the driver, screen, and immediate-mode GUI with a record of what was drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    // Fed between frames (PressKey, SetAxis, SetButton, SetPointer); what was fed applies at the next frame's start.
    public sealed class Input
    {
        static HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), pendHeld = new HashSet<string>(), latch = new HashSet<string>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        static Vector3 pendMouse;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// An axis that was never set gives 0 here; Unity throws an ArgumentException for an axis
        /// name that its input settings do not define.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
        public static bool GetKeyDown(KeyCode key) => down.Contains("k" + key);
        public static bool GetButton(string buttonName) => held.Contains("b" + buttonName);
        public static bool GetButtonDown(string buttonName) => down.Contains("b" + buttonName);
        public static bool GetMouseButtonDown(int button) => down.Contains("m" + button);

        public static void PressKey(KeyCode k) => latch.Add("k" + k);
        public static void SetAxis(string name, float v) => axes[name] = v;
        public static void SetButton(string name, bool held) => Set("b" + name, held);
        // screenPos is in screen coordinates as Input.mousePosition (origin bottom left); GUI rects have their origin top left.
        public static void SetPointer(Vector2 screenPos, bool down) { pendMouse = screenPos; Set("m0", down); }
        static void Set(string k, bool h) { if (!h) pendHeld.Remove(k); else if (pendHeld.Add(k)) latch.Add(k); }
        internal static void Apply()
        {
            down = new HashSet<string>(latch);
            held = new HashSet<string>(pendHeld); held.UnionWith(latch);
            latch.Clear();
            mousePosition = pendMouse;
        }
        internal static void Reset()
        {
            held.Clear(); down.Clear(); pendHeld.Clear(); latch.Clear(); axes.Clear();
            pendMouse = mousePosition = Vector3.zero; simulateMouseWithTouches = true;
        }
    }

    public sealed class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1, SystemSetting = -2;
    }

    public sealed class GUIStyle { }

    // The stand-in calls OnGUI once a frame: that call is the repaint.
    public enum EventType { Repaint }

    public sealed class Event
    {
        public static Event current { get; } = new Event();
        public EventType type => EventType.Repaint;
    }

    public class GUI
    {
        static List<(Rect rect, string label)> buttons = new List<(Rect, string)>();
        static List<(Rect rect, string name)> textures = new List<(Rect, string)>();
        public static Color color { get; set; } = Color.white;
        public static List<(Rect rect, string label)> LastButtons { get; private set; } = new List<(Rect, string)>();
        public static List<(Rect rect, string name)> LastTextures { get; private set; } = new List<(Rect, string)>();

        public static bool Button(Rect position, string text) => Button(position, text, null);
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            buttons.Add((position, text));
            Vector3 m = Input.mousePosition;
            // This returns true in the frame the pointer went down inside the rect, with y flipped
            // from screen space: a pointer at y 700 on a 720-high screen tests GUI y 20. Unity's
            // button reports the click on release, and it uses the style, which this stub ignores.
            return Input.GetMouseButtonDown(0) && position.Contains(new Vector2(m.x, Screen.height - m.y));
        }
        public static void DrawTexture(Rect position, Texture image) => textures.Add((position, image is null ? null : image.name));
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => DrawTexture(position, image);
        internal static void Begin() { buttons = new List<(Rect, string)>(); textures = new List<(Rect, string)>(); }
        internal static void End() { LastButtons = buttons; LastTextures = textures; color = Color.white; }
        internal static void Reset() { Begin(); End(); }
    }
}
