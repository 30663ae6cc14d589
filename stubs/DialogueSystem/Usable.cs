// Stand-in for the Dialogue System's Usable component (the game declares delegates taking one).
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class Usable : MonoBehaviour
    {
    }
}
