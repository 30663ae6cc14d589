/*
 * Draws attention to a button (the CIMS button while the crew stands on the landing tile) by
 * sweeping the ShineEffect under it across the button again and again. The sweep moves the
 * effect's Yoffset from -1 (band below the button) to 1 (band above it), then waits before the next
 * one. Stopping puts the band back below the button, out of sight.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace Derelicts
{
    public class ButtonShiner : MonoBehaviour
    {
        public float sweepTime = 0.6f;
        public float interval = 1.2f;

        private ShineEffect _shine;
        private Sequence _sequence;
        private bool _isBlinking;

        public bool IsBlinking
        {
            get { return _isBlinking; }
        }

        public void SetBlinking(bool blinking)
        {
            if (blinking == _isBlinking)
            {
                return;
            }
            _isBlinking = blinking;

            if (_shine == null)
            {
                _shine = GetComponentInChildren<ShineEffect>();
            }

            if (_sequence != null && _sequence.IsActive())
            {
                _sequence.Kill();
            }
            _sequence = null;

            if (_shine == null)
            {
                return;
            }

            _shine.Yoffset = -1f;
            if (blinking)
            {
                var shine = _shine;
                _sequence = DOTween.Sequence();
                _sequence.Append(DOTween.To(() => shine.Yoffset, y => shine.Yoffset = y, 1f, sweepTime).SetEase(Ease.InOutSine));
                _sequence.AppendInterval(interval);
                _sequence.SetLoops(-1);
            }
        }

        private void OnDestroy()
        {
            if (_sequence != null && _sequence.IsActive())
            {
                _sequence.Kill();
            }
        }
    }
}
