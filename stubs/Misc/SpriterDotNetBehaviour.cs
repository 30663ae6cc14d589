// Stand-in for the SpriterDotNet Unity binding (SpriterDotNetUnity): the component on a unit's view that
// plays its Spriter animation. It holds its sorting order, its child sprite objects and an animator whose
// colour animation can be switched off; nothing is animated or drawn.
using System;

namespace SpriterDotNetUnity
{
    public class SpriterDotNetBehaviour : UnityEngine.MonoBehaviour
    {
        public int SortingOrder;
        public ChildData ChildData = new ChildData();

        private UnityAnimator _animator = new UnityAnimator();

        public UnityAnimator Animator
        {
            get { return _animator; }
        }
    }

    [Serializable]
    public class ChildData
    {
        public UnityEngine.GameObject[] Sprites = new UnityEngine.GameObject[0];
    }

    public class UnityAnimator
    {
        public UnityAnimator()
        {
            AnimateColors = true;
        }

        public bool AnimateColors { get; set; }
    }
}
