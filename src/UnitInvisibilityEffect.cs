/*
 * Fades a unit's sprites to partial transparency while the effect lasts and back to opaque when it
 * ends. Setup must run before Cleanup, because Cleanup reads the _unit stored by the base Setup.
 */
using UnityEngine;
using DG.Tweening;

namespace Derelicts
{
    public class UnitInvisibilityEffect : UnitEffectView
    {
        public UnitInvisibilityEffect() : base()
        {

        }

        public override void Setup(CombatUnit unit)
        {
            base.Setup(unit);
            var sde = unit.View.GetComponent<SpriterDotNetUnity.SpriterDotNetBehaviour>();
            // Colour animation stays switched off while the fade holds and is switched back on in
            // Cleanup.
            sde.Animator.AnimateColors = false;

            SpriteRenderer[] renderers = unit.View.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer renderer in renderers)
            {
                // Each child SpriteRenderer tweens to alpha 0.35 over one second, and nothing
                // waits for the tween.
                renderer.DOFade(0.35f, 1f);
            }
        }

        public override void Cleanup()
        {
            var sde = _unit.View.GetComponent<SpriterDotNetUnity.SpriterDotNetBehaviour>();
            sde.Animator.AnimateColors = true;

            SpriteRenderer[] renderers = _unit.View.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer renderer in renderers)
            {
                renderer.DOFade(1, 1f);
            }

            base.Cleanup();
        }
    }
}
