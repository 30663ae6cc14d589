// Stand-in for UnityEngine.UI.MaskableGraphic (Unity's uGUI): the base of Image, Text and TextMeshPro's text.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
