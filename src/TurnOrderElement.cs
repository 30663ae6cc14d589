/*
 * One portrait in the turn order bar: it shows a unit's portrait, name and rounded initiative,
 * keeps the initiative text current from global stat events, and reports pointer enter and exit
 * through OnElementPointer. Size, scale and position changes run as DOTween tweens, each killing
 * the running tween of its kind before starting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

namespace Derelicts
{
    public class TurnOrderElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        const float tweenDuration = 0.4f;

        public Image initiativeFrame;
        public TextMeshProUGUI initiativeText;
        public Color activeColor;
        public Color inactiveColor;
        public System.Action<TurnOrderElement, bool> OnElementPointer;

        RectTransform _rt;
        Image _portrait;
        TextMeshProUGUI _unitName;
        Image _unitArrow;
        /// <summary>
        /// Shared by SetSize and SetScale, so starting either cancels a running tween of the other.
        /// </summary>
        Tweener _sizeTweener;
        Tweener _positionTweener;

        CombatUnit _unit;
        public CombatUnit Unit
        {
            set 
            { 
                _unit = value;
                // Needs a unit with Stats; initiative is rounded through Stats.RoundToInt and
                // rewritten whenever stats or modifiers of this unit change.
                initiativeText.text = Stats.RoundToInt(_unit.Stats[StatType.Initiative]).ToString();
            }
            get => _unit;
        }
        public Sprite Portrait { set => _portrait.sprite = value; }
        public string UnitName { set => _unitName.text = value; }
        public bool WasMovedToNextRound { get; set; }


        void Awake()
        {
            _rt = transform as RectTransform;
            _portrait = transform.Find("Portrait").GetComponent<Image>();
            _unitName = transform.Find("UnitName").GetComponent<TextMeshProUGUI>();
            _unitArrow = transform.Find("UnitArrow").GetComponent<Image>();
            // Arrow starts hidden until ShowArrow(true).
            _unitArrow.enabled = false;
        }

        void Start()
        {
            // Subscribed in Start, so events raised before the first frame are missed; OnDestroy
            // removes the same handlers.
            Events.OnStatsChanged += OnStatsChanged;
            Events.OnStatModifierAdded += OnStatModifiersChanged;
            Events.OnStatModifierRemoved += OnStatModifiersChanged;
        }
        void OnDestroy()
        {
            Events.OnStatsChanged -= OnStatsChanged;
            Events.OnStatModifierAdded -= OnStatModifiersChanged;
            Events.OnStatModifierRemoved -= OnStatModifiersChanged;
        }


        public void SetActive(bool active)
        {
            // Only tints the portrait; the GameObject's active state is untouched.
            _portrait.color = active ? activeColor : inactiveColor;
        }
        public void ShowArrow(bool show)
        {
            _unitArrow.enabled = show;
        }


        public void SetSize(Vector2 size, bool animated = true)
        {
            if (_sizeTweener != null && _sizeTweener.IsActive())
                _sizeTweener.Kill();

            if (animated)
                _sizeTweener = _rt.DOSizeDelta(size, tweenDuration).SetEase(Ease.OutQuad);
            else
                _rt.sizeDelta = size;
        }
        public void SetScale(Vector3 size, bool animated = true)
        {
            if (_sizeTweener != null && _sizeTweener.IsActive())
                _sizeTweener.Kill();

            if (animated)
                _sizeTweener = _rt.DOScale(size, tweenDuration).SetEase(Ease.OutQuad);
            else
                _rt.localScale = size;
        }

        /// <summary>
        /// Animated moves tween only X; Y changes only when not animated or through the hop.
        /// toNextRound adds a hop of 100 units up and back, 0.4 seconds in total, alongside the X
        /// tween.
        /// </summary>
        public void Move(Vector2 pos, bool animated = true, bool toNextRound = false)
        {
            if (_positionTweener != null && _positionTweener.IsActive())
                _positionTweener.Kill();

            if (animated)
            {
                _positionTweener = _rt.DOAnchorPosX(pos.x, tweenDuration).SetEase(Ease.OutQuad);

                if (toNextRound)
                {
                    // The hop sequence is not stored in _positionTweener, so a later Move kills
                    // only the X tween.
                    var seq = DOTween.Sequence();
                    seq.Append(_rt.DOAnchorPosY(pos.y + 100f, 0.2f));
                    seq.Append(_rt.DOAnchorPosY(pos.y, 0.2f));
                }
            }
            else
                _rt.anchoredPosition = pos;
        }


        public void OnPointerEnter(PointerEventData data)
        {
            OnElementPointer.SafeInvoke(this, true);
        }

        public void OnPointerExit(PointerEventData data)
        {
            OnElementPointer.SafeInvoke(this, false);
        }



        void OnStatsChanged(CombatUnit unit)
        {
            if (_unit == unit)
                initiativeText.text = Stats.RoundToInt(_unit.Stats[StatType.Initiative]).ToString();
        }
        /// <summary>
        /// Any modifier change for this unit re-reads initiative, whatever stat the modifier
        /// touches.
        /// </summary>
        void OnStatModifiersChanged(CombatUnit unit, StatModifier modifier)
        {
            if (_unit == unit)
                initiativeText.text = Stats.RoundToInt(_unit.Stats[StatType.Initiative]).ToString();
        }
    }
}
