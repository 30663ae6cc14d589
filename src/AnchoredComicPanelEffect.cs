/*
 * Shows a one-off sprite effect in a comic panel, placed against the panel, the first attacker, a
 * defender or the defenders' average feet position. PlaceEffect loads and tints the sprite, hides
 * it, and subscribes DelayedPlace to the panel's OnAnimationsStarted event. When that event fires,
 * DelayedPlace unsubscribes itself, parents or positions the transform by EffectData.AnchorType,
 * adds offsets, scale and sorting settings, and only then enables the sprite. _panel and _target
 * carry the PlaceEffect arguments over to that later call, and EffectData must be set before
 * PlaceEffect runs.
 */
using UnityEngine;

namespace Derelicts
{
    public class AnchoredComicPanelEffect : MonoBehaviour, IComicPanelEffect
    {
        /// <summary>
        /// Kept from PlaceEffect so the event handler, which takes no arguments, can reach the
        /// panel and unsubscribe from it.
        /// </summary>
        private ComicPanel _panel;
        /// <summary>
        /// Optional explicit defender; when null, the Defender case falls back to the panel's first
        /// defender view.
        /// </summary>
        private UnitView _target;

        /// <summary>
        /// Read by both PlaceEffect and DelayedPlace, so it has to be assigned before PlaceEffect
        /// is called.
        /// </summary>
        public ComicPanelEffect EffectData { get; set; }

        public void PlaceEffect(Attack attack, ComicPanel panel, UnitView target = null)
        {
            _panel = panel;
            _target = target;

            // Hide until DelayedPlace is called and un-parents and positions the effect
            SpriteRenderer sprite = GetComponent<SpriteRenderer>();
            sprite.sprite = ComicPanelEffectManager.LoadEffect(EffectData.Filename);
            sprite.color = EffectData.Color;
            sprite.enabled = false;

            // Placement waits for this event; if the panel never raises it, the sprite stays
            // disabled.
            panel.OnAnimationsStarted += DelayedPlace;
        }

