/*
 * Shows a horizontal row of status icons for one combat unit, one icon per tick effect or stat
 * modifier, plus a details panel on hover. Global events drive it: stat-modifier events are
 * filtered to Unit and add or remove icons, while effect ticks and effect endings act only on
 * effects already in the row, refreshing durations or removing icons. Icons are placed from the
 * anchor in list order, each shifted by _iconOffset, so SetAnchor has to run before icons are
 * added. The details panel is created on first use and follows whichever icon is hovered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    public class StatusIconRow : MonoBehaviour
    {
        public GameObject iconPrefab;
        public float iconWidth;
        public GameObject detailsPanelPrefab;

        /// <summary>
        /// The unit whose stat-modifier events this row reacts to; events for other units are
        /// ignored.
        /// </summary>
        CombatUnit unit;
        Vector2 _anchorPos;
        /// <summary>
        /// Signed step between icons, negative when the row grows leftward. With iconWidth 32 and
        /// leftSide true it is -32, so the third icon sits 64 left of the anchor.
        /// </summary>
        float _iconOffset;
        /// <summary>
        /// List order is display order: entry i sits at the anchor plus i times _iconOffset.
        /// </summary>
        List<IconEntry> _icons;
        DetailsPanel _detailsPanel;
        /// <summary>
        /// Entry whose details are open, so a tick can refresh the text and a removal can hide the
        /// panel.
        /// </summary>
        IconEntry _currentIconDetails;


        public CombatUnit Unit
        {
            get => unit;
            set => unit = value;
        }


        void Awake()
        {
            _icons = new List<IconEntry>();

            // These are static events, so OnDestroy must remove the same handlers or a destroyed
            // row would keep receiving them.
            Events.OnPostEffectTick += OnEffectTick;
            Events.OnStatModifierAdded += OnStatModifierAdded;
            Events.OnStatModifierRemoved += OnStatModifierRemoved;
            Events.OnUnitEffectEnded += OnUnitEffectEnded;
        }
        void OnDestroy()
        {
            Events.OnPostEffectTick -= OnEffectTick;
            Events.OnStatModifierAdded -= OnStatModifierAdded;
            Events.OnStatModifierRemoved -= OnStatModifierRemoved;
            Events.OnUnitEffectEnded -= OnUnitEffectEnded;
        }


        public void SetAnchor(Vector2 pos, bool leftSide)
        {
            _anchorPos = pos;
            (transform as RectTransform).anchoredPosition = pos;
            _iconOffset = leftSide ? -iconWidth : iconWidth;
        }

        /// <summary>
        /// Swaps the sprite of an existing entry, or appends a new icon at the end of the row. None
        /// is treated as removal only when the effect already has an icon.
        /// </summary>
        public void SetIcon(ITickEffect effect, StatusIconType iconType)
        {
            var entry = GetEntry(effect);
            if (entry != null)
            {
                var icon = entry.icon;
                if (iconType != StatusIconType.None)
                {
                    icon.Icon = IconUtility.Instance.GetStatusIcon(iconType);
                }
                else
                    RemoveIcon(effect);
            }
            else
            {
                entry = new IconEntry();
                entry.effect = effect;
                entry.icon = Instantiate(iconPrefab).GetComponent<StatusIcon>();
                entry.icon.OnHover += OnIconHover;
                entry.icon.transform.SetParent(transform, false);

                entry.icon.Icon = IconUtility.Instance.GetStatusIcon(iconType);
                entry.icon.DurationIcon = IconUtility.Instance.GetDurationIcon(iconType);

                // New icon takes the next slot: with two icons and offset 32 it lands at anchor.x
                // + 64.
                Vector2 pos = new Vector2(_anchorPos.x + _iconOffset * _icons.Count, _anchorPos.y);
                entry.icon.Show(pos);
                // Duration starts from the effect's remaining turns and is refreshed later by
                // OnEffectTick.
                entry.icon.SetDuration(effect.TurnsLeft);

                _icons.Add(entry);
            }
        }

        public void RemoveIcon(ITickEffect effect)
        {
            var entry = GetEntry(effect);
            if (entry != null)
            {
                Destroy(entry.icon.gameObject);
                // Layout then shifts the remaining icons so no gap is left.
                _icons.Remove(entry);

                // Hide the panel if it described the removed icon, since that entry's icon has
                // just been destroyed.
                if (_currentIconDetails == entry)
                    HideDetails();
                Layout();
            }
        }

        void Layout()
        {
            var pos = _anchorPos;
            for (int i = 0; i < _icons.Count; i++)
            {
                _icons[i].icon.Move(pos);
                pos.x += _iconOffset;
            }
        }




        /// <summary>
        /// No unit check is needed here: GetEntry only matches effects that already have an icon in
        /// this row.
        /// </summary>
        void OnEffectTick(ITickEffect effect)
        {
            var entry = GetEntry(effect);
            if (entry != null)
            {
                entry.icon.SetDuration(effect.TurnsLeft);

                // Rebuild the open panel text so it shows the new turn count.
                if (_currentIconDetails == entry)
                {
                    int index = _icons.IndexOf(entry);
                    ShowEffectDetails(index, effect);
                }
            }
        }

        void OnStatModifierAdded(CombatUnit unit, StatModifier modifier)
        {
            if (unit != Unit)
                return;
            // Modifiers flagged HideIcon get no icon. Otherwise the stat's own icon type wins,
            // then Buff or Debuff by sign; a modifier that is neither positive nor negative gets
            // no icon.
            if ((modifier.Flags & StatModifierFlags.HideIcon) == 0)
            {
                if (modifier.StatType.GetProperties().iconType != StatusIconType.None)
                    SetIcon(modifier, modifier.StatType.GetProperties().iconType);
                else if (modifier.IsPositive())
                    SetIcon(modifier, StatusIconType.Buff);
                else if (modifier.IsNegative())
                    SetIcon(modifier, StatusIconType.Debuff);
            }
        }
        void OnStatModifierRemoved(CombatUnit unit, StatModifier modifier)
        {
            if (unit != Unit)
                return;
            RemoveIcon(modifier);
        }

        void OnUnitEffectEnded(UnitEffect effect)
        {
            RemoveIcon(effect);
        }


        /// <summary>
        /// Linear search by reference; null when the effect has no icon.
        /// </summary>
        IconEntry GetEntry(ITickEffect effect)
        {
            foreach (var entry in _icons)
            {
                if (entry.effect == effect)
                    return entry;
            }
            return null;
        }



        /// <summary>
        /// Hover-in looks up the icon's index to place the panel there; hover-out always hides it.
        /// </summary>
        void OnIconHover(StatusIcon icon, bool hover)
        {
            if (hover)
            {
                for (int i = 0; i < _icons.Count; i++)
                {
                    if (_icons[i].icon == icon)
                    {
                        ShowEffectDetails(i, _icons[i].effect);
                        return;
                    }
                }
            }
            else
                HideDetails();
        }

        /// <summary>
        /// Returns early when the effect has no details text, leaving the panel and
        /// _currentIconDetails as they were.
        /// </summary>
        void ShowEffectDetails(int index, ITickEffect effect)
        {
            string text = UIHelpers.GetEffectDetailsText(effect);
            if (string.IsNullOrEmpty(text))
                return;

            if (_detailsPanel == null)
            {
                _detailsPanel = Instantiate(detailsPanelPrefab).GetComponent<DetailsPanel>();
                _detailsPanel.transform.SetParent(transform, false);
                _detailsPanel.transform.SetAsLastSibling();

                var rt = _detailsPanel.transform as RectTransform;
                // Anchored to the row's left edge for a leftward row and the right edge otherwise,
                // centred vertically; SetRightSide gets the same leftward flag.
                rt.anchorMin = new Vector2(_iconOffset < 0f ? 0f : 1f, 0.5f);
                rt.anchorMax = rt.anchorMin;
                _detailsPanel.SetRightSide(_iconOffset < 0f);
                _detailsPanel.ShowConnector(false);
                _detailsPanel.KeepOnScreen = false;
            }

            _detailsPanel.SetDetails(null, text);

            // Offset matches the icon's slot: index 2 with offset -32 puts the panel at x = -64
            // from its anchor.
            var pos = new Vector2(_iconOffset * index, 0f);
            var rt2 = _detailsPanel.transform as RectTransform;
            rt2.anchoredPosition = pos;

            _detailsPanel.Show();
            _currentIconDetails = _icons[index];
        }

        void HideDetails()
        {
            if (_detailsPanel != null)
                _detailsPanel.Hide();
            _currentIconDetails = null;
        }




        class IconEntry
        {
            public ITickEffect effect;
            public StatusIcon icon;
        }
    }
}
