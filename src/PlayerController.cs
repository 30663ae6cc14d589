/*
 * Runs the player's pawn on the ship map: it places the pawn and camera, turns per-frame input
 * into path previews, stepwise moves, camera scroll and zoom, and runs hex scans and the combat
 * round trip on the current tile. Initialize must run first, because it sets _mapView,
 * _pathController and _isInitialized, which gates Update. InitializeMap must run next, because it
 * builds the pathfinder. Update switches between Standing and Moving through _pawnState, while the
 * MovePath coroutine owns _moveState and Update returns to Standing only once that reads Stopped.
 * Combat runs as a chain: a Lua-triggered flag, the end of the conversation, StartCombat,
 * EndCombat, PostCombat, the rewards panel, the tile triggers and finally the return to the map.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
	public class PlayerController : MonoBehaviour
	{
		public GameObject playerViewPrefab;
		public float cameraSizeMin;
		public float cameraSizeMax;
		/// <summary>
		/// Applied once per mouse-wheel step; triggerZoomSensitivity is instead scaled by
		/// Time.deltaTime because the trigger axis is held.
		/// </summary>
		public float zoomSensitivity;
		public float triggerZoomSensitivity;
		public float scrollSensitivity;
		public float stickScrollSensitivity;
		/// <summary>
		/// Width and height of the edge-scroll band, as a percent of the screen size; the top band
		/// uses a quarter of the height value.
		/// </summary>
		public Vector2 edgeScrollAreaPct;
		public Vector2 maxEdgeScrollSpeed;

		public Vector2i Position { get; private set; }
		public MapTile CurrentTile { get { return _currentTile; } }
		/// <summary>
		/// Holds the planned route built by PathController.MakePath; element 0 is the first step,
		/// not the tile the pawn stands on.
		/// </summary>
		private List<MapTile> _mapPath = new List<MapTile>();
		/// <summary>
		/// Collects the tiles left behind during one MovePath run; it is handed to
		/// RemoveCurrentTileFromPath once the move stops, then cleared.
		/// </summary>
		private List<MapTile> _movedPath = new List<MapTile>();
		/// <summary>
		/// True in both Moving and Stopping, so a requested stop still counts as moving until
		/// MovePath finishes its step.
		/// </summary>
		public bool IsMoving { get { return _moveState != MovementState.Stopped; } }
		public bool StartingNewMap { get; set; }
		public SaveData SafeSaveData { get; set; }

		public bool IsInCombat { get; private set; }

		/// <summary>
		/// StopMoving only sets Stopping; the MovePath loop sees this, leaves, and is the only
		/// place that sets Stopped again.
		/// </summary>
		private enum MovementState
		{
			Stopped,
			Moving,
			Stopping
		}

		private enum ExplorationState
		{
			Standing,
			Moving
		} 

		private bool _isInitialized;
		private Camera _mainCamera;
		private MapTile _currentTile;
		private PlayerView _playerView;
		private IMapView _mapView;
		private Vector2 _dragStartPosition;
		/// <summary>
		/// Set by the Lua "StartCombat" callback so that combat begins only after the current
		/// conversation closes.
		/// </summary>
		private bool _startCombatAfterConversation;
		private CombatResult _lastCombatResult;
		/// <summary>
		/// Set when loot is finished while a conversation is still open, so the post-combat
		/// triggers run from OnConversationEnd instead.
		/// </summary>
		private bool _postCombatConversation;
		private TileMapPathfinder _pathfinder;
		private MovementState _moveState;
		private ExplorationState _pawnState;
		private PathController _pathController;
		/// <summary>
		/// The tile occupied before the latest step; an escape from combat moves the pawn back onto
		/// it.
		/// </summary>
		private MapTile _previousTile;
		private LootSpawn _lootSpawn;
		private CombatRewardsPanel _combatRewardsPanel;
		/// <summary>
		/// Cached sprite of the icon under the pawn while visibility switching is active; null when
		/// no switching runs.
		/// </summary>
		private SpriteRenderer _underlyingIconSpriteRenderer;
		/// <summary>
		/// Latched by a click on the goal tile during movement; the room transition then happens
		/// once the pawn stops.
		/// </summary>
		private bool _isEnteringRoom;

		/// <summary>
		/// Picks the start tile as follows: a new map uses the landing tile; a loaded game that is
		/// not a new map uses the saved MapPosition, and falls back to the landing tile if that
		/// position has no tile. Without a landing tile it returns before _isInitialized is set, so
		/// Update stays inert.
		/// </summary>
		public void Initialize(bool gameWasLoaded)
		{
			// Exposes the private PrepareStartCombat to dialogue Lua under the name StartCombat,
			// found by reflection as a non-public instance method.
			Lua.RegisterFunction("StartCombat", this, GetType().GetMethod("PrepareStartCombat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
			IsInCombat = false;
			_mapView = GameManager.Instance.MapView;
			_playerView = Instantiate(playerViewPrefab).GetComponent<PlayerView>();
			_mainCamera = Camera.main;

			var startingTile = _mapView.Map.GetLandingTile();
			if (startingTile == null) {
				Debug.Log("No landing tile");
				return;
			}
			var position = startingTile.Position;
			if (!StartingNewMap && gameWasLoaded) {
				position = GameManager.State.MapPosition;
			}
			// Cleared here so only one Initialize call consumes the new-map request.
			StartingNewMap = false;
			if (_mapView.Map.GetTile(position) == null) {
				Debug.LogError("Invalid start position after load: " + position);
				position = startingTile.Position;
			}
			// Written back so the saved state matches the position actually used, including the
			// fallback.
			GameManager.State.MapPosition = position;

			_playerView.Move(_mapView.TileToWorldPosition(position), null);
			// Snaps the camera, clamped to the map, onto the pawn without a tween.
			MoveCamera(_playerView.transform.position, false);

			Position = position;
			_currentTile = _mapView.Map.GetTile(position);

			UIManager.Instance.OnScanButton += OnScanButtonClicked;

			_pathController = transform.GetComponent<PathController>();
			_pathController.SetMapView(_mapView);

			_isInitialized = true;
		}

		/// <summary>
		/// Requires Initialize first, since it uses _mapView and _pathController. It marks the
		/// landing tile explored, builds the pathfinder that PathController and
		/// GetTileCountToLandingTile rely on, and scans one ring around the pawn.
		/// </summary>
		public void InitializeMap()
		{
			var landingTile = _mapView.Map.GetLandingTile();
			landingTile.Visibility = TileVisibility.Explored;
			landingTile.Color = _mapView.TileColors.explored;
			_mapView.RefreshColors();
			_pathfinder = new TileMapPathfinder(_mapView.Map);
			_pathController.SetPathFinder(_pathfinder);
			SetTileExplored(_currentTile);
			StartCoroutine(ScanSurroundingHexes(_currentTile, 1));
		}

		/// <summary>
		/// Positions with no tile are ignored. Otherwise the tile is scanned at once and the
		/// coroutine then expands rings out to distance.
		/// </summary>
		public void ScanTile(Vector2i position, int distance)
		{
			var tile = _mapView.Map.GetTile(position);
			if (tile != null) {
				ScanTile(tile);
				StartCoroutine(ScanSurroundingHexes(tile, distance));
			}
		}

		void OnDisable()
		{
			Lua.UnregisterFunction("StartCombat");
		}

		/// <summary>
		/// Only requests a stop. MovePath leaves its loop before the next step and then sets
		/// Stopped and unlocks the UI. This is also bound to cancel input while MovePath runs.
		/// </summary>
		public void StopMoving()
		{
			UIManager.Instance.ShowMoveHint(false);
			_moveState = MovementState.Stopping;
			_pathController.RemoveAllFromPath(ref _mapPath);
			_isEnteringRoom = false;
		}

		/// <summary>
		/// Each early return skips scrolling and zooming as well: nothing reacts during
		/// conversations, scene transitions, scenes other than the map, or while the crew UI or
		/// quest log is open.
		/// </summary>
		private void Update()
		{
			if (!_isInitialized) {
				return;
			}
			if (DialogueManager.IsConversationActive) {
				return;
			}
			if (GameSceneManager.Instance.IsInTransition || GameSceneManager.Instance.ActiveScene != ActiveScene.Map) {
				return;
			}
			if (UIManager.Instance.CrewUI.IsVisible || UIManager.Instance.IsQuestLogVisible) {
				return;
			}
			if (Input.GetKeyDown(KeyCode.F9)) {
				MoveCamera(_playerView.transform.position, false);
			}
			switch (_pawnState) {
			case ExplorationState.Standing:
				// Pointer over UI blocks hover and click. Hovering another tile rebuilds the
				// preview path, and Select on the pawn's own tile enters its room directly.
				if (!EventSystem.current.IsPointerOverGameObject()) {
					var tile = GetTileUnderMouseCursor();
					if (tile != null) {
						_pathController.UpdateCurrentTile(_currentTile);
						if (_currentTile.Position != tile.Position) {
							_mapPath = _pathController.MakePath(tile, _mapPath);
						} else if (InputManager.Actions.Select.WasPressed) {
							GameSceneManager.Instance.TransitionToGeneratedRoom(_currentTile.Position, null);
						}
					}
				}
				// The path is committed as soon as AlternativeAction reads false and _mapPath
				// holds a tile, which also guarantees MovePath a non-empty list.
				if ((!InputManager.Actions.AlternativeAction) && _mapPath.Count > 0) {
					_mapView.ClearPath();
					_mapView.ChangeHighlightPathToConfirmed();
					_mapView.BlinkTile(_mapPath[0]);
					StartCoroutine(MovePath(_mapPath));
					_pawnState = ExplorationState.Moving;
				}
				if (InputManager.MapActions.Scan.WasPressed) {
					OnScanButtonClicked();
				}
				CheckUnderlyingIcon(true);
				break;
				
			// While moving, the icon flashing is stopped and one goal-tile click can latch room
			// entry. When MovePath reports Stopped, the walked tiles are removed from the path and
			// the pawn returns to Standing, entering the room first if latched.
			case ExplorationState.Moving:
				CheckUnderlyingIcon(false);
				_pathController.UpdateCurrentTile(_currentTile);
				_mapView.ReturnColorToNormal(_currentTile);
				if (!_isEnteringRoom) {
					_isEnteringRoom = DoubleClickEnterRoom(_isEnteringRoom);
				}
				if (_moveState == MovementState.Stopped) {
					_pathController.RemoveCurrentTileFromPath(_currentTile, _movedPath, ref _mapPath);
					_movedPath.Clear();
					_mapView.UpdateFogColor(_currentTile, 2.5f);
					if (_isEnteringRoom) {
						GameSceneManager.Instance.TransitionToGeneratedRoom(_currentTile.Position, null);
						_isEnteringRoom = false;
					}
					_pawnState = ExplorationState.Standing;
				}
				break;
			}
			// Runs in both states; CheckMapScroll itself returns while the pawn moves.
			CheckMapScroll();
			CheckZoomInput();
		}

		/// <summary>
		/// When isActive is true (standing), the first call on a tile with a TileIcon caches its
		/// renderer and starts the pawn/icon visibility switching; later calls stop the switching
		/// once the tile's LootSpawn is cleared. When false (moving), switching is stopped and the
		/// cache reset, so the next tile picks up its own icon.
		/// </summary>
		private void CheckUnderlyingIcon(bool isActive)
		{
			if (isActive) {
				if (_currentTile.Contents != null) {
					if (_underlyingIconSpriteRenderer == null) {
						var icon = _currentTile.GetContents<TileIcon>();
						if (icon != null) {
							_underlyingIconSpriteRenderer = icon.ReturnSpriteRenderer();
							_playerView.VisibilitySwitchingOn(_underlyingIconSpriteRenderer, null);
						}
					} else {
						var underlyingIcon = _currentTile.GetContents<LootSpawn>();
						if (underlyingIcon != null && underlyingIcon.IsCleared == true) {
							_playerView.KillVisibilitySwitching(_underlyingIconSpriteRenderer);
						}
					}
				}
			} else {
				if (_underlyingIconSpriteRenderer != null) {
					_playerView.KillVisibilitySwitching(_underlyingIconSpriteRenderer);
					_underlyingIconSpriteRenderer = null;
				}
			}
		}

		/// <summary>
		/// Converts the cursor to world space and then to a tile coordinate; the result is whatever
		/// Map.GetTile returns, which callers check for null.
		/// </summary>
		private MapTile GetTileUnderMouseCursor()
		{
			var mousePos = Camera.main.ScreenToWorldPoint(InputManager.Instance.CursorPosition);
			var tilePos = _mapView.WorldToTilePosition(mousePos);
			return _mapView.Map.GetTile(tilePos);
		}

		/// <summary>
		/// Returns true only for a Select press on the current path's goal tile while a path
		/// exists. Otherwise the incoming flag passes through, and Update stops calling this once
		/// it is true.
		/// </summary>
		private bool DoubleClickEnterRoom(bool isDoubleClick)
		{
			var tile = GetTileUnderMouseCursor();
			if (_mapPath.Count > 0 && !_isEnteringRoom && InputManager.Actions.Select.WasPressed) {
				isDoubleClick = _pathController.IsThisGoalTile(tile);
			}
			return isDoubleClick;
		}

		/// <summary>
		/// Builds the allowed camera-centre rectangle: the map's world rectangle grown by 6 units
		/// on each side, then shrunk by half of (orthographicSize × aspect, orthographicSize). For
		/// example, with size 5 and aspect 2 the shrink is (5, 2.5), so a map whose world min is
		/// (0,0) gives a rect.min of (-1, -3.5).
		/// </summary>
		private Rect GetCameraBounds()
		{
			var rect = new Rect();
			var cameraBorder = new Vector2(6, 6);
			var mapBounds = _mapView.Map.Bounds;
			var mapRect = new Rect();
			mapRect.min = _mapView.TileToWorldPosition(new Vector2i(mapBounds.min));
			mapRect.max = _mapView.TileToWorldPosition(new Vector2i(mapBounds.max));
			var camSize = new Vector2(_mainCamera.orthographicSize * _mainCamera.aspect, _mainCamera.orthographicSize);
			rect.min = mapRect.min - cameraBorder + new Vector2(camSize.x / 2, camSize.y / 2);
			rect.max = mapRect.max + cameraBorder - new Vector2(camSize.x / 2, camSize.y / 2);
			return rect;
		}

		/// <summary>
		/// Clamps only x and y; z keeps the caller's value.
		/// </summary>
		private Vector3 ClampCameraPosition(Vector3 pos)
		{
			var rect = GetCameraBounds();
			pos.x = Mathf.Clamp(pos.x, rect.min.x, rect.max.x);
			pos.y = Mathf.Clamp(pos.y, rect.min.y, rect.max.y);
			return pos;
		}

		/// <summary>
		/// The trigger axis takes precedence over the wheel. The upper zoom limit comes from the
		/// map height: 20 tiles of size 1 give 20 × 1.7 / 2 = 17. The position is clamped again
		/// afterward because the bounds shrink as the size grows.
		/// </summary>
		private void CheckZoomInput()
		{
			var zoom = _mainCamera.orthographicSize;
			if (InputManager.MapActions.Zoom.Value != 0) {
				zoom -= InputManager.MapActions.Zoom.Value * triggerZoomSensitivity * Time.deltaTime;
			} else if (InputManager.MapActions.ZoomWheel.Value != 0) {
				zoom -= InputManager.MapActions.ZoomWheel.Value * zoomSensitivity;
			}
			var mapRect = _mapView.Map.Bounds;
			// The cast assumes the map view is a TileMapView; any other IMapView throws
			// InvalidCastException here.
			var mapHeight = mapRect.size.y * ((TileMapView)_mapView).View.GetTileSize();
			zoom = Mathf.Clamp(zoom, cameraSizeMin, mapHeight * 1.7f / 2f);
			_mainCamera.orthographicSize = zoom;
			_mainCamera.transform.position = ClampCameraPosition(_mainCamera.transform.position);
		}

		/// <summary>
		/// Subtracting forward × 10 keeps the camera 10 units behind the target's z, so a Vector2
		/// target (z = 0) ends at z = -10. The target is clamped before the optional 1.5-second
		/// tween starts.
		/// </summary>
		private void MoveCamera(Vector3 position, bool animated = true)
		{
			Vector3 pos = position - Vector3.forward * 10;
			pos = ClampCameraPosition(pos);
			if (animated) {
				_mainCamera.transform.DOMove(pos, 1.5f).SetEase(Ease.InOutSine);
			} else {
				_mainCamera.transform.position = pos;
			}
		}

		/// <summary>
		/// Chooses the tween by place in a sequence: index 0 eases in over 1 s, index last-1 eases
		/// out over 1 s, and the rest run linearly over 0.5 s. With last = 4, indexes 1 and 2 are
		/// linear. When last = 1, index 0 takes the ease-in branch.
		/// </summary>
		private void MoveCamera(Vector3 position, int index, int last, bool animated = true)
		{
			Vector3 pos = position - Vector3.forward * 10;
			pos = ClampCameraPosition(pos);
			if (animated) {
				if ((index == 0)) {
					_mainCamera.transform.DOMove(pos, 1f).SetEase(Ease.InSine);
				} else if (index == last - 1) {
					_mainCamera.transform.DOMove(pos, 1f).SetEase(Ease.OutSine);
				} else {
					_mainCamera.transform.DOMove(pos, 0.5f).SetEase(Ease.Linear);
				}
			} else {
				_mainCamera.transform.position = pos;
			}
		}

		private void CheckMapScroll()
		{
			// Disable scrolling while moving
			if (_moveState != MovementState.Stopped) {
				return;
			}
			if (GameManager.Instance.WindowHasFocus == false) {
				return;
			}
			// Priority order: stick look first, then drag-scroll while ScrollMap is held (Move is
			// subtracted, so the map follows the pointer), then edge scrolling.
			var move = InputManager.MapActions.Look.Value;
			if (move != Vector2.zero) {
				MoveCamera((Vector2)_mainCamera.transform.position + move * stickScrollSensitivity, false);
			} else if (InputManager.MapActions.ScrollMap.IsPressed) {
				MoveCamera((Vector2)_mainCamera.transform.position - InputManager.Actions.Move.Value * scrollSensitivity, false);
			} else {
				// With a mouse, a pointer over UI blocks edge scrolling; with a controller active,
				// this check is skipped.
				if (!InputManager.Instance.IsControllerActive && EventSystem.current.IsPointerOverGameObject()) {
					return;
				}
				var cursor = InputManager.Instance.CursorPosition;
				// Example: a width of 1920 at 5% gives edgeW = 96. A cursor at x = 48 yields
				// offset.x = maxEdgeScrollSpeed.x × (48 − 96) / 96, which is half speed to the
				// left.
				float edgeW = (Screen.width * edgeScrollAreaPct.x) / 100;
				float edgeH = (Screen.height * edgeScrollAreaPct.y) / 100;
				var offset = Vector2.zero;
				if (cursor.x < edgeW) {
					offset.x = maxEdgeScrollSpeed.x * ((cursor.x - edgeW) / edgeW);
				} else if (cursor.x > Screen.width - edgeW) {
					offset.x = maxEdgeScrollSpeed.x * Mathf.Clamp01(((cursor.x - (Screen.width - edgeW)) / edgeW));
				}

				if (cursor.y < edgeH) {
					offset.y = maxEdgeScrollSpeed.y * ((cursor.y - edgeH) / edgeH);
				} else if (cursor.y > Screen.height - edgeH / 4f) {
					offset.y = maxEdgeScrollSpeed.y * Mathf.Clamp01(((cursor.y - (Screen.height - (edgeH / 4f))) / (edgeH / 4f)));
				}

				MoveCamera((Vector2)_mainCamera.transform.position + offset, false);
			}
		}

		/// <summary>
		/// Ignored while moving or when energy is short. The radius is the configured default plus
		/// the party's summed ScanRange, truncated: a default of 2 and stats of 1.5 and 1 give 2 +
		/// 2 = 4.
		/// </summary>
		private void OnScanButtonClicked()
		{
			if (_moveState != MovementState.Stopped) {
				return;
			}
			if (!GameManager.State.EnergyAvailable(GameManager.Config.scanEnergy)) {
				return;
			}
			AudioManager.PlayUISound("Scan");
			GameManager.State.UseEnergy(GameManager.Config.scanEnergy, true);
			var range = (int)(GameManager.State.Characters.Sum(c => c.Stats[StatType.ScanRange]));
			StartCoroutine(ScanSurroundingHexes(_currentTile, GameManager.Instance.config.defaultScanRadius + range));
		}

		/// <summary>
		/// Clears each tile's highlight before emptying the list, so no stale highlight outlives
		/// the path.
		/// </summary>
		private void ClearPath()
		{
			foreach (var tile in _mapPath) {
				tile.HighlightColor = null;
			}
			_mapPath.Clear();
		}

		void DrawPath()
		{
			foreach (var tile in _mapPath) {
				_mapView.Map.SetHighlightColors(tile.Position, _mapView.TileColors.highlighted, null);
			}
		}

		/// <summary>
		/// Takes one tile per pass: it charges move energy (a negative result ends the game),
		/// saves, and waits for the pawn's blink tween. It then commits the tile, time, entry
		/// effects and reveals. The loop ends at the goal, on a stop request or when the path runs
		/// out, and the cleanup always restores Stopped and unlocks the UI.
		/// </summary>
		private IEnumerator MovePath(List<MapTile> path)
		{
			_moveState = MovementState.Moving;
			var nextTileIndex = 0;
			UIManager.Instance.Lock();
			InputManager.Instance.onCancel += StopMoving;
			// Indexes the last element, so an empty list throws; Update only starts this with at
			// least one tile.
			var goalTile = path[path.Count - 1];
			if (path.Count > 1) {
				UIManager.Instance.ShowMoveHint(true);
			}

			while (_currentTile != goalTile && _moveState != MovementState.Stopped && nextTileIndex < path.Count) {
				if(GameManager.State.UseEnergy(GameManager.Config.moveEnergy, true) < 0) {
					StopMoving();
					GameManager.Instance.GameOver(true);
					break;
				}
				// Catches a stop requested between frames by the cancel hook, after energy was
				// already charged for this pass.
				if (_moveState != MovementState.Moving) {
					break;
				}
				_previousTile = _currentTile;
				// Saves before the pawn changes tile, so SafeSaveData still holds the position
				// before this step.
				MakeSafeSave();
				var nextTile = path[nextTileIndex];
				_mapView.BlinkTile(nextTile);
				bool viewMoving = true;
				_playerView.BlinkingMovement(_mapView.TileToWorldPosition(nextTile.Position), () => { viewMoving = false; });
				// Polls each frame until the BlinkingMovement callback clears the flag, so state
				// only changes after the animation.
				while (viewMoving) {
					yield return null;
				}
				_movedPath.Add(_currentTile);
				_currentTile = nextTile;
				Position = _currentTile.Position;
				GameManager.State.MapPosition = Position;
				// Game time advances by one per tile entered.
				GameManager.State.Time++;
				_currentTile.OnEnterTile();
				RevealAdjacentTiles(_currentTile);
				SetTileExplored(_currentTile);
				_mapView.RefreshColors();
				nextTileIndex++;
			}
			UIManager.Instance.ShowMoveHint(false);
			InputManager.Instance.onCancel -= StopMoving;
			_moveState = MovementState.Stopped;
			UIManager.Instance.Unlock();
		}

		/// <summary>
		/// Single-step move used after escaping combat. It saves before charging energy, and on a
		/// negative result it ends the game without moving. Tile, time and exploration state are
		/// applied only in the tween callback, while the camera animates toward the tile in
		/// parallel.
		/// </summary>
		private void MoveToTile(MapTile tile)
		{
			_previousTile = _currentTile;
			MakeSafeSave();
			if (GameManager.State.UseEnergy(GameManager.Config.moveEnergy, true) < 0) {
				GameManager.Instance.GameOver(true);
				return;
			}
			var targetPos = _mapView.TileToWorldPosition(tile.Position);
			_moveState = MovementState.Moving;
			UIManager.Instance.Lock();
			_playerView.Move(_mapView.TileToWorldPosition(tile.Position), () => {
				_moveState = MovementState.Stopped;
				UIManager.Instance.Unlock();
				_currentTile = tile;
				Position = tile.Position;
				GameManager.State.MapPosition = Position;
				GameManager.State.Time++;
				tile.OnEnterTile();
				SetTileExplored(_currentTile);
				_mapView.RefreshColors();
			});
			MoveCamera(targetPos, true);
		}

		/// <summary>
		/// Explored tiles show the locked colour if flagged Locked, otherwise the explored colour.
		/// </summary>
		private void SetTileExplored(MapTile tile)
		{
			tile.Visibility = TileVisibility.Explored;
			if (tile.HasStatus(MapTile.StatusFlags.Locked)) {
				tile.Color = _mapView.TileColors.locked;
			} else {
				tile.Color = _mapView.TileColors.explored;
			}
		}

		/// <summary>
		/// Expands ring by ring from the start tile, pausing 0.5 s per ring. Every non-null
		/// neighbour of the frontier other than the start tile is scanned, but Locked tiles never
		/// join the next frontier, so scans stop at them. For example, radius 2 scans the start,
		/// its neighbours, then their neighbours. The scan button stays disabled for the whole
		/// coroutine.
		/// </summary>
		private IEnumerator ScanSurroundingHexes(MapTile tile, int radius)
		{
			UIManager.Instance.scanButton.interactable = false;
			var scanned = new List<MapTile>();
			var tiles = new List<MapTile>();
			tiles.Add(tile);
			ScanTile(tile);
			scanned.Add(tile);
			var nextTiles = new List<MapTile>();
			var scannedTiles = new List<MapTile>();
			for (int r = 1; r <= radius; r++) {
				nextTiles.Clear();
				foreach (var t in tiles) {
					foreach (var neighbor in _mapView.Map.GetNeighbors(t, true).Where(tt => tt != null && !scanned.Contains(tt))) {
						ScanTile(neighbor);
						if (neighbor != null && neighbor.HasStatus(MapTile.StatusFlags.Locked)) {
							continue;
						}
						nextTiles.Add(neighbor);
						scannedTiles.Add(neighbor);
					}
				}
				tiles.Clear();
				tiles.AddRange(nextTiles);
				yield return new WaitForSeconds(0.5f);
			}
			// Second pass: invisible Locked neighbours of reached tiles are scanned too, using the
			// GetNeighbors overload without the flag.
			foreach (var t in scannedTiles) {
				foreach (var neighbor in _mapView.Map.GetNeighbors(t).Where(tt => tt != null && tt.Visibility == TileVisibility.Invisible)) {
					if(neighbor.HasStatus(MapTile.StatusFlags.Locked)) {
						ScanTile(neighbor);
					}
				}
			}
			// Third pass: invisible neighbours just beyond the scanned area get the shape
			// treatment, which outlines the ship's form without scanning its contents.
			foreach (var t in scannedTiles) {
				foreach (var neighbor in _mapView.Map.GetNeighbors(t, true).Where(tt => tt != null && tt.Visibility == TileVisibility.Invisible)) {
					ScanShipShape(neighbor);
				}
			}
			_mapView.RefreshColors();
			UIManager.Instance.scanButton.interactable = true;
		}

		/// <summary>
		/// Target colour: clear for empty tiles, locked over any visibility, explored for Explored
		/// or ExploredInFog, and scanned otherwise. The tween flashes white for 0.1 s then fades to
		/// that colour over 0.3 s, refreshing the view each tick. Visibility becomes Unexplored
		/// unless the tile is already explored.
		/// </summary>
		private void ScanTile(MapTile tile)
		{
			var color = Color.clear;
			if (!tile.IsEmpty) {
				if (tile.HasStatus(MapTile.StatusFlags.Locked)) {
					color = _mapView.TileColors.locked;
				} else if (tile.Visibility == TileVisibility.Explored) {
					color = _mapView.TileColors.explored;
				} else if (tile.Visibility == TileVisibility.ExploredInFog) {
					color = _mapView.TileColors.explored;
				} else {
					color = _mapView.TileColors.scanned;
				}
			}
			var seq = DOTween.Sequence();
			seq.Append(DOTween.To(() => tile.Color, (c) => { tile.Color = c; _mapView.RefreshColors(); }, Color.white, 0.1f));
			seq.Append(DOTween.To(() => tile.Color, (c) => { tile.Color = c; _mapView.RefreshColors(); }, color, 0.3f));
			if (tile.Visibility != TileVisibility.Explored && tile.Visibility != TileVisibility.ExploredInFog) {
				tile.Visibility = TileVisibility.Unexplored;
			}
		}

		/// <summary>
		/// Locked non-empty tiles become Explored; other non-empty tiles that are not already
		/// explored become Covered. The final colour is read from TileColorForVisibility after this
		/// update, then animated with the same white flash as ScanTile.
		/// </summary>
		private void ScanShipShape(MapTile tile)
		{
			var color = Color.clear;
			if (!tile.IsEmpty) {
				if (tile.HasStatus(MapTile.StatusFlags.Locked)) {
					color = _mapView.TileColors.locked;
					tile.Visibility = TileVisibility.Explored;
				} else if (tile.Visibility != TileVisibility.Explored && tile.Visibility != TileVisibility.ExploredInFog) {
					tile.Visibility = TileVisibility.Covered;
				}
			}
			color = _mapView.TileColorForVisibility(tile);
			var seq = DOTween.Sequence();
			seq.Append(DOTween.To(() => tile.Color, (c) => { tile.Color = c; _mapView.RefreshColors(); }, Color.white, 0.1f));
			seq.Append(DOTween.To(() => tile.Color, (c) => { tile.Color = c; _mapView.RefreshColors(); }, color, 0.3f));
		}

		/// <summary>
		/// Only Invisible neighbours are touched, so tiles already seen keep their state as the
		/// pawn walks.
		/// </summary>
		private void RevealAdjacentTiles(MapTile currentTile)
		{
			var neighbors = _mapView.Map.GetNeighbors(currentTile, true).Where(tt => tt != null && tt.Visibility == TileVisibility.Invisible);
			foreach (var neighbor in neighbors) {
				RevealNeighborTile(neighbor);
			}
		}

		/// <summary>
		/// Sets the colour at once with no tween, and empty tiles are left alone. Locked tiles
		/// become Unexplored with the locked colour. When called from RevealAdjacentTiles the tile
		/// is Invisible, so the final else applies and it becomes Covered.
		/// </summary>
		private void RevealNeighborTile(MapTile tile)
		{
			var color = Color.clear;
			if (!tile.IsEmpty) {
				if (tile.HasStatus(MapTile.StatusFlags.Locked)) {
					color = _mapView.TileColors.locked;
					tile.Visibility = TileVisibility.Unexplored;
				} else {
					if (tile.Visibility == TileVisibility.Explored) {
						color = _mapView.TileColors.explored;
					} else if (tile.Visibility == TileVisibility.Covered) {
						color = _mapView.TileColors.covered;
					} else if (tile.Visibility == TileVisibility.Fog) {
						color = _mapView.TileColors.fog;
					} else if (tile.Visibility == TileVisibility.Unexplored) {
						color = _mapView.TileColors.covered;
					} else if (tile.Visibility == TileVisibility.ExploredInFog) {
						color = _mapView.TileColors.explored;
					} else {
						color = _mapView.TileColors.covered;
					}
					if (tile.Visibility != TileVisibility.Explored && tile.Visibility != TileVisibility.ExploredInFog) {
						tile.Visibility = TileVisibility.Covered;
					}
				}
				tile.Color = color;
				_mapView.RefreshColors();
			}
		}

		/// <summary>
		/// Only raises a flag, so the dialogue that called it can finish before OnConversationEnd
		/// starts the fight.
		/// </summary>
		private void PrepareStartCombat()
		{
			Debug.Log("PrepareStartCombat");
			_startCombatAfterConversation = true;
		}

		/// <summary>
		/// Priority: pending post-combat triggers first, then a combat requested from dialogue,
		/// otherwise the encounter's talk button is shown again.
		/// </summary>
		private void OnConversationEnd(Transform actor)
		{
			if (_postCombatConversation) {
				_postCombatConversation = false;
				StartCoroutine(RunPostCombatTriggers());
			} else if (_startCombatAfterConversation) {
				_startCombatAfterConversation = false;
				StartCombat();
				StartCoroutine(TutorialBarkCoroutine());
			} else {
				var encounter = _currentTile.GetContents<EncounterTile>();
				if (encounter != null) {
					encounter.ShowTalkButton();
				}
			}
		}

		private IEnumerator TutorialBarkCoroutine()
		{
			yield return new WaitForSeconds(2.5f);
			Events.Tutorial("06_Battle");
		}

		/// <summary>
		/// Requires an EnemySpawn on the current tile. Once the combat scene is loaded, enemy units
		/// left in CombatManager are removed. The list is copied first so RemoveUnit does not
		/// change the collection being enumerated. Each template then gets its override level if
		/// one is set, otherwise a rolled level: overrides [0, 3] roll unit 0 and give unit 1 level
		/// 3. Templates that fail to load are skipped.
		/// </summary>
		public void StartCombat()
		{
			var spawn = System.Array.Find(_currentTile.Contents, c => c is EnemySpawn) as EnemySpawn;
			if (spawn == null) {
				Debug.LogError("No spawn found for StartCombat()");
				return;
			}
			IsInCombat = true;
			UIManager.Instance.LockRoomUI();
			GameSceneManager.Instance.TransitionToCombat(_currentTile.Position, () => {
				var killParents = new List<CombatUnit>();
				killParents.AddRange(CombatManager.Instance.Units);
				foreach (var kp in killParents) {
					if (kp.Team == CombatTeam.Enemy) {
						CombatManager.Instance.RemoveUnit(kp);
					}
				}
				var spawnGen = new EnemySpawnGenerator(_mapView.Map, null);
				for(int i = 0; i < spawn.saveData.UnitTemplatePaths.Length; i++) {
					var path = spawn.saveData.UnitTemplatePaths[i];
					var template = AssetPath.Load<UnitTemplate>(path);
					if (template == null) {
						Debug.LogError("Unit template not found in EnemySpawn, path: " + path);
						continue;
					}
					var level = 1;
					var overrideLevels = spawn.saveData.OverrideLevels;
					if (overrideLevels != null && overrideLevels.Length > i && overrideLevels[i] > 0) {
						level = overrideLevels[i];
					} else {
						level = spawnGen.RollEnemyLevel(GameManager.Instance.CurrentShipLevel);
					}
					var unit = template.GetUnit(level);
					CombatManager.Instance.AddUnit(unit, template.unitView, template.characterMap);
				}
				CombatManager.Instance.StartCombat();
			});
		}

		/// <summary>
		/// A GameOver result ends the game here, first recording the current tile's portrait as the
		/// killer in arena mode; every other result continues in PostCombat.
		/// </summary>
		public void EndCombat(CombatResult result)
		{
			_lastCombatResult = result;
			if(result.result == CombatEnd.GameOver) {
				if(GameManager.State.ArenaMode) {
					GameManager.State.ArenaScore.KilledBy = GameManager.Player.CurrentTile.GetPortraitName();
				}
				GameManager.Instance.GameOver(false);
				return;
			}
			StartCoroutine(PostCombat());
		}

		/// <summary>
		/// After an escape, the encounter's visited mark is cleared, and after the map transition
		/// the pawn steps back to _previousTile, paying move energy again. Any other result opens
		/// the rewards.
		/// </summary>
		private IEnumerator PostCombat()
		{
			yield return new WaitForSeconds(0.5f);
			AudioManager.Instance.PlayRandomMusic(GameManager.Instance.config.explorationMusic, 2f);
			if (_lastCombatResult.result == CombatEnd.PlayerEscaped) {
				UIManager.Instance.UnlockRoomUI();
				var encounter = _currentTile.GetContents<EncounterTile>();
				if(encounter != null) {
					encounter.ClearVisited();
				}
				GameSceneManager.Instance.TransitionToMap(() => MoveToTile(_previousTile));
				IsInCombat = false;
			} else if (_lastCombatResult.result != CombatEnd.GameOver) {
				ShowCombatResults();
			}
		}

		private void ShowCombatResults()
		{
			var charLevelSum = 0;
			foreach (var character in GameManager.State.Characters) {
				charLevelSum += character.Level;
			}
			// The average level is truncated: levels 3, 4 and 4 give 11 / 3 = 3.67, which becomes
			// 3.
			var avgCharLevel = (int)(charLevelSum / (float)GameManager.State.Characters.Count);
			_lastCombatResult.xpGained = 0;
			// Summoned enemies give no XP. Each other enemy's level is clamped to 1–10 before
			// scaling.
			foreach (var enemy in _lastCombatResult.defeatedEnemies) {
				if(enemy.Summoner != null) {
					continue;
				}
				Debug.Log(enemy.Template.name);
				_lastCombatResult.xpGained += GameConfiguration.CalculateScaledEnemyXP(enemy.Template.XP, avgCharLevel, Mathf.Clamp(enemy.Template.level,1,10));
			}
			_lastCombatResult.loot = new List<InventoryItem>();
			_lootSpawn = System.Array.Find(_currentTile.Contents, c => c is LootSpawn) as LootSpawn;
			if (_lootSpawn != null) {
				// Loot is rolled only when the spawn is empty and set to auto-generate. Explicit
				// generate parameters win; otherwise the roll uses the tile's enemy templates plus
				// the party's summed scavenging bonus, truncated to int.
				if (_lootSpawn.NumItems == 0 && _lootSpawn.saveData.AutoGenerateLoot) {
					// Roll loot
					var scavengingBonus = (float)GameManager.State.Characters.Sum(c => Skills.ScavengingLootBonus(c.Stats.GetValue(StatType.Scavenging)));
					if (_lootSpawn.saveData.GenerateParameters != null && _lootSpawn.saveData.GenerateParameters.Count > 0) {
						_lootSpawn.RollLootWithParameters(_lootSpawn.saveData.GenerateParameters);
					} else {
						var enemySpawn = System.Array.Find(_currentTile.Contents, c => c is EnemySpawn) as EnemySpawn;
						_lootSpawn.RollEnemyLoot(enemySpawn.saveData.UnitTemplatePaths, GameManager.Instance.CurrentShipLevel, (int)scavengingBonus);
					}
				}
				if (_lootSpawn.NumItems > 0) {
					_lastCombatResult.loot.AddRange(_lootSpawn.Items);
				}
			}
			// The panel is created once under the room canvas and reused for later fights.
			if (_combatRewardsPanel == null) {
				var asset = Resources.Load<GameObject>("UI/CombatRewardsPanel").GetComponent<CombatRewardsPanel>();
				_combatRewardsPanel = Instantiate(asset).GetComponent<CombatRewardsPanel>();
				_combatRewardsPanel.transform.SetParent(UIManager.Instance.RoomCanvas.transform, false);
			}
			_combatRewardsPanel.Show(_lastCombatResult.xpGained, _lastCombatResult.loot, OnLootTaken, OnLootComplete);
		}

		/// <summary>
		/// Items go to the inventory only when the loot spawn actually hands them over.
		/// </summary>
		private void OnLootTaken(InventoryItem item)
		{
			var taken = _lootSpawn.TakeItem(item);
			if (taken != null) {
				GameManager.State.Inventory.AddItem(taken);
			}
		}

		/// <summary>
		/// Strips the encounter, enemy spawn, loot and icon from the tile, both their data and
		/// their components, so the fight cannot recur. Each living character receives the full XP
		/// amount. If a conversation is open, the triggers wait until it ends.
		/// </summary>
		private void OnLootComplete()
		{
			_combatRewardsPanel.Hide();
			// Clear encounter from map
			_currentTile.RemoveContentData<EncounterTileData>();
			_currentTile.RemoveContents<EncounterTile>();
			_currentTile.RemoveContentData<EnemySpawnData>();
			_currentTile.RemoveContents<EnemySpawn>();
			_currentTile.RemoveContentData<LootSpawnData>();
			_currentTile.RemoveContents<LootSpawn>();
			_currentTile.RemoveContentData<TileIconData>();
			_currentTile.RemoveContents<TileIcon>();
			// XP
			foreach(var character in GameManager.State.Characters) {
				if(character.Health > 0) {
					character.AddXP(_lastCombatResult.xpGained);
				}
			}

			if (DialogueManager.IsConversationActive) {
				_postCombatConversation = true;
			} else {
				StartCoroutine(RunPostCombatTriggers());
			}
		}

		/// <summary>
		/// Runs the enabled CombatTileTrigger contents one at a time, waiting for each callback
		/// before the next, and returns to the map only after all of them.
		/// </summary>
		private IEnumerator RunPostCombatTriggers()
		{
			foreach (var c in _currentTile.Contents) {
				var t = c as CombatTileTrigger;
				if (t != null && t.enabled) {
					bool finished = false;
					t.EndCombat(_lastCombatResult, () => finished = true);
					while (!finished) { 
						yield return null; 
					}
				}
			}
			ReturnFromCombat();
		}

		/// <summary>
		/// A win marks the encounter cleared and updates its icon. Living characters get their
		/// shields refilled after the transition back is started.
		/// </summary>
		private void ReturnFromCombat()
		{
			if (_lastCombatResult.result == CombatEnd.PlayerWon) {
				var encounter = _currentTile.GetContents<EncounterTile>();
				if (encounter != null) {
					encounter.IsCleared = true;
					var icon = _currentTile.GetContents<TileIcon>();
					if (icon != null) {
						icon.UpdateMapIcon();
					}
				}
			}
			UIManager.Instance.UnlockRoomUI();
			GameSceneManager.Instance.TransitionToMap(null);
			IsInCombat = false;
			foreach (var character in GameManager.State.Characters) {
				if (character.Health > 0) {
					character.Shields = character.MaxShields;
				}
			}
		}

		/// <summary>
		/// Needs InitializeMap to have built _pathfinder. The count is the size of the list the
		/// pathfinder fills for a route through uncovered tiles to the landing tile.
		/// </summary>
		public int GetTileCountToLandingTile()
		{
			var path = new List<MapTile>();
			var goalTile = _mapView.Map.GetLandingTile();
			_pathfinder.FindPath(_currentTile, goalTile, path, PathFinderOptions.UncoveredOnly);
			return path.Count;
		}

		/// <summary>
		/// Persists the map only when it is a concrete Map, then snapshots the full save data into
		/// SafeSaveData, replacing the previous snapshot.
		/// </summary>
		private void MakeSafeSave()
		{
			var map = _mapView.Map as Map;
			if (map != null) {
				GameManager.SaveManager.SaveMap(GameManager.Instance.CurrentShip.MapName, map);
			}
			SafeSaveData = GameManager.SaveManager.CreateSaveData();
		}
	} // PlayerController
} // namespace Derelicts
