// Stand-in for UnityEngine.Screen: a 1920x1080 screen at 60 Hz until SetResolution sets another size.
namespace UnityEngine
{
    public sealed class Screen
    {
        private static int s_width = 1920;
        private static int s_height = 1080;
        private static bool s_fullScreen = true;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
        }

        /// <summary>
        /// The resolutions the display supports: the current one only.
        /// </summary>
        public static Resolution[] resolutions
        {
            get
            {
                var current = new Resolution();
                current.width = s_width;
                current.height = s_height;
                current.refreshRate = 60;
                return new[] { current };
            }
        }
    }
}
