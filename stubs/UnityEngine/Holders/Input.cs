// Stand-in for UnityEngine.Input: no device is present, so no key or mouse button is ever pressed. The mouse
// position stays where it was last set (the host or a test may set it).
namespace UnityEngine
{
    public class Input
    {
        private static Vector3 s_mousePosition;

        public static Vector3 mousePosition
        {
            get { return s_mousePosition; }
            set { s_mousePosition = value; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }
    }
}
