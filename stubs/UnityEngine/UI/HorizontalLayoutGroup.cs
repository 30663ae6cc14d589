// Stand-in for UnityEngine.UI.HorizontalLayoutGroup (Unity's uGUI).
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
