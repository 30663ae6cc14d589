// Stand-in for UnityEngine.ICanvasRaycastFilter: lets a UI element refine whether a screen point hits it.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
