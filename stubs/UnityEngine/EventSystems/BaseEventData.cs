// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity's uGUI): the data passed to event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
