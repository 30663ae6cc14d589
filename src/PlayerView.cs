/*
 * Moves and animates the player's sprite on the map with DOTween. Each move method snaps instantly
 * when given no callback, and tweens otherwise, calling back when done. BlinkingMovement fades the
 * sprite to a flash tint, then to clear while moving, then back. The visibility methods share _seq
 * and _isKillCalled: VisibilitySwitchingOn fades an icon out and then starts an endless loop that
 * swaps the player and icon. KillVisibilitySwitching stops that loop and restores both colours,
 * even if called before the loop starts.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace Derelicts {
    public class PlayerView : MonoBehaviour {

        private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// Public, so its value comes from the Inspector; it is scaled by flashDuration in
        /// BlinkingMovement.
        /// </summary>
        public float moveDuration;

        private Sequence _seq;
        private bool _isKillCalled;
        /// <summary>
        /// Duration of a middle step of a path; the first and last steps use 1 second instead.
        /// </summary>
        private float _duration = 0.5f;
        /// <summary>
        /// Applied in Start and used as the "visible" colour every time a fade restores the sprite.
        /// </summary>
        private Color _origColor = Color.black;

        public float flashDuration = 1.0f;
        /// <summary>
        /// A fraction of flashDuration, like the durations below; with flashDuration at 1 each
        /// value is in seconds, e.g. 0.15 s to go to the flash tint.
        /// </summary>
        public float waitBeforeBringingToVisible;

        private Color _flashColor = new Color(219f / 255f, 222f / 255f, 225f / 255f);
        public float goWhiteDuration = 0.15f;
        public float waitAsWhiteDuration = 0.1f;
        public float turnInvisibleDuration = 0.15f;
        public float bringToVisible = 0.25f;
        public float waitBeforeAnotherTweenDuration = 0.15f;

        /// <summary>
        /// Length of each of the four steps in the visibility loop, so one full cycle lasts 2.4 s.
        /// </summary>
        private float underlyingIconFlashingVisibilityDuration = 0.6f;

        void Start() {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _spriteRenderer.color = _origColor;
        }

        /// <summary>
        /// Z is always replaced with -0.2, so every position is placed at the same depth whatever z
        /// the caller passes.
        /// </summary>
        public void Move(Vector3 position, Action callback = null) {
            Vector3 newPos = new Vector3(position.x, position.y, -0.2f);
            if (callback == null) { 
                transform.position = newPos;
            }
            else {
                transform.DOMove(newPos, 1f)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => { 
                        callback.Invoke();
                    });
            }
        }

        /// <summary>
        /// Easing depends on where the step sits in a path of length last. With last = 4, index 0
        /// eases in over 1 s, index 3 eases out over 1 s, and indices 1 and 2 move linearly in 0.5
        /// s. With last = 1 the first branch wins, so a single step only eases in.
        /// </summary>
        public void Move(Vector3 position, int index, int last, Action callback = null) {
            Vector3 newPos = new Vector3(position.x, position.y, -0.2f);
            if (callback == null) {
                transform.position = newPos;
            }
            else {
                Ease easeType = Ease.Linear;

                // Steps in a path.
                if (index == 0) {
                    transform.DOMove(newPos, 1f)
                        .SetEase(Ease.InSine)
                        .OnComplete(() => {
                            callback.Invoke();
                        });
                }
                else if (index == last - 1) {
                    transform.DOMove(newPos, 1f)
                        .SetEase(Ease.OutSine)
                        .OnComplete(() => {
                            callback.Invoke();
                        });
                }
                else {
                    transform.DOMove(newPos, _duration)
                        .SetEase(easeType)
                        .OnComplete(() => {
                            callback.Invoke();
                        });
                }
            }
        }

        /// <summary>
        /// Builds a timeline. With flashDuration 1 it goes to the flash tint in 0.15 s, holds for
        /// 0.1 s, then fades to clear over 0.15 s. The move and the fade back to _origColor are
        /// joined, so they start together with the fade to clear, the fade back after its own
        /// delay. A final 0.15 s interval is added before the callback runs.
        /// </summary>
        public void BlinkingMovement(Vector3 position, Action callback = null) {
            Vector3 newPos = new Vector3(position.x, position.y, -0.2f);
            if (callback == null) {
                transform.position = newPos;
            }
            else {
                var sequence = DOTween.Sequence();
                sequence.Append(
                    DOTween.To(() => _spriteRenderer.color, (c) => _spriteRenderer.color = c, _flashColor, flashDuration * goWhiteDuration)
                        .SetEase(Ease.InSine)
                    );

                sequence.AppendInterval(flashDuration * waitAsWhiteDuration);

                sequence.Append(
                    DOTween.To(() => _spriteRenderer.color, (c) => _spriteRenderer.color = c, Color.clear, flashDuration * turnInvisibleDuration)
                        .SetEase(Ease.InSine)
                    );

                // Join starts this tween at the same time as the fade to clear, so the sprite
                // moves while it is disappearing.
                sequence.Join(
                    transform.DOMove(newPos, flashDuration * moveDuration)
                    );

                sequence.Join(
                    DOTween.To(() => _spriteRenderer.color, (c) => _spriteRenderer.color = c, _origColor, flashDuration * bringToVisible)
                        .SetEase(Ease.OutSine)
                        .SetDelay(flashDuration * waitBeforeBringingToVisible)
                    );

                // AppendInterval returns the sequence itself, so OnComplete attaches to the whole
                // sequence and the callback fires after everything, including the trailing pause.
                sequence.AppendInterval(flashDuration * waitBeforeAnotherTweenDuration)
                        .OnComplete(() => {
                            callback.Invoke();
                        });
            }
        }

        /// <summary>
        /// Clearing the kill flag here lets a new start work after an earlier kill. If the icon is
        /// already fully clear, no tween is made and the loop is not started.
        /// </summary>
        public void VisibilitySwitchingOn(SpriteRenderer iconSR, Action callback = null) {
            _isKillCalled = false;
            if (iconSR.color != Color.clear) {
                DOTween.To(() => iconSR.color, (c) => iconSR.color = c, Color.clear, underlyingIconFlashingVisibilityDuration)
                    .SetEase(Ease.InSine)
                    .OnComplete(() => {
                        VisibilitySwitchWithIcon(iconSR);
                    });
            }
        }

        /// <summary>
        /// Kills any previous loop before building a new one, so two loops never tween the same
        /// colours at once. If a kill was requested while the icon was fading out, it restores the
        /// player colour and a white icon instead of starting a loop.
        /// </summary>
        public void VisibilitySwitchWithIcon(SpriteRenderer iconSR) {
            if (!_isKillCalled) {
                if (_seq != null) {
                    _seq.Kill();
                }
                _seq = DOTween.Sequence();

                _seq.Append(
                    DOTween.To(() => _spriteRenderer.color, (c) => _spriteRenderer.color = c, Color.clear, underlyingIconFlashingVisibilityDuration)
                        .SetEase(Ease.InSine)
                    );

                _seq.Append(
                    DOTween.To(() => iconSR.color, (c) => iconSR.color = c, Color.white, underlyingIconFlashingVisibilityDuration)
                        .SetEase(Ease.OutSine)
                    );

                _seq.Append(
                    DOTween.To(() => iconSR.color, (c) => iconSR.color = c, Color.clear, underlyingIconFlashingVisibilityDuration)
                        .SetEase(Ease.OutSine)
                    );

                _seq.Append(
                    DOTween.To(() => _spriteRenderer.color, (c) => _spriteRenderer.color = c, _origColor, underlyingIconFlashingVisibilityDuration)
                        .SetEase(Ease.OutSine)
                    );

                // -1 makes the four steps repeat without end, so only Kill stops them.
                _seq.SetLoops(-1);
            }
            else {
                _spriteRenderer.color = _origColor;
                iconSR.color = Color.white;
            }
        }

        public void KillVisibilitySwitching(SpriteRenderer iconSR) {
            // The flag is set before the null check so that a fade still running from
            // VisibilitySwitchingOn sees it on completion and restores colours instead of starting
            // the loop.
            _isKillCalled = true;
            if (_seq != null) {
                _spriteRenderer.color = _origColor;
                iconSR.color = Color.white;
                _seq.Kill();
            }
        }
    };
}
