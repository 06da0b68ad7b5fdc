// Stand-in of the Unity engine's Input (keys, mouse, buttons, axes, touches), just what the Welnerix
// scripts call. It is not Unity: the host sets the state through the Set* methods before each
// Engine.Frame, and a press or release set since the last frame shows as Down or Up for that frame.
// Also in this file: CrossPlatformInput.CrossPlatformInputManager, a small working replacement of
// outside code the scripts use (the Sample Assets' cross-platform input), reading this Input.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
        static readonly HashSet<string> heldButtons = new HashSet<string>(), pressedButtons = new HashSet<string>(), releasedButtons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] m_touches = new Touch[0];
        static Vector3 lastMouse;
        static bool mouseKnown;

        // The keys and mouse buttons of Unity's default input axes.
        static readonly Dictionary<string, KeyCode[]> buttonKeys = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
            { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } },
            { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter } },
            { "Cancel", new[] { KeyCode.Escape } },
        };

        // --- Set by the host ---
        public static void SetKey(KeyCode key, bool down) { Set(held, pressed, released, key, down); }
        public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
        public static void SetMousePosition(Vector3 position)
        {
            if (!mouseKnown) { mouseKnown = true; lastMouse = position; }
            mousePosition = position;
        }
        /// <summary>Holds or lets go a named button directly (its default keys work as well).</summary>
        public static void SetButton(string name, bool down) { Set(heldButtons, pressedButtons, releasedButtons, name, down); }
        /// <summary>Gives an axis a value that GetAxis returns until ClearAxis, in place of its keys.</summary>
        public static void SetAxis(string name, float value) { axes[name] = value; }
        public static void ClearAxis(string name) { axes.Remove(name); }
        /// <summary>The touches of this frame, phases included.</summary>
        public static void SetTouches(params Touch[] touches) { m_touches = touches != null ? (Touch[])touches.Clone() : new Touch[0]; }

        static void Set<T>(HashSet<T> on, HashSet<T> down, HashSet<T> up, T item, bool value)
        {
            if (value && on.Add(item)) down.Add(item);
            if (!value && on.Remove(item)) up.Add(item);
        }

        internal static void EndFrame() { lastMouse = mousePosition; pressed.Clear(); released.Clear(); pressedButtons.Clear(); releasedButtons.Clear(); }
        internal static void Reset()
        {
            EndFrame(); held.Clear(); heldButtons.Clear(); axes.Clear();
            m_touches = new Touch[0];
            mousePosition = lastMouse = Vector3.zero;
            mouseKnown = false;
        }

        // --- Read by the scripts ---
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        static KeyCode[] Keys(string button) { KeyCode[] k; return buttonKeys.TryGetValue(button, out k) ? k : new KeyCode[0]; }
        public static bool GetButton(string name) { return heldButtons.Contains(name) || Keys(name).Any(GetKey); }
        public static bool GetButtonDown(string name) { return pressedButtons.Contains(name) || Keys(name).Any(GetKeyDown); }
        public static bool GetButtonUp(string name) { return releasedButtons.Contains(name) || Keys(name).Any(GetKeyUp); }

        /// <summary>The value set for the axis; else "Horizontal" from A/D or the arrows and "Vertical" from W/S or the arrows
        /// (unsmoothed), "Mouse X"/"Mouse Y" from the mouse's move since the last frame in pixels times 0.1 (Unity's default sensitivity); else 0.</summary>
        public static float GetAxis(string name)
        {
            float v;
            if (axes.TryGetValue(name, out v)) return v;
            if (name == "Horizontal") return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
            if (name == "Vertical") return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
            if (name == "Mouse X") return (mousePosition.x - lastMouse.x) * 0.1f;
            if (name == "Mouse Y") return (mousePosition.y - lastMouse.y) * 0.1f;
            return 0f;
        }
        static float Pair(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        public static Touch[] touches { get { return (Touch[])m_touches.Clone(); } }
        public static int touchCount { get { return m_touches.Length; } }
        public static Touch GetTouch(int index) { return m_touches[index]; }
    }
}

namespace CrossPlatformInput
{
    /// <summary>Small working replacement of outside code: the cross-platform input reads the engine's Input.</summary>
    public static class CrossPlatformInputManager
    {
        public static float GetAxis(string name) { return UnityEngine.Input.GetAxis(name); }
    }
}
