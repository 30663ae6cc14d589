/*
 * Spaces out text popups above this object: ShowPopup queues entries and starts one coroutine that
 * shows them through CombatUIManager at least timeBetweenPopups apart, then clears its handle so a
 * later call starts it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    public class TextPopupQueue : MonoBehaviour
    {
        public float timeBetweenPopups = 0.75f;
        public Vector2 offset;

        Queue<TextPopup> _textPopups;
        Coroutine _popupQueueCoroutine;
        float _lastPopupTime;


        /// <summary>
        /// Inside this class TextPopup means this queued text and colour, not the popup component.
        /// </summary>
        struct TextPopup
        {
            public string text;
            public Color color;
        }


        void Awake()
        {
            _textPopups = new Queue<TextPopup>();
        }


        public void ShowPopup(string text, Color color)
        {
            _textPopups.Enqueue(new TextPopup() { text = text, color = color });

            if (_popupQueueCoroutine == null)
                _popupQueueCoroutine = StartCoroutine(ShowQueuedPopups());
        }

        IEnumerator ShowQueuedPopups()
        {
            while (_textPopups.Count > 0)
            {
                if (Time.time - _lastPopupTime < timeBetweenPopups)
                    yield return new WaitForSeconds(timeBetweenPopups - (Time.time - _lastPopupTime));

                var popup = _textPopups.Dequeue();
                CombatUIManager.Instance.ShowPopup(transform.position + (Vector3)offset, popup.text, popup.color, true);

                _lastPopupTime = Time.time;
                yield return null;
            }
            _popupQueueCoroutine = null;
        }
    }
}
