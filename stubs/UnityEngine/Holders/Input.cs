// Stand-in for UnityEngine.Input: no device is present. A caller (the tests) sets the mouse position and
// presses keys and mouse buttons for the next frame: during that frame the key or button went down and is
// held, on the frame after it the mouse button is released (GetMouseButtonUp) and nothing is pressed again.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Input
    {
        private static Vector3 s_mousePosition;
        private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        private static readonly HashSet<int> s_mouseButtons = new HashSet<int>();
        private static readonly HashSet<int> s_releasedMouseButtons = new HashSet<int>();

        public static Vector3 mousePosition
        {
            get { return s_mousePosition; }
            set { s_mousePosition = value; }
        }

        /// <summary>Host-facing: the key goes down for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            s_keys.Add(key);
        }

        /// <summary>Host-facing: the mouse button (0 left, 1 right, 2 middle) goes down for the next frame.</summary>
        public static void PressMouseButton(int button)
        {
            s_mouseButtons.Add(button);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        /// <summary>Held: a press lasts its one frame, so the same as GetKeyDown.</summary>
        public static bool GetKey(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_mouseButtons.Contains(button);
        }

        /// <summary>Held: a press lasts its one frame, so the same as GetMouseButtonDown.</summary>
        public static bool GetMouseButton(int button)
        {
            return s_mouseButtons.Contains(button);
        }

        /// <summary>Released this frame: the button was pressed for the frame before.</summary>
        public static bool GetMouseButtonUp(int button)
        {
            return s_releasedMouseButtons.Contains(button);
        }

        // The frame loop releases the presses after the frame they were made for; the next frame reports the release.
        internal static void EndFrame()
        {
            s_releasedMouseButtons.Clear();
            s_releasedMouseButtons.UnionWith(s_mouseButtons);
            s_keys.Clear();
            s_mouseButtons.Clear();
        }

        // For tests: nothing pressed, the mouse back at the origin.
        internal static void Reset()
        {
            EndFrame();
            s_releasedMouseButtons.Clear();
            s_mousePosition = Vector3.zero;
        }
    }
}
