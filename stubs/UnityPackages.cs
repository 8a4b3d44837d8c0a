// Stand-in for Unity's Input System (UnityEngine.InputSystem) and Localization (UnityEngine.Localization) packages,
// not those packages: written from ItemRecipes' callers. The host presses keys and picks the locale.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backspace, Escape,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new();
        internal readonly HashSet<Key> pressed = new();
        public Controls.KeyControl this[Key key] => new(key.ToString(), pressed.Contains(key));

        // The host's part: the key goes down in the next frame and is up again after it.
        public void Press(Key key) => pressed.Add(key);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl
    {
        internal KeyControl(string displayName, bool wasPressedThisFrame)
        {
            this.displayName = displayName;
            this.wasPressedThisFrame = wasPressedThisFrame;
        }
        public string displayName { get; }
        public bool wasPressedThisFrame { get; }
    }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;
        public string Code { get; }
    }

    public sealed class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; private set; }
        public static Locale CreateLocale(string code) => new() { name = code, Identifier = new LocaleIdentifier(code) };
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static Locale SelectedLocale { get; set; }
    }
}
