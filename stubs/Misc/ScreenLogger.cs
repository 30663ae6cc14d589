// Stand-in for the Screen Logger plug-in (AClockworkBerry): the on-screen log toggle. Nothing is drawn;
// the game's log goes to the console through Debug.
namespace AClockworkBerry
{
    public class ScreenLogger
    {
        private static ScreenLogger _instance;

        public static ScreenLogger Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScreenLogger();
                }
                return _instance;
            }
        }

        public bool ShowLog { get; set; }
    }
}
