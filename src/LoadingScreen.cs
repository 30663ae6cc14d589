/*
 * Fades a canvas in or out over one second, enabling the Canvas before fading in and disabling it
 * after fading out, and then invokes the callback.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
	public class LoadingScreen : MonoBehaviour
	{
		private Canvas _canvas;
		private CanvasGroup _canvasGroup;
		private Tweener _fader;

		private void Awake()
		{
			_canvas = GetComponent<Canvas>();
			_canvasGroup = GetComponent<CanvasGroup>();
		}

		public void Show(bool show, System.Action callback)
		{
			// Kills a running fade first. In DOTween, Kill does not fire OnComplete, so the
			// interrupted fade's callback is dropped.
			if (_fader != null && _fader.IsActive())
			{
				_fader.Kill();
			}

			if (show)
			{
				_canvas.enabled = true;
				_canvasGroup.alpha = 0;
				_fader = _canvasGroup.DOFade(1, 1).OnComplete(() => callback.SafeInvoke());
			}
			else
			{
				_fader = _canvasGroup.DOFade(0, 1).OnComplete(() =>
				{
					_canvas.enabled = false;
					callback.SafeInvoke();
				});
			}
		}
	}
}