        private void DelayedPlace()
        {
            // Unsubscribing first makes the handler run only once per PlaceEffect, even if the
            // panel raises the event again.
            _panel.OnAnimationsStarted -= DelayedPlace;

            SpriteRenderer sprite = GetComponent<SpriteRenderer>();
            Transform anchor;

            // Fallback sorting layer; the attacker and defender cases replace it, and a non-empty
            // FixedLayer overrides any of them at the end.
            string defaultLayer = "ComicPanelForeground";

            switch (EffectData.AnchorType)
            {
                case AnchorType.Panel:
                    if (!string.IsNullOrEmpty(EffectData.AnchorName))
                    {
                        // If no child of that name exists, the effect stays unparented and keeps
                        // its current position.
                        anchor = _panel.transform.Find(EffectData.AnchorName);
                        if (anchor != null)
                            transform.SetParent(anchor, false);
                    }
                    // If no anchor name, use panel camera's position and rotation post-hack
                    else
                    {
                        transform.position = _panel.UnitCameraBasePosition;
                        // Ignore z - it's twitchy since SortingOrder was at 200 and 2017.1 beta versions
                        transform.rotation = Quaternion.Euler(_panel.UnitCamera.transform.rotation.eulerAngles.x,
                                                              transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
                    }
                    break;
                case AnchorType.Attacker:
                    // Only the first attacker view is used, even when the panel holds several.
                    anchor = _panel.AttackerViews[0].FindSpriterAnchor(EffectData.AnchorName);
                    if (anchor != null)
                    {
                        transform.SetParent(anchor, false);
                        SetFlip(_panel.AttackerViews[0], true);
                    }
                    sprite.sortingOrder = 5;
                    defaultLayer = "ComicPanelAttackerEffects";
                    break;
                case AnchorType.Defender:
                    // An explicit target passed to PlaceEffect takes priority over the first
                    // defender view.
                    UnitView target = _target != null ? _target : _panel.DefenderViews[0];
                    anchor = target.FindSpriterAnchor(EffectData.AnchorName);
                    if (anchor != null)
                    {
                        transform.SetParent(anchor, false);
                        SetFlip(target, true);
                    }
                    // If no anchor name, use sprite bounds and panel camera's position and rotation post-hack
                    else
                    {
                        // Bounds center is in world space, so the effect is placed in world space
                        // rather than parented.
                        Bounds bounds = target.GetBounds();
                        transform.position = bounds.center;
                        // Ignore z - it's twitchy since SortingOrder was at 200 and 2017.1 beta versions
                        transform.rotation = Quaternion.Euler(_panel.UnitCamera.transform.rotation.eulerAngles.x,
                                                              transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
                        SetFlip(target, false);
                    }
                    defaultLayer = "ComicPanelDefenderEffects";
                    break;
                case AnchorType.DefendersCenter:
                    // Average all defenders' feet anchor points, or position panel base position
                    Vector3 position = Vector3.zero;
                    int anchorCnt = 0;
                    // Defenders without a feet anchor are skipped. Example: feet at (1,0,2) and
                    // (3,0,4) average to (2,0,3); with no anchors at all, the panel's BasePosition
                    // is used.
                    foreach (UnitView unitView in _panel.DefenderViews)
                    {
                        Transform feetAnchor = unitView.FindSpriterAnchor("FEET ANCHOR");
                        if (feetAnchor != null)
                        {
                            position += feetAnchor.transform.position;
                            anchorCnt++;
                        }
                    }
                    if (anchorCnt == 0)
                        transform.position = _panel.BasePosition;
                    else
                    {
                        position /= anchorCnt;
                        transform.position = position;
                    }
                    transform.rotation = Quaternion.Euler(_panel.UnitCamera.transform.rotation.eulerAngles.x,
                                                          transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
                    // Guards the index, since the loop above also handles an empty defender list.
                    if (_panel.DefenderViews.Count > 0)
                        SetFlip(_panel.DefenderViews[0], false);
                    defaultLayer = "ComicPanelDefenderEffects";
                    break;
            }

            // Applied after any parenting, in world space; the Vector2 casts give z = 0, so only x
            // and y move.
            transform.position += (Vector3)EffectData.FixedOffset;
            // insideUnitCircle returns a point within radius 1, so the offset lands anywhere
            // within RandomOffsetRadius of the anchor.
            transform.position += (Vector3)(Random.insideUnitCircle * EffectData.RandomOffsetRadius);

            // A zero Scale keeps the existing scale. Otherwise the x sign is kept so a flip from
            // SetFlip survives: localScale.x -1 with Scale (2,3) gives (-2,3,1).
            if (EffectData.Scale != Vector2.zero)
                transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x) * EffectData.Scale.x,
                                                   EffectData.Scale.y, 1.0f);

            if (string.IsNullOrEmpty(EffectData.FixedLayer))
                sprite.sortingLayerName = defaultLayer;
            else
                sprite.sortingLayerName = EffectData.FixedLayer;
            sprite.sortingOrder = EffectData.SortingOrder;

            // The sprite becomes visible only here, after its final position and layer are set.
            sprite.enabled = true;
        }

        /// <summary>
        /// Parented effects turn 180 degrees around z and keep their x scale. Unparented ones keep
        /// x scale for player units and negate it for any other team, so x 1.5 becomes -1.5.
        /// </summary>
        private void SetFlip(UnitView view, bool parented)
        {
            int flipX = 1;

            if (parented)
            {
                // Not sure the actual math to figure out how to Rotate so that it'll be flipped 180 in local space here
                transform.Rotate(0.0f, 0.0f, 180.0f);
            }
            else
            {
                flipX = view.Unit.Team == CombatTeam.Player ? 1 : -1;
            }

            transform.localScale = new Vector3(flipX * transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }
}
