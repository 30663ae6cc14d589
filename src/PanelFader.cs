/*
 * Fades a panel in or out through the CanvasGroup on the same object. Showing activates the object
 * first (a panel that was inactive starts from transparent), hiding deactivates it once the fade
 * has finished. OnFadeStart is raised when a fade begins and OnFadeComplete when it ends, both with
 * the direction, and the caller's callback runs after OnFadeComplete. A new Show stops the running
 * fade, whose callback then never runs.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Derelicts
{
    [RequireComponent(typeof(CanvasGroup))]
    public class PanelFader : MonoBehaviour
    {
        [SerializeField]
        private float _fadeTime = 0.25f;

        private CanvasGroup _canvasGroup;
        private Tweener _fader;

        public event Action<bool> OnFadeStart;
        public event Action<bool> OnFadeComplete;

        public void Show(bool show, Action onComplete = null)
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }

            if (_fader != null && _fader.IsActive())
            {
                _fader.Kill();
            }
            _fader = null;

            if (show)
            {
                if (!gameObject.activeSelf)
                {
                    _canvasGroup.alpha = 0f;
                    gameObject.SetActive(true);
                }
            }
            else if (!gameObject.activeSelf)
            {
                // Already hidden: there is nothing to fade, so the fade ends at once.
                _canvasGroup.alpha = 0f;
                OnFadeStart.SafeInvoke(false);
                OnFadeComplete.SafeInvoke(false);
                onComplete.SafeInvoke();
                return;
            }

            OnFadeStart.SafeInvoke(show);
            _fader = _canvasGroup.DOFade(show ? 1f : 0f, _fadeTime).OnComplete(() =>
            {
                _fader = null;
                if (this == null)
                {
                    // Destroyed while fading.
                    return;
                }
                if (!show)
                {
                    gameObject.SetActive(false);
                }
                OnFadeComplete.SafeInvoke(show);
                onComplete.SafeInvoke();
            });
        }
    }
}
