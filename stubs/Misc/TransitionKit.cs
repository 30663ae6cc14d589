// Stand-in for Prime31's TransitionKit: the class that the project's TransitionKitDelegate interface names.
// No screen transition is drawn in the stand-in.
namespace Prime31.TransitionKit
{
    public class TransitionKit : UnityEngine.MonoBehaviour
    {
    }
}
