// Stand-in for UnityEngine.Cursor: holds whether the cursor is shown.
namespace UnityEngine
{
    public class Cursor
    {
        private static bool s_visible = true;

        public static bool visible
        {
            get { return s_visible; }
            set { s_visible = value; }
        }
    }
}
