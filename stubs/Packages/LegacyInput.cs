// Stand-in for the Unity engine (not the engine): legacy Input and KeyCode, reading the Input System key state.
using System;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static partial class Input
    {
        static KeyControl Control(KeyCode code)
        {
            string n = code.ToString();
            n = n.StartsWith("Alpha") ? "Digit" + n.Substring(5) : n == "Return" ? "Enter" : n.Replace("Control", "Ctrl");
            return Enum.TryParse(n, out Key key) && key != Key.None ? Keyboard.current[key] : null;
        }

        public static bool GetKeyDown(KeyCode key) => Control(key)?.wasPressedThisFrame ?? false;
    }
}
