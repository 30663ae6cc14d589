/*
 * Binds a Card to a clickable UI panel and animates it. SetCard fills the frame, symbol, value,
 * title, description, source label and status icons, and sets whether the card can be clicked.
 * Left clicks come through the attached Button and raise OnClick. Right clicks arrive through
 * OnPointerClick and are ignored while a position tween runs. Move, MoveAnchorPos, SetScale and
 * SetZoom tween the RectTransform. The shared _scale field is the resting scale that zoom returns
 * to. UpdateRect records the card's bounds in reference-resolution units once a move finishes.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
    public class CardPanel : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Raised from the Button's onClick, which the panel listens to only while it is enabled.
        /// </summary>
        public event Action<CardPanel> OnClick;
        public event Action OnRightClick;

        /// <summary>
        /// Optional. When set, SetZoom asks it whether to keep the zoomed card inside its parent,
        /// and reports every zoom change to it.
        /// </summary>
        public ICardPanelContainer Container { get; set; }

        public Image frame;
        public Image symbol;
        public TextMeshProUGUI value;
        public TextMeshProUGUI title;
        public TextMeshProUGUI description;
        public TextMeshProUGUI source;
        public Image[] statusIcons;
        /// <summary>
        /// Scale used while zoomed. Start overwrites any Inspector value with defaultPopupScale.
        /// </summary>
        public float popupScale;
        /// <summary>
        /// Indexed by the integer value of the card's Type, so the array order must follow that
        /// enum.
        /// </summary>
        public Sprite[] cardFrames;

        /// <summary>
        /// Unscaled panel size. Height and size requests become a uniform scale of this size rather
        /// than a new sizeDelta.
        /// </summary>
        public static Vector2 defaultSize = new Vector2(399, 560);
        public static float defaultPopupScale = 0.85f;

        public bool IsZoomed { get; private set; }
        /// <summary>
        /// Card bounds in reference-resolution units. UpdateRect sets them only when a Move or
        /// MoveAnchorPos finishes, so they lag behind while a tween runs.
        /// </summary>
        public Rect CanvasRect { get; private set; }

        public Card Card { get; private set; }

        private RectTransform _rt;
        private Button _button;
        /// <summary>
        /// Resting scale: zoom animates away from it and back to it, and GetSize multiplies the
        /// default size by it.
        /// </summary>
        private float _scale;
        private Color _originalColor;
        private Color _originalTextColor;
        /// <summary>
        /// Anchored position saved on zoom so that unzooming can return there after any clamping.
        /// </summary>
        private Vector2 _position;
        private int _siblingIndex;
        /// <summary>
        /// Latest position tween. It is checked to block right clicks and killed before a new move
        /// starts.
        /// </summary>
        private Tweener _tweener;

        private void Awake()
        {
            _rt = (RectTransform)transform;
            _button = GetComponent<Button>();
        }

        private void Start()
        {
            // These colors are captured once for SetHighlight(None); a color changed before Start
            // runs is taken as the original.
            _originalColor = frame.color;
            _originalTextColor = title.color;
            popupScale = defaultPopupScale;
        }

        private void OnEnable()
        {
            _button.onClick.AddListener(OnButtonClick);
        }

        private void OnDisable()
        {
            _button.onClick.RemoveListener(OnButtonClick);
        }

        private void OnButtonClick()
        {
            OnClick.SafeInvoke(this);
        }

        public void DisableNavigation()
        {
            var nav = new Navigation();
            nav.mode = Navigation.Mode.None;
            _button.navigation = nav;
        }

        public void SetCard(Card card)
        {
            Card = card;
            frame.sprite = cardFrames[(int)card.Type];

            // Symbol
            Sprite symbolIcon = IconUtility.Instance.GetCardSymbolIcon(card.Symbol);
            // When no icon exists for the symbol, the previous sprite stays.
            if (symbolIcon != null)
            {
                symbol.sprite = symbolIcon;
            }

            string symbolText = string.Empty;
            // The default value color follows the symbol; the attack branch below overrides it
            // with the general damage color.
            value.color = IconUtility.Instance.GetCardSymbolColor(card.Symbol);

            title.text = card.Name;
            description.text = card.Description;

            // The source label shows the equipment name first, then a fixed "Ability" label,
            // otherwise the card type's display name.
            var equipment = card.Source as Equipment;
            var ability = card.Source as CharacterAbility;
            if (equipment != null)
            {
                source.text = ((Equipment)card.Source).Name;
            }
            else if (ability != null)
            {
                source.text = "Ability";
            }
            else
            {
                source.text = card.Type.GetDisplayName();
            }

            // Explicit symbol text wins. Computed damage is shown only for attack cards that have
            // a character; otherwise the value text stays empty.
            if (!string.IsNullOrEmpty(card.SymbolText))
            {
                symbolText = card.SymbolText;
            }
            else if (card.IsAttack && card.Character != null)
            {
                int repeatCount;
                float dmgLow, dmgHigh;
                Stats.CalculateBaseCardDamage(card, card.Character, out repeatCount, out dmgLow, out dmgHigh);

                value.color = IconUtility.Instance.GetCardSymbolColor(CardSymbolType.DamageGeneral);
                bool multiplier = false;
                string dmgText;
                // A range is shown when the high value exceeds the low one, e.g. 4 and 6 give
                // "4-6".
                if (dmgHigh > dmgLow)
                {
                    dmgText = $"{dmgLow}-{dmgHigh}";
                    multiplier = true;
                }
                else
                {
                    dmgText = dmgLow.ToString();
                }

                // Repeat count
                if (repeatCount <= 1)
                {
                    symbolText = dmgText;
                }
                else if (!multiplier)
                {
                    // A single damage value with repeats stays on one line, e.g. repeat 3 and
                    // damage 5 become "3", a small raised "x", then "5".
                    symbolText = $"{repeatCount}<size=60%><voffset=0.3em><space=0.25em>x<space=0.25em></voffset></size>{dmgText}";
                }
                else
                {
                    // A range puts the repeat count on a smaller line above it, e.g. "2x" over
                    // "4-6".
                    symbolText = $"<size=80%>{repeatCount}x</size>\n{dmgText}";
                }
            }
            value.text = symbolText;

            // Status icons
            for (int i = 0; i < statusIcons.Length; ++i)
            {
                // Icon slots are filled in order from the card's list. Slots past the card's icon
                // count are hidden, and card icons beyond the slot count are not shown.
                if (i < card.StatusIcons.Length)
                {
                    statusIcons[i].sprite = IconUtility.Instance.GetStatusIcon(card.StatusIcons[i]);
                    statusIcons[i].gameObject.SetActive(true);
                }
                else
                {
                    statusIcons[i].gameObject.SetActive(false);
                }
            }

            // Card enabled
            _button.interactable = card.Enabled;
            // Disabled cards are non-interactive and drawn at 60% opacity. SetEnabled applies the
            // same pair of values.
            GetComponent<CanvasGroup>().alpha = card.Enabled ? 1f : 0.6f;
        }

        public void SetScale(float scale, bool animated = false)
        {
            _scale = scale;
            // The animated scale tween is not stored in _tweener, so it does not block right
            // clicks.
            if (animated)
            {
                _rt.DOScale(new Vector3(_scale, _scale, 1f), 0.25f);
            }
            else
            {
                _rt.localScale = new Vector3(_scale, _scale, 1f);
            }
        }

        public float GetScale()
        {
            return _scale;
        }

        public void SetHeight(float height, bool animated = false)
        {
            // Only the scale changes while sizeDelta stays at the default. For example, a height
            // of 280 gives scale 0.5, and GetSize then reports 199.5 by 280.
            SetScale(height / defaultSize.y, animated);
            _rt.sizeDelta = defaultSize;
        }

        public Vector2 GetSize()
        {
            return defaultSize * _scale;
        }

        public void SetEnabled(bool enabled)
        {
            _button.interactable = enabled;
            GetComponent<CanvasGroup>().alpha = enabled ? 1f : 0.6f;
        }

        /// <summary>
        /// Highlight and Dim tint the frame, title and description with a single gray. None
        /// restores the colors captured in Start; the value and source texts are never tinted.
        /// </summary>
        public void SetHighlight(CardHighlight type)
        {
            switch (type)
            {
                case CardHighlight.Highlight:
                    {
                        var color = new Color(0.84f, 0.84f, 0.84f);
                        ChangeColor(color, color);
                    }
                    break;
                case CardHighlight.Dim:
                    {
                        var color = new Color(0.5f, 0.5f, 0.5f);
                        ChangeColor(color, color);
                    }
                    break;
                case CardHighlight.None:
                    {
                        ChangeColor(_originalColor, _originalTextColor);
                    }
                    break;
            }
        }

        public void PlayDiscardEffect(Action onComplete)
        {
            // Stop any tweens
            if (_tweener != null && _tweener.IsActive())
            {
                _tweener.Kill();
                _tweener = null;
            }

            // The pivot moves to the center while the anchored position is shifted by the scaled
            // size times the pivot change. The card therefore stays in place and shrinks toward
            // its center. For example, pivot (0,0), size 399x560 and scale 0.5 shift it by (99.75,
            // 140).
            Vector2 pivotShift = new Vector2(0.5f, 0.5f) - _rt.pivot;
            _rt.pivot = new Vector2(0.5f, 0.5f);
            _rt.anchoredPosition += Vector2.Scale(Vector2.Scale(_rt.sizeDelta, _rt.localScale), pivotShift);
            // onComplete fires once the card has scaled to zero; the panel itself is left in
            // place.
            _rt.DOScale(0f, 0.3f).OnComplete(() =>
            {
                onComplete.SafeInvoke();
            });
        }

        public void Move(Rect newPosition, bool animated = true)
        {
            // Stop any tweens
            if (_tweener != null && _tweener.IsActive())
            {
                _tweener.Kill();
            }

            Vector2 pos = new Vector2(newPosition.x, newPosition.y);
            Vector2 size = new Vector2(newPosition.width, newPosition.height);
            // Only the target rect's height sets the scale. Its width is ignored, and its x and y
            // are applied as a world position.
            float newScale = size.y / defaultSize.y;

            if (!animated)
            {
                transform.position = pos;
                SetScale(newScale);
                UpdateRect();
            }
            else
            {
                // Position and scale tween together over 0.5 s. _scale is set at once so GetScale
                // and GetSize already report the target, while CanvasRect waits for the scale
                // tween to finish.
                _tweener = transform.DOMove(pos, 0.5f).SetEase(Ease.OutQuad);
                _scale = newScale;
                _rt.DOScale(_scale, 0.5f).SetEase(Ease.OutQuad).OnComplete(UpdateRect);
            }
        }

        public void MoveAnchorPos(Vector2 pos, bool animated = true, Action callback = null)
        {
            // Stop any tweens
            if (_tweener != null && _tweener.IsActive())
            {
                _tweener.Kill();
            }

            if (!animated)
            {
                _rt.anchoredPosition = pos;
                UpdateRect();
                callback.SafeInvoke();
            }
            else
            {
                // CanvasRect is refreshed and the callback runs only on completion, so a tween
                // killed by a later move skips both.
                _tweener = _rt.DOAnchorPos(pos, 0.25f).SetEase(Ease.OutQuad).OnComplete(() =>
                {
                    UpdateRect();
                    callback.SafeInvoke();
                });
            }
        }

        public void SetZoom(bool zoom)
        {
            IsZoomed = zoom;
            // Zoom scales between popupScale and the resting _scale over 0.1 s, whatever the
            // container is.
            _rt.DOScale(IsZoomed ? popupScale : _scale, 0.1f);
            AudioManager.PlayUISound(IsZoomed ? "Card Zoom" : "Card Unzoom");

            // If card is inside a panel, don't bleed out of the panel
            if (Container != null && Container.KeepCardPanelInside())
            {
                if (zoom)
                {
                    // After it zooms, it won't fit. Take into account the new position
                    _position = _rt.anchoredPosition;
                    RectTransform parentRect = transform.parent as RectTransform;
                    Rect rect = (transform.parent as RectTransform).rect;
                    Vector2 panelSize = UIHelpers.GetRectTransformSize(parentRect);
                    // The parent rect's center is shifted right by the parent's width times its
                    // pivot x, measuring the bounds from the parent's left edge. For example, a
                    // pivot of 0.5 on an 800-wide panel moves the center by 400.
                    rect.center = new Vector2(rect.center.x + (panelSize.x * parentRect.pivot.x), rect.center.y);
                    // Half the zoomed width, e.g. 0.85 × 399 / 2 ≈ 169.6.
                    float halfCardWidth = popupScale * defaultSize.x * 0.5f;
                    if (_rt.anchoredPosition.x - halfCardWidth < rect.xMin)
                    {
                        _tweener = _rt.DOAnchorPosX(halfCardWidth, 0.1f);
                    }

                    // Both checks read the position from before the tween; if both overflow, the
                    // second tween replaces the first in _tweener.
                    if (_rt.anchoredPosition.x + halfCardWidth > rect.xMax)
                    {
                        _tweener = _rt.DOAnchorPosX(rect.xMax - halfCardWidth, 0.1f);
                    }
                }
                else
                {
                    // Restore original position
                    _tweener = _rt.DOAnchorPos(_position, 0.1f);
                }
            }

            if (Container != null)
            {
                // The container hears about every zoom change, clamped or not.
                Container.CardPanelChangedZoom(this, IsZoomed);
            }
        }

        private void UpdateRect()
        {
            // Update position rect
            Vector3[] corners = new Vector3[4];
            // Corner 0 is bottom-left and corner 2 is top-right.
            _rt.GetWorldCorners(corners);
            Vector2 referenceResolution = UIManager.ReferenceResolution;
            Rect rect = new Rect();
            Canvas canvas = transform.root.GetComponent<Canvas>();
            // On a camera-space canvas the world corners are projected to screen pixels; otherwise
            // they are used as screen pixels directly.
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                corners[0] = canvas.worldCamera.WorldToScreenPoint(corners[0]);
                corners[2] = canvas.worldCamera.WorldToScreenPoint(corners[2]);
            }
            // Pixels are rescaled to the reference resolution. For example, x = 960 on a 1920-wide
            // screen with a 1280-wide reference gives 640.
            rect.min = new Vector2(corners[0].x / Screen.width * referenceResolution.x, corners[0].y / Screen.height * referenceResolution.y);
            rect.max = new Vector2(corners[2].x / Screen.width * referenceResolution.x, corners[2].y / Screen.height * referenceResolution.y);
            CanvasRect = rect;
        }

        public void OnPointerClick(PointerEventData data)
        {
            // Ignore clicks while animating the card
            if (_tweener != null && _tweener.IsActive())
            {
                return;
            }

            // Only right clicks are handled here; left clicks reach OnClick through the Button.
            if (data.button == PointerEventData.InputButton.Right)
            {
                OnRightClick.SafeInvoke();
            }
        }

        /// <summary>
        /// Color the card's frame and texts.
        /// </summary>
        private void ChangeColor(Color color, Color textColor)
        {
            frame.color = color;
            title.color = textColor;
            description.color = textColor;
        }
    }
}
