/*
 * Shows short text messages one at a time in a panel that slides in from the right. ShowText
 * queues a message and starts the RunQueue coroutine if it is not running. The coroutine shows
 * each message for its duration or until the panel is clicked, then hides the panel once the queue
 * is empty. The resting position is read on the first ShowText call and is the target of both
 * slide animations.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{

    /// <summary>
    /// Slides generic text in from the side of the screen. These messages can be queued and shown 
    /// automatically or manually dismissed.
    /// </summary>
    public class AlertPopup : MonoBehaviour, IPointerClickHandler
    {
        public TextMeshProUGUI content;
        public float defaultDuration = 3.0f;
        public float maxWidth = 480;

        // State
        public bool IsVisible { get; private set; }

        private RectTransform _rt;
        private Vector2 _position;
        private Queue<AlertInfo> _alertQueue = new Queue<AlertInfo>();
        private Coroutine _queueRoutine;
        private bool _wasContinuePressed;

        public void ShowText(string message, float duration = 0)
        {
            // The resting position is captured lazily on the first call, before any tween has
            // moved the panel.
            if (_rt == null)
            {
                _rt = transform as RectTransform;
                _position = _rt.anchoredPosition;
            }

            // Queue the new text message
            var info = new AlertInfo
            {
                content = message,
                duration = duration > 0 ? duration : defaultDuration
            };
            // A duration of zero or less falls back to defaultDuration, so ShowText("x") stays up
            // for 3 seconds by default.
            _alertQueue.Enqueue(info);

            // Start the queue runner if it's not
            if (_queueRoutine == null)
            {
                // The object is activated first, because Unity cannot start a coroutine on an
                // inactive GameObject.
                gameObject.SetActive(true);
                _queueRoutine = StartCoroutine(RunQueue());
            }
        }

        private void Show()
        {
            gameObject.SetActive(true);
            IsVisible = true;
            // Kills any running tween, such as an unfinished hide slide, before jumping 500 units
            // right and sliding back in.
            _rt.DOKill();
            _rt.anchoredPosition = _position + new Vector2(500, 0);
            _rt.DOAnchorPosX(_position.x, 0.3f).SetEase(Ease.OutSine);
        }

        public void Hide()
        {
            if (!IsVisible) return;
            IsVisible = false;
            _rt.DOAnchorPosX(_position.x + 500, 0.3f).SetEase(Ease.InBack)
                .OnComplete(() => gameObject.SetActive(false));
        }

        public void OnPointerClick(PointerEventData data)
        {
            _wasContinuePressed = true;
        }

        private void SetContent(AlertInfo info)
        {
            content.text = info.content;

            Vector2 prefValues = content.GetPreferredValues();
            LayoutElement le = content.GetComponent<LayoutElement>();
            // Width fits the text plus 24 units of padding, capped at maxWidth: preferred 300
            // gives 324, preferred 600 gives 480.
            le.preferredWidth = Mathf.Min(prefValues.x + 24, maxWidth);

            // A new message replacing a visible one shakes the panel instead of sliding it in
            // again.
            if (IsVisible)
            {
                _rt.DOPunchPosition(new Vector3(
                    Random.Range(-24.0f, 24.0f), Random.Range(-24.0f, 24.0f)), .25f, 10);
            }
        }

        private IEnumerator RunQueue()
        {
            while (_alertQueue.Count > 0)
            {
                var info = _alertQueue.Dequeue();
                SetContent(info);
                if (!IsVisible) Show();

                float wait = info.duration;
                // A click ends the wait early. The flag is then reset so the next message gets its
                // full time.
                while (wait > 0 && !_wasContinuePressed)
                {
                    yield return null;
                    wait -= Time.deltaTime;
                }
                _wasContinuePressed = false;
            }

            // Cleared before hiding so the next ShowText starts a new runner.
            _queueRoutine = null;
            Hide();
        }

        public class AlertInfo
        {
            public string content;
            public float duration;
        }
    }
}
