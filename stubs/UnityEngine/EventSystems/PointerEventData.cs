// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity's uGUI): which mouse button a pointer event is for.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1
        }

        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
    }
}
