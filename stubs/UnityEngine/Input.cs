// Stand-in for Unity's Input: no device; the host or a test may press keys and buttons and move the pointer.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, C = 99 }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3];
        static readonly bool[] buttonsDown = new bool[3];

        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// Always zero here, as no touch device exists; Unity reports the number of current
        /// touches.
        /// </summary>
        public static int touchCount { get { return 0; } }
        /// <summary>
        /// Stored but has no effect here, since no touches are ever reported.
        /// </summary>
        public static bool multiTouchEnabled { get; set; }

        public static Touch GetTouch(int index) { return new Touch(); }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }

        public static void Press(KeyCode key)
        {
            held.Add(key);
            pressed.Add(key);
        }

        public static void Release(KeyCode key) { held.Remove(key); }

        public static void PressMouse(int button)
        {
            buttons[button] = true;
            buttonsDown[button] = true;
        }

        public static void ReleaseMouse(int button) { buttons[button] = false; }

        internal static void EndFrame()
        {
            pressed.Clear();
            for (int i = 0; i < buttonsDown.Length; i++) buttonsDown[i] = false;
        }
    }
}
