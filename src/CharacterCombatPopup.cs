/*
 * The combat screen's character sheet for one unit, opened from CombatUIManager: the unit's info
 * (portrait, name, level, health and shields) and its running effects and modifiers. While open it
 * follows stat and modifier changes of its unit. Show(false) closes it and forgets the unit, which
 * is how CombatUIManager tells an open popup from a closed one.
 */
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Derelicts
{
    /// <summary>
    /// Shows one combat unit's info panel and a text list of its tick effects and stat modifiers,
    /// and redraws both whenever a stat, modifier or effect-tick event names that unit. Show(true)
    /// activates the popup, brings it to the front, attaches the event handlers and fades it in if
    /// a CanvasGroup is present; Show(false) detaches them, clears Unit and deactivates. SetUnit
    /// stores the unit and draws it at once, because Show itself never redraws. A subscription flag
    /// keeps repeated Show calls and OnDestroy from attaching or detaching the handlers twice.
    /// </summary>
    public class CharacterCombatPopup : MonoBehaviour
    {
        public CharacterInfoPanel infoPanel;
        public TextMeshProUGUI effectsText;
        public float fadeDuration = 0.15f;

        /// <summary>
        /// True while the four handlers are attached; Subscribe compares against it, so calling
        /// Show(true) twice does not add each handler twice.
        /// </summary>
        private bool _subscribed;

        public CombatUnit Unit { get; private set; }

        public void Show(bool show)
        {
            if (show)
            {
                gameObject.SetActive(true);
                transform.SetAsLastSibling();
                Subscribe(true);

                CanvasGroup group = GetComponent<CanvasGroup>();
                if (group != null)
                {
                    group.alpha = 0f;
                    group.DOFade(1f, fadeDuration);
                }
            }
            else
            {
                Subscribe(false);
                Unit = null;
                gameObject.SetActive(false);
            }
        }

        public void SetUnit(CombatUnit unit)
        {
            Unit = unit;
            Refresh();
        }

        private void OnDestroy()
        {
            // Without this, the events would keep a handler that points at a destroyed popup; if
            // Show(false) already ran, the call does nothing.
            Subscribe(false);
        }

        private void Subscribe(bool subscribe)
        {
            if (subscribe == _subscribed)
            {
                return;
            }
            _subscribed = subscribe;

            if (subscribe)
            {
                Events.OnStatsChanged += OnStatsChanged;
                Events.OnStatModifierAdded += OnStatModifierChanged;
                Events.OnStatModifierRemoved += OnStatModifierChanged;
                Events.OnPostEffectTick += OnEffectChanged;
            }
            else
            {
                Events.OnStatsChanged -= OnStatsChanged;
                Events.OnStatModifierAdded -= OnStatModifierChanged;
                Events.OnStatModifierRemoved -= OnStatModifierChanged;
                Events.OnPostEffectTick -= OnEffectChanged;
            }
        }

        private void OnStatsChanged(CombatUnit unit)
        {
            if (unit == Unit)
            {
                Refresh();
            }
        }

        private void OnStatModifierChanged(CombatUnit unit, StatModifier modifier)
        {
            if (unit == Unit)
            {
                Refresh();
            }
        }

        private void OnEffectChanged(ITickEffect effect)
        {
            // Events arrive for every unit's effects, and the null check keeps a popup without a
            // unit from matching an effect whose Owner is null.
            if (Unit != null && effect.Owner == Unit)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            // Without a unit nothing is drawn, and the previous text stays as it was.
            if (Unit == null)
            {
                return;
            }

            if (infoPanel != null)
            {
                infoPanel.SetUnit(Unit);
            }

            if (effectsText != null)
            {
                // Effects come first and then modifiers, each adding its own details text with no
                // separator; with neither, the text becomes empty.
                StringBuilder sb = new StringBuilder();
                if (Unit.Effects != null)
                {
                    foreach (ITickEffect effect in Unit.Effects)
                    {
                        sb.Append(UIHelpers.GetEffectDetailsText(effect));
                    }
                }
                foreach (StatModifier modifier in Unit.Stats.modifiers)
                {
                    sb.Append(UIHelpers.GetEffectDetailsText(modifier));
                }
                effectsText.text = sb.ToString();
            }
        }
    }
}
