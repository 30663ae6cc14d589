// Stand-in for UnityEngine.RenderMode: how a Canvas is rendered.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1
    }
}
