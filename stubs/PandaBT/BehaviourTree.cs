// Stand-in for Panda BT (behaviour-tree plug-in): the base component of PandaBehaviour and the home of the
// nested types the game names (UpdateOrder, InspectorGuiData).
using UnityEngine;

namespace Panda
{
    public abstract class BehaviourTree : MonoBehaviour
    {
        public enum UpdateOrder
        {
            Update = 0,
            Manual = 3
        }

        /// <summary>Editor display state of a script; nothing reads it here.</summary>
        [System.Serializable]
        public class InspectorGuiData
        {
        }
    }
}
