/*
 * Tips a unit's view onto its side while it is knocked down and restores the saved rotation
 * afterwards. The base Cleanup is held back until that return tween finishes.
 */
using UnityEngine;
using DG.Tweening;

namespace Derelicts
{
    public class UnitKnockdownEffect : UnitEffectView
    {
        private Quaternion _oldRotation;

        public UnitKnockdownEffect() : base()
        {

        }

        public override void Setup(CombatUnit unit)
        {
            base.Setup(unit);
            _oldRotation = _unit.View.transform.rotation;
            _unit.View.transform.DORotate(new Vector3(0, 0, 90), 1.0f).SetEase(Ease.OutBounce);
        }

        public override void Cleanup()
        {
            // The animation is registered as running before the 1.25-second tween and reported
            // complete in OnComplete. base.Cleanup runs only after that report.
            AnimationManager.Instance.AnimationStart(this.gameObject);
            _unit.View.transform.DORotateQuaternion(_oldRotation, 1.25f).SetEase(Ease.InQuart).OnComplete(() => {
                AnimationManager.Instance.AnimationComplete(this.gameObject);
                {
                    base.Cleanup();
                }
            });
        }
    }
}
