// Stand-in for UnityEngine.Input: keys pressed through Input.PressKey read as down during the next frame; the mouse
// position is a plain value the start program sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public class Input
    {
        private static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>That key reads as GetKeyDown/GetKey true during the next Engine.Frame().</summary>
        public static void PressKey(KeyCode key) => s_Pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetKey(KeyCode key) => s_Down.Contains(key);

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Down.UnionWith(s_Pressed);
            s_Pressed.Clear();
        }

        internal static void EndFrame() => s_Down.Clear();

        internal static void Clear()
        {
            s_Pressed.Clear();
            s_Down.Clear();
            mousePosition = default;
        }
    }
}
