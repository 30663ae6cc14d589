/*
 * Shows a small text box next to the map tile under the cursor while the UI is in map state. Start
 * subscribes to the game-start event, which supplies the map view, and to UI state changes, which
 * are cached in _state; OnDestroy removes both handlers. Each frame Update turns the cursor into a
 * tile and calls Move only when the tile changes or the box is hidden. Move picks the text from
 * the tile's visibility and lock status, places the box, and shows it only when the text is
 * non-empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    /// <summary>
    /// Pop-up that shows a text for the map tile beneath the cursor.
    /// </summary>
    public class MapViewPopup : MonoBehaviour
    {
        /// <summary>
        /// When false, the box shows the locked text over locked tiles that are neither covered nor
        /// invisible; when true, it shows the ChangeText string over unlocked tiles that are not
        /// invisible.
        /// </summary>
        public bool isFollowCursor;
        private IMapView _mapView;
        private RectTransform _rt;
        private Image _frame;
        private TextMeshProUGUI _popupText;
        private UIManager.UIState _state;
        /// <summary>
        /// Tile the box was last placed over; Update compares against it so Move runs again only
        /// when the cursor enters a different tile.
        /// </summary>
        private Vector2i _tilePosition;
        /// <summary>
        /// Mirrors the enabled state of the frame and text so Show can skip toggles that would
        /// change nothing.
        /// </summary>
        private bool _isVisible;
        private GameManager _gameManager;

        /// <summary>
        /// Offset in reference-resolution units added to the anchored position so the box sits up
        /// and to the right of the tile's point rather than on it.
        /// </summary>
        private Vector2 _safeMargin = new Vector2(15, 15);

        private string _popUpStringLocked = "Locked";
        private string _popUpString = string.Empty;

        #region Monobehaviour functions

        private void Awake()
        {
            _rt = transform as RectTransform;

            _frame = GetComponent<Image>();
            // The text component must sit on the first child of this object.
            _popupText = _rt.GetChild(0).GetComponent<TextMeshProUGUI>();
        }

        private void Start()
        {
            _gameManager = GameManager.Instance;
            _gameManager.OnGameStarted += OnGameStarted;
            UIManager.Instance.OnStateChanged += OnUIStateChanged;
            // Read the current state once, since the change event only reports later transitions.
            _state = UIManager.Instance.State;


            // Start hidden, which matches _isVisible's default of false.
            _frame.enabled = false;
            _popupText.enabled = false;
            _popupText.text = string.Empty;
        }

        private void OnDestroy()
        {
            // The UI manager may already be gone during shutdown, so HasInstance is checked before
            // Instance is used to unsubscribe.
            if (UIManager.HasInstance)
            {
                UIManager.Instance.OnStateChanged -= OnUIStateChanged;
            }

            if (_gameManager != null)
            {
                _gameManager.OnGameStarted -= OnGameStarted;
            }
        }

        // Update is called once per frame
        private void Update()
        {
            // If the cursor is over a UI element, hide display.
            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                Show(false);
                return;
            }

            // _mapView stays null until the game-started event fires, so nothing happens before a
            // map exists.
            if (_mapView != null)
            {
                if (_state == UIManager.UIState.Map)
                {
                    var mouseWorldPosition = Camera.main.ScreenToWorldPoint(InputManager.Instance.CursorPosition);

                    var tile = _mapView.WorldToTilePosition(mouseWorldPosition);

                    // While the box is shown and the cursor stays on the same tile, Move is
                    // skipped; a hidden box is re-evaluated every frame so it can reappear.
                    if (!_isVisible || tile != _tilePosition)
                    {
                        Move(tile);
                    }
                }
            }
        }

        #endregion

        #region Private functions

        private void OnGameStarted()
        {
            // Unsubscribes after the first call, so only the first game start sets the map view.
            GameManager.Instance.OnGameStarted -= OnGameStarted;
            _mapView = GameManager.Instance.MapView;
        }

        public void Show(bool show)
        {
            if (show && !_isVisible)
            {
                _frame.enabled = true;
                _popupText.enabled = true;
                _isVisible = true;
            }
            else if(!show && _isVisible)
            {
                _frame.enabled = false;
                _popupText.enabled = false;
                _isVisible = false;
            }
        }

        private void Move(Vector2i position)
        {
            // Get the tile at the position specified and show text box
            var tile = _mapView.Map.GetTile(position);

            // A null tile hides the box.
            if (tile == null)
            {
                Show(false);
                return;
            }

            if (!isFollowCursor)
            {
                // Example with isFollowCursor off: a locked explored tile shows the locked text,
                // while a covered or invisible tile shows nothing whether locked or not.
                if (tile.Visibility != TileVisibility.Covered && tile.Visibility != TileVisibility.Invisible)
                {
                    if (tile.HasStatus(MapTile.StatusFlags.Locked))
                    {
                        _popupText.text = _popUpStringLocked;
                    }
                    else
                    {
                        _popupText.text = string.Empty;
                    }
                }
                else
                {
                    _popupText.text = string.Empty;
                }
            }
            else if (tile.Visibility != TileVisibility.Invisible && !tile.HasStatus(MapTile.StatusFlags.Locked))
            {
                _popupText.text = _popUpString;
            }
            else
            {
                _popupText.text = string.Empty;
            }

            // Set the pop-up text box to active so it animates in / out
            if (_popupText.text != string.Empty)
            {
                // Stored only for tiles that show text; when the box is hidden, Update calls Move
                // every frame anyway.
                _tilePosition = position;
                var tileWorldPos = _mapView.TileToWorldPosition(_tilePosition);
                var viewportPos = Camera.main.WorldToViewportPoint(tileWorldPos);

                var reference = UIManager.ReferenceResolution;
                // Converts viewport coordinates to reference-resolution units, with height from
                // the reference and width from the camera aspect. Example: reference height 1080
                // at 16:9 gives width 1920, so viewport (0.5, 0.5) becomes (975, 555) after the
                // 15-unit margin.
                var width = reference.y * Camera.main.aspect;

                _rt.anchoredPosition = new Vector2(viewportPos.x * width + _safeMargin.x, viewportPos.y * reference.y + _safeMargin.y);

                Show(true);
            }
            else
            {
                Show(false);
            }
        }

        private void OnUIStateChanged(UIManager.UIState state)
        {
            _state = state;

            // Leaving map state hides the box; returning to it shows nothing until Update moves
            // the box.
            if (_state != UIManager.UIState.Map)
            {
                Show(false);
            }
        }

        /// <summary>
        /// Set the text shown when the pop-up follows the cursor
        /// </summary>
        public void ChangeText(string text)
        {
            // Takes effect on the next Move, which runs when the cursor changes tile or while the
            // box is hidden.
            _popUpString = text;
        }

        #endregion
    }
}
