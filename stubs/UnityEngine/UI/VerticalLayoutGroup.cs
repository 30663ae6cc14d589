// Stand-in for UnityEngine.UI.VerticalLayoutGroup (Unity's uGUI).
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
