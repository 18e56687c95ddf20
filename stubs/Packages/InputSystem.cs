// Stand-in for the Unity engine (not the engine): Input System keyboard, controls, actions, callback contexts and PlayerInput.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace
    }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public partial class ButtonControl
    {
        internal bool held;
        internal int downFrame = -1;
        public bool isPressed => Keyboard.Sync() && held;
        public bool wasPressedThisFrame => Keyboard.Sync() && downFrame == Time.frameCount;
    }

    public partial class KeyControl : ButtonControl
    {
        internal KeyControl() { }
    }

    public partial class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        internal readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public KeyControl this[Key key] => keys.TryGetValue(key, out var k) ? k : keys[key] = new KeyControl();

        public KeyControl qKey => this[Key.Q];

        // Host part: press (true) or release (false) a key; the change belongs to the next frame
        // stepped (Engine.Step advances Time.frameCount before running it).
        public void SetKey(Key key, bool pressed)
        {
            Sync();
            var k = this[key];
            if (k.held == pressed) return;
            k.held = pressed;
            if (pressed) k.downFrame = Time.frameCount + 1;
        }

        // Frame count going back means Engine.Reset ran: keys from before are released.
        static int lastFrame;
        internal static bool Sync()
        {
            if (Time.frameCount < lastFrame) current.ReleaseAll();
            lastFrame = Time.frameCount;
            return true;
        }

        // Host part: release every key and forget past presses (between tests / scenes).
        public void ReleaseAll() { foreach (var k in keys.Values) { k.held = false; k.downFrame = -1; } }
    }

    // The player's input component; the host hands it the actions while it is enabled.
    public class PlayerInput : MonoBehaviour { }

    public partial class InputAction
    {
        public partial struct CallbackContext
        {
            object value;
            public InputActionPhase phase { get; private set; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public T ReadValue<T>() where T : struct
            {
                if (value is T t) return t;
                if (typeof(T) == typeof(float) && value is bool b) return (T)(object)(b ? 1f : 0f);
                if (typeof(T) == typeof(bool) && value is float f) return (T)(object)(f >= 0.5f);
                return default;
            }

            // Host part: a context as the Input System would hand it to an action callback.
            public static CallbackContext ForHost(InputActionPhase phase, object value = null)
                => new CallbackContext { phase = phase, value = value };
        }
    }
}
