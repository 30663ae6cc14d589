/*
 * The station's starmap: one marker button per derelict in the game state's starmap, placed on the
 * map by its heading and distance, and the selected ship's registry, name, mass, distance, travel
 * price and missions. The launch button raises OnLaunchButton with the selected ship; the base UI
 * does the rest (energy refill, GameManager.StartShip). Initialize wires the launch button once,
 * because the screen is deactivated before its own Start could run; Show rebuilds the markers from
 * the game state, so ships added or removed since are shown, and fades the screen in or out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class StarmapScreen : MonoBehaviour
    {
        public RectTransform mapArea;
        public GameObject shipButtonPrefab;
        [Tooltip("Map units per unit of distance, from the centre of the map area.")]
        public float mapScale = 10f;

        [Space]
        public TextMeshProUGUI shipNameText;
        public TextMeshProUGUI registryText;
        public TextMeshProUGUI massText;
        public TextMeshProUGUI distanceText;
        public TextMeshProUGUI travelPriceText;
        public TextMeshProUGUI questsText;
        public Button launchButton;

        private readonly List<Button> _shipButtons = new List<Button>();
        private SavedShipInfo _selectedShip;
        private bool _isInitialized;

        public event Action<SavedShipInfo> OnLaunchButton;

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;

            launchButton.onClick.AddListener(Launch);
            UpdateShips();
        }

        public void Show(bool show)
        {
            // The fader activates the screen first, so the new markers' labels are found.
            GetComponent<PanelFader>().Show(show);
            if (show)
            {
                Initialize();
                UpdateShips();
            }
        }

        private void UpdateShips()
        {
            foreach (var button in _shipButtons)
            {
                Destroy(button.gameObject);
            }
            _shipButtons.Clear();

            var starmap = GameManager.State.Starmap;
            for (int i = 0; i < starmap.Count; i++)
            {
                var ship = starmap[i];
                var button = Instantiate(shipButtonPrefab).GetComponent<Button>();
                button.transform.SetParent(mapArea, false);

                // Heading 0 points up the map, and headings grow clockwise.
                float angle = ship.Heading * Mathf.Deg2Rad;
                var rt = button.transform as RectTransform;
                rt.anchoredPosition = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * ship.Distance * mapScale;

                var label = button.GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                {
                    label.text = ship.Registry;
                }

                button.onClick.AddListener(() => SelectShip(ship));
                _shipButtons.Add(button);
            }

            // Keeps the selection when that ship is still on the map.
            SelectShip(starmap.Contains(_selectedShip) ? _selectedShip : (starmap.Count > 0 ? starmap[0] : null));
        }

        private void SelectShip(SavedShipInfo ship)
        {
            _selectedShip = ship;
            launchButton.interactable = (ship != null);

            if (ship == null)
            {
                shipNameText.text = string.Empty;
                registryText.text = string.Empty;
                massText.text = string.Empty;
                distanceText.text = string.Empty;
                travelPriceText.text = string.Empty;
                questsText.text = string.Empty;
                return;
            }

            shipNameText.text = ship.ShipName.ToUpper();
            registryText.text = ship.Registry;
            massText.text = ship.Mass;
            distanceText.text = ship.Distance.ToString("0.0");
            travelPriceText.text = string.Format("{0}cc", ship.TravelPrice);

            var quests = new StringBuilder();
            if (ship.Quests != null)
            {
                foreach (var quest in ship.Quests)
                {
                    quests.Append(QuestTracker.GetQuestTitle(quest));
                    quests.Append("\n");
                }
            }
            questsText.text = quests.ToString().TrimEnd('\n');

            int index = GameManager.State.Starmap.IndexOf(ship);
            for (int i = 0; i < _shipButtons.Count; i++)
            {
                var toggle = _shipButtons[i].GetComponent<ToggleButton>();
                if (toggle != null)
                {
                    toggle.SetSelected(i == index);
                }
            }
        }

        private void Launch()
        {
            if (_selectedShip == null)
            {
                return;
            }

            AudioManager.PlayUISound("Confirm");
            OnLaunchButton.SafeInvoke(_selectedShip);
        }
    }
}
