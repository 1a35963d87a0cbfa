// Stand-in for UnityEngine.Input and UnityEngine.KeyCode (Unity engine, not available here): keeps the key,
// mouse-button, joystick-button and axis states that the host sets with the stand-in-only setters below. A state
// holds until the host changes it and is seen from the next frame start (BeginFrame), where the Down edges are taken.
using System.Collections.Generic;

namespace UnityEngine {
    public static class Input {
        static readonly HashSet<KeyCode> set = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), was = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> setAxes = new Dictionary<string, float>(), axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !was.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        // Stand-in only: the host's input. Mouse buttons are KeyCode.Mouse0.., joystick buttons KeyCode.JoystickButton0..;
        // axes by name: "Mouse X", "Mouse Y", "Mouse ScrollWheel", and the gamepad's "Left Stick X" ... (see Rewired/Maps.cs).
        public static void SetKey(KeyCode key, bool down) { if (down) set.Add(key); else set.Remove(key); }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetAxisRaw(string axisName, float value) => setAxes[axisName] = value;

        internal static IEnumerable<KeyCode> heldKeys => held;

        internal static void BeginFrame() {
            was.Clear(); was.UnionWith(held);
            held.Clear(); held.UnionWith(set);
            axes.Clear();
            foreach (var a in setAxes) axes[a.Key] = a.Value;
        }

        internal static void Reset() {
            set.Clear(); held.Clear(); was.Clear(); setAxes.Clear(); axes.Clear();
            Rewired.ReInput.Reset();
        }
    }

    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45,
        Period = 46, Slash = 47, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19
    }
}
