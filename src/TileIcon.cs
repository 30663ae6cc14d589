/*
 * Draws one map icon for a tile on a SpriteRenderer, choosing whether it shows, its sprite and its
 * alpha from the tile's lock status, its visibility and the cleared state of its loot or
 * encounter. TileIconData supplies the configured icon types, and a loot count picks one of three
 * loot icons when no configured icon applies. Initialize makes sure saveData exists before the
 * base class loads extra prefabs. During play, each visibility change re-runs UpdateMapIcon, which
 * depends on Awake having cached the renderer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class TileIcon : TileContents
    {
        public TileIconData saveData;

        public override TileContentData SaveData
        {
            get
            {
                return saveData;
            }
            set
            {
                // The cast throws for any non-null value that is not a TileIconData; null is
                // stored and later replaced in Initialize.
                saveData = (TileIconData)value;
            }
        }

        public Sprite Icon
        {
            get { return _renderer.sprite; }
            set { _renderer.sprite = value; }
        }

        private SpriteRenderer _renderer;
        /// <summary>
        /// The renderer's starting color with alpha forced to 0.5, used as the whole color for
        /// ExploredInFog tiles.
        /// </summary>
        private Color _fogOpacity;

        protected virtual void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();

            _fogOpacity = _renderer.color;
            _fogOpacity.a = 0.5f;
        }

        protected virtual void OnDestroy()
        {
            if (_renderer != null)
            {
                Destroy(_renderer);
            }
        }

        public override void Initialize()
        {
            // The base Initialize reads SaveData, so a default is created before it runs.
            if (saveData == null)
            {
                saveData = new TileIconData();
            }

            base.Initialize();
        }

        public override void OnVisibilityChanged(TileVisibility visibility)
        {
            if (Application.isPlaying)
            {
                UpdateMapIcon();
            }
        }

        protected virtual Sprite GetLootIcon()
        {
            var loot = GetComponent<LootSpawn>();

            if (loot != null && !loot.IsCleared)
            {
                MapIconType icon = MapIconType.None;
                if (loot.NumItems == 1 || loot.AutoGenerateLoot)
                {
                    icon = MapIconType.LootWeak;
                }
                else if (loot.NumItems == 2)
                {
                    icon = MapIconType.LootMedium;
                }
                else if (loot.NumItems == 3)
                {
                    icon = MapIconType.LootStrong;
                }

                return IconUtility.Instance.GetMapIcon(icon);
            }

            return null;
        }

        /// <summary>
        /// Checks run in priority order: a locked tile shows the Locked icon unless it is
        /// invisible; then a cleared LootSpawn, or a cleared EncounterTile when there is no
        /// LootSpawn, hides the icon; otherwise visibility decides.
        /// </summary>
        public virtual void UpdateMapIcon()
        {
            if (_renderer == null)
            {
                return;
            }

            if (Tile.HasStatus(MapTile.StatusFlags.Locked) && Tile.Visibility != TileVisibility.Invisible)
            {
                _renderer.enabled = true;
                _renderer.sprite = IconUtility.Instance.GetMapIcon(MapIconType.Locked);
                return;
            }

            var lootSpawn = Tile.GetContents<LootSpawn>();
            if (lootSpawn != null)
            {
                if (lootSpawn.IsCleared)
                {
                    _renderer.enabled = false;
                    return;
                }
            }
            else
            {
                var enc = Tile.GetContents<EncounterTile>();
                if (enc != null && enc.IsCleared)
                {
                    _renderer.enabled = false;
                    return;
                }
            }

            switch (Tile.Visibility)
            {
                case TileVisibility.Invisible:
                    _renderer.enabled = false;
                    break;
                case TileVisibility.Covered:
                    _renderer.enabled = false;
                    break;
                case TileVisibility.Unexplored:
                case TileVisibility.Fog:
                    _renderer.enabled = true;
                    var fogAlpha = Tile.Visibility == TileVisibility.Fog ? 0.5f : 1.0f;
                    // Keeps the current RGB and sets alpha to 0.5 for Fog and 1.0 for Unexplored.
                    _renderer.color = new Color(_renderer.color.r, _renderer.color.g, _renderer.color.b, fogAlpha);
                    if (saveData != null)
                    {
                        // A non-None UnexploredIconType replaces MapIconType until the tile is
                        // explored.
                        var iconType = saveData.UnexploredIconType != MapIconType.None
                            ? saveData.UnexploredIconType
                            : saveData.MapIconType;
                        _renderer.sprite = IconUtility.Instance.GetMapIcon(iconType);
                    }
                    else
                    {
                        _renderer.sprite = null;
                    }

                    // When no configured icon gives a sprite, the loot icon is the fallback, and
                    // it may itself be null.
                    if (_renderer.sprite == null)
                    {
                        // Check for loot
                        _renderer.sprite = GetLootIcon();
                    }
                    break;
                case TileVisibility.Explored:
                case TileVisibility.ExploredInFog:
                    _renderer.enabled = true;
                    // Within this case the visibility is Explored or ExploredInFog, so fogAlpha is
                    // 1.0; ExploredInFog takes its alpha from _fogOpacity instead.
                    fogAlpha = Tile.Visibility == TileVisibility.Fog ? 0.5f : 1.0f;
                    if (Tile.Visibility == TileVisibility.Explored)
                    {
                        _renderer.color = new Color(_renderer.color.r, _renderer.color.g, _renderer.color.b, fogAlpha);
                    }
                    else
                    {
                        _renderer.color = _fogOpacity;
                    }
                    if (saveData != null)
                    {
                        // Check if encounter not cleared
                        var encounter = Tile.GetContents<EncounterTile>();
                        // An uncleared encounter keeps the configured icon even when loot exists.
                        // Otherwise loot wins: a tile with a two-item LootSpawn shows LootMedium,
                        // and MapIconType is the fallback.
                        if (encounter != null && !encounter.IsCleared)
                        {
                            _renderer.sprite = IconUtility.Instance.GetMapIcon(saveData.MapIconType);
                        }
                        else
                        {
                            var loot = GetLootIcon();
                            _renderer.sprite = loot == null ? IconUtility.Instance.GetMapIcon(saveData.MapIconType) : loot;
                        }
                    }
                    else
                    {
                        var loot = GetLootIcon();
                        // Without save data only a loot icon can show; when there is none the
                        // sprite is cleared while the renderer stays enabled.
                        _renderer.sprite = loot == null ? null : loot;                        
                    }
                    break;
            }
        }

        public SpriteRenderer ReturnSpriteRenderer()
        {
            return _renderer;
        }
    }
}
