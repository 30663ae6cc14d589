/*
 * Runs a unit's on-screen HUD: shield and health fill gauges with number labels, a target arrow,
 * and a status icon row taken from the same object in Awake. Initialize mirrors the layout for
 * left-side units and hands the unit to the icon row, so it must follow Awake. Move keeps the HUD
 * over a world position each time it is called. SetShieldsHealth either sets gauges and labels at
 * once or tweens them with DOTween over 0.5 seconds. OnDestroy kills any running tweens.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
	public class UnitHUD : MonoBehaviour
	{
		public Vector2 iconRowOffset;

		public float baseAlpha = 0.5f;

		public CanvasGroup canvasGroup;
		public Image shields;
		public TextMeshProUGUI shieldAmount;
		public Color shieldAmountColor;
		public Image shieldBorder;
		public Image health;
		public TextMeshProUGUI healthAmount;
		public Color healthAmountColor;
		public Image arrow;

		/// <summary>
		/// Value currently shown in the label, written by the tween setter so the next tween starts
		/// from what is on screen.
		/// </summary>
		private float _displayedShields;
		private float _displayedHealth;
		/// <summary>
		/// Set by HideShields and never cleared in this class, so SetShieldsHealth then skips every
		/// shield element.
		/// </summary>
		private bool _isShieldless;

		private Tweener _shieldTweener;
		private Tweener _healthTweener;
		private Tweener _shieldTextTweener;
		private Tweener _healthTextTweener;


		public StatusIconRow Icons { get; private set; }

		private void Awake()
		{
			Icons = GetComponent<StatusIconRow>();
		}

		/// <summary>
		/// Kills active tweens so their setters and OnComplete callbacks don't write to images or
		/// texts that are being destroyed.
		/// </summary>
		private void OnDestroy()
		{
			if (_shieldTweener != null && _shieldTweener.IsActive())
				_shieldTweener.Kill();
			if (_shieldTextTweener != null && _shieldTextTweener.IsActive())
				_shieldTextTweener.Kill();
			if (_healthTweener != null && _healthTweener.IsActive())
				_healthTweener.Kill();
			if (_healthTextTweener != null && _healthTextTweener.IsActive())
				_healthTextTweener.Kill();
		}

		public void Initialize(bool leftSide, CombatUnit unit)
		{
			Vector2 offset = iconRowOffset;
			if (leftSide)
			{
				// Left-side HUDs mirror the icon row offset, so (40, 10) becomes (-40, 10), and
				// every UIFlippable child is flipped horizontally.
				offset.x = -offset.x;
				UIFlippable[] flips = GetComponentsInChildren<UIFlippable>();
				foreach (UIFlippable flip in flips)
					flip.Horizontal = true;
			}
			Icons.SetAnchor(offset, leftSide);
			Icons.Unit = unit;
		}

		public void HideShields()
		{
			_isShieldless = true;
			// Walks the siblings of the health label under their shared parent and hides each one
			// whose name starts with "Shield".
			foreach (Transform t in healthAmount.transform.parent)
			{
				if (t.name.StartsWith("Shield"))
					t.gameObject.SetActive(false);
			}
		}

		public void ShowArrow(bool show)
		{
			arrow.enabled = show;
		}

		public void Move(Vector3 worldPos)
		{
			RectTransform rect = (RectTransform)transform;
			// Convert world position to viewport position, adjust for screenScale, move HUD to corresponding canvas coordinates
			Vector3 viewportPos = CombatUIManager.Instance.BattlefieldCamera.WorldToViewportPoint(worldPos);
			// Viewport coordinates run 0 to 1, so with screenScale (1920,1080) a viewport point
			// (0.5,0.25) becomes canvas position (960,270).
			Vector2 canvasPos = new Vector2(viewportPos.x * CombatUIManager.Instance.screenScale.x, viewportPos.y * CombatUIManager.Instance.screenScale.y);
			rect.anchoredPosition = canvasPos;
		}

		public void SetShieldsHealth(float newShields, float maxShields,
									 float newHealth, float maxHealth, bool animated = true)
		{
			// Shields fill at most 0.75 of their gauge: 50 of 100 gives 0.375. Health uses the
			// full 0 to 1 range. A zero max gives NaN or infinity through float division.
			float newShieldAmount = newShields / maxShields * 0.75f;
			float newHealthAmount = newHealth / maxHealth;

			// Shortcut for setting the health / shields without the animation, used for initializing
			if (animated)
			{
				if (!_isShieldless)
				{
					// If changing this gauge from 0, enable the gauge outline so it doesn't look like there isn't anything there
					if (shields.fillAmount == 0.0f && newShieldAmount > 0.0f)
						shieldBorder.enabled = true;
					// Shields gauge tweens
					_shieldTweener = shields.DOFillAmount(newShieldAmount, 0.5f).SetEase(Ease.Linear).OnComplete(
										() => shieldBorder.enabled = newShields > 0.0f);
					// Labels show the floored tweened value, so a drop from 12 to 7 counts through
					// 11, 10 and so on.
					_shieldTextTweener = DOTween.To(() => _displayedShields, s =>
					{
						_displayedShields = s;
						shieldAmount.text = Mathf.FloorToInt(s).ToString();
					}, newShields, 0.5f).SetEase(Ease.Linear);
				}

				// Health gauge tweens
				_healthTweener = health.DOFillAmount(newHealthAmount, 0.5f).SetEase(Ease.Linear);
				_healthTextTweener = DOTween.To(() => _displayedHealth, h =>
				{
					_displayedHealth = h;
					healthAmount.text = Mathf.FloorToInt(h).ToString();
				}, newHealth, 0.5f).SetEase(Ease.Linear);
			}
			else
			{
				if (!_isShieldless)
				{
					shields.fillAmount = newShieldAmount;
					_displayedShields = newShields;
					// Unlike the tweened labels, these use ToString without flooring, so
					// fractional values show their decimals.
					shieldAmount.text = newShields.ToString();
					shieldBorder.enabled = newShields > 0.0f;
				}
				health.fillAmount = newHealthAmount;
				_displayedHealth = newHealth;
				healthAmount.text = newHealth.ToString();
			}
		}

		public void SetHighlight(bool highlight)
		{
			// Unhighlighted gauges are tinted 0.8 grey. Multiplying a Color by 0.8 also scales its
			// alpha, so the text becomes slightly transparent too.
			Color dark = new Color(0.8f, 0.8f, 0.8f, 1.0f);
			Transform gauges = healthAmount.transform.parent;
			foreach (Image image in gauges.GetComponentsInChildren<Image>())
				image.color = highlight ? Color.white : dark;
			shieldAmount.color = highlight ? shieldAmountColor : shieldAmountColor * 0.8f;
			healthAmount.color = highlight ? healthAmountColor : healthAmountColor * 0.8f;
		}

		public void SetAlpha(float a)
		{
			canvasGroup.alpha = a;
		}
	}
}
