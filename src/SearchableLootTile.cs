/*
 * Runs a searchable loot tile. The tile must sit beside a LootSpawn component. The first time the
 * tile is entered it forces a transition into the generated room. While the room is prepared, it
 * picks a scene asset from the seeded ForceAssets list, shows it, and places a loot button above
 * it on the room canvas. Entering the room wires the button. Clicking it rolls loot once, when the
 * panel is first created, and shows the panel. Leaving the room destroys the button and the panel,
 * so the next preparation builds them fresh.
 */
using DevLocker.Utils;
using I2.Loc;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts {
    public class SearchableLootTile : TileContents {
        public SearchableLootTileData saveData;

        private SpriteRenderer _assetSprite;

        private LootPanel _lootPanel;
        private GameObject _lootButton;

        public override TileContentData SaveData {
            set {
                // The as cast yields null for any other TileContentData type; Initialize then
                // replaces a null with defaults.
                saveData = value as SearchableLootTileData;
            }
            get {
                return saveData;
            }
        }

        /// <summary>
        /// Default data is made before base.Initialize runs, so the base code never sees a null
        /// saveData.
        /// </summary>
        public override void Initialize() {
            if (saveData == null) {
                saveData = new SearchableLootTileData();
                saveData.LootButtonPrefabPath = "Assets/Resources/MapPrefabs/LootButton.prefab";
            }         
            base.Initialize();
        }

        /// <summary>
        /// Nothing is shown when there is no LootSpawn or its loot is cleared, so an emptied tile
        /// gets no asset and no button.
        /// </summary>
        public override void OnPrepareRoom () {
            var spawn = GetComponent<LootSpawn>();
            if (spawn == null || spawn.IsCleared) {
                return;
            }

            // Seeding from the room's seed means the same tile picks the same asset every time its
            // room is prepared.
            var rand = new System.Random(GameSceneManager.Instance.GetRoomSeed(Tile.Position));
            var assetName = saveData.ForceAssets[rand.Next(saveData.ForceAssets.Length)];

            // Asset entries are matched by comparing the database ID as text, so ForceAssets must
            // hold IDs in that string form; with no match, no asset or button is created.
            var q = Database.Instance.GetEntries<SceneAsset>().Where(a => a.DatabaseID.ToString() == assetName);
            if (!q.Any()) {
                return;
            }

            var asset = q.First();

            _assetSprite = GameSceneManager.Instance.SceneGenerator.SetLayer(asset.Layer - 1, asset);

            // Create a looting button
            if (string.IsNullOrEmpty(saveData.LootButtonPrefabPath)) {
                return;
            }

            var prefab = AssetPath.Load<GameObject>(saveData.LootButtonPrefabPath);
            _lootButton = GameObject.Instantiate(prefab);

            RectTransform rt = _lootButton.transform as RectTransform;
            rt.SetParent(UIManager.Instance.RoomCanvas.transform, false);

            // Calculate button position at the top of the asset's sprite
            var pos = GameSceneManager.Instance.RoomCamera.WorldToScreenPoint(_assetSprite.bounds.center + new Vector3(0, _assetSprite.bounds.extents.y * 0.5f, 0));
            // Screen pixels are rescaled to the UI's scaled resolution: with a 1920-pixel-wide
            // screen and a resolution of 1280, x = 960 becomes 640. Only x is clamped, to between
            // 0 and the resolution width minus half the button's width; y is not clamped.
            Vector2 resolution = UIHelpers.ScaledResolution();
            pos.x = (pos.x / Screen.width) * resolution.x;
            pos.x = Mathf.Clamp(pos.x, 0, resolution.x - rt.sizeDelta.x / 2);
            pos.y = (pos.y / Screen.height) * resolution.y;
            rt.anchoredPosition = pos;
        }

        /// <summary>
        /// StopMoving comes before the transition so the player is not still walking along a path
        /// when the room opens. The flag is set after that, so every later visit skips the forced
        /// room.
        /// </summary>
        public override void OnEnterTile () {
            // People should be forced to check out ships they land on,
            // but once it's been visited it becomes optional.
            if (!saveData.HasBeenVisited) {
                // Just in case
                GameManager.Player.StopMoving();

                // Activate room scene and prepare asset
                if (GameSceneManager.Instance.ActiveScene != ActiveScene.Room) {
                    GameSceneManager.Instance.TransitionToGeneratedRoom(Tile.Position, null);
                }

                saveData.HasBeenVisited = true;
            }
        }

        /// <summary>
        /// The button exists only after OnPrepareRoom has created it. Because OnExitRoom destroys
        /// it, each new button gets exactly one listener.
        /// </summary>
        public override void OnEnterRoom () {
            if (_lootButton != null) {
                _lootButton.GetComponent<Button>().onClick.AddListener(OpenLootPanel);
            }
        }

        public override void OnExitRoom () {
            if (_lootButton != null) {
                GameObject.Destroy(_lootButton);
                _lootButton = null;
            }
            if (_lootPanel != null) {
                GameObject.Destroy(_lootPanel.gameObject);
                _lootPanel = null;
            }
        }

        /// <summary>
        /// Loot is rolled only when no panel exists yet, which is at most once per room visit,
        /// since OnExitRoom clears _lootPanel.
        /// </summary>
        void OpenLootPanel() {
            if (_lootButton != null) {
                _lootButton.SetActive(false);
            }

            if (_lootPanel == null) {
                // Roll loot when we first open the panel
                var spawn = GetComponent<LootSpawn>();
                if (spawn.AutoGenerateLoot) {
                    if (spawn.saveData.GenerateParameters != null && spawn.saveData.GenerateParameters.Count > 0) {
                        spawn.RollLootWithParameters(spawn.saveData.GenerateParameters);
                    }
                    else {
                        // Each character's scavenging bonus is summed and then truncated, e.g. 2.5
                        // + 1.2 = 3.7 becomes 3 in the RollLoot call.
                        float scavenging = GameManager.State.Characters.Sum(c => Skills.ScavengingLootBonus(c.Stats.GetValue(StatType.Scavenging)));
                        spawn.RollLoot(GameManager.Instance.CurrentShip.ShipParameters.ShipLevel, (int)scavenging);
                    }
                }

                _lootPanel = spawn.ShowLootPanel(OnItemTaken, OnComplete, false);
            }
        }

        void OnItemTaken(InventoryItem item) {
            var spawn = GetComponent<LootSpawn>();

            var overflow = spawn.TakeItem(item);
            if (overflow != null) {
                // Inventory full
                GameManager.State.Inventory.AddItem(item);
            }
        }

        /// <summary>
        /// The button returns only while loot remains; once the spawn reports cleared, it stays
        /// hidden.
        /// </summary>
        void OnComplete() {
            var spawn = GetComponent<LootSpawn>();
            spawn.HideLootPanel();
            if (_lootButton != null && !spawn.IsCleared) {
                _lootButton.SetActive(true);
            }
        }
    };
}
