/*
 * Routes keyboard, mouse and gamepad input into UI behaviour through one scene-wide component.
 * Awake creates four action sets. Each set reports input-type changes to one handler, which flips
 * IsControllerActive, swaps the system pointer for the RectTransform cursor and fires
 * onControllerChanged. UIManager state changes decide which of the map, room and inventory sets is
 * enabled. Each Update moves the cursor by stick or mouse and fires onSelect, registered listeners
 * and onCancel. While inventory actions are enabled, it also sends timed move events to the
 * selected UI element.
 */
namespace Derelicts
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using System.Collections.Generic;
    using InControl;
    using AClockworkBerry;

    public class InputManager : MonoBehaviour
    {
        #region SingletonStuff

        static InputManager _instance;
        public static InputManager Instance
        {
            // Lazily searches the scene for the first InputManager when none is cached yet, and
            // returns null if the scene has none.
            get { if (_instance == null) { _instance = FindObjectOfType<InputManager>(); } return _instance; }
        }
        /// <summary>
        /// Unlike Instance, this never searches the scene, so it is true only once Awake or the
        /// Instance getter has cached an instance.
        /// </summary>
        public static bool HasInstance { get { return _instance != null; } }

        #endregion

        private const float _moveRepeatDelay = 0.3f;    // The first delay after a D-Pad press
        private const float _moveRepeatRate = 0.1f;     // Gap between D-Pad presses
        public RectTransform cursor;                    // The cursor object which moves around the UI
        public float cursorSensitivity;                 // Distance the cursor moves when joystick is in fully extended position
        public static DefaultActionSet Actions;         // General default set of player actions
        public static MapActionSet MapActions;          // Player ship room map actions
        public static RoomActionSet RoomActions;        // Room action buttons
        public static InventoryActionSet InventoryActions;  // Crew management inventory actions
        public System.Action onSelect;
        public System.Action onCancel;
        public System.Action<bool> onControllerChanged;

        /// <summary>
        /// Pairs a PlayerAction with the callback to run on a frame where that action was pressed.
        /// Removal matches on both fields.
        /// </summary>
        private struct ListenerPair
        {
            public PlayerAction action;
            public System.Action callback;
        }
        /// <summary>
        /// Nothing prevents the same pair from being added twice, in which case each copy runs on
        /// every press.
        /// </summary>
        List<ListenerPair> _callbacks = new List<ListenerPair>();
        Vector3 _lastMousePosition;                 // Previous mouse position this tick    
        public bool IsControllerActive { get; private set; }   /// Returns whether controller is active
        private bool _cursorEnabled;                    // Enable/disable ui cursor
        private float _dpadTimer;                       // Used for dpad repeated actions (i.e. bar equalization)
        private bool _isRepeating;                      // Used to determine whether some actions are repeated (i.e. bar equalization)
        private bool _useSoftCursor;                    // Whether the software cursor should be force enabled in mouse and keyboard mode
        public bool UseSoftCursor                       // Takes control of the pointer and makes this into the software cursor
        {
            get { return _useSoftCursor; }
            // Turning the soft cursor on always shows it. Turning it off hides the cursor only in
            // mouse mode, because in controller mode the cursor stays as the pointer. Both
            // branches use cursor without a null check, so it must be assigned first.
            set
            {
                _useSoftCursor = value;
                if (_useSoftCursor)
                {
                    _cursorEnabled = true;
                    cursor.gameObject.SetActive(true);
                    Cursor.visible = false;
                }
                else if (!IsControllerActive)
                {
                    _cursorEnabled = false;
                    cursor.gameObject.SetActive(false);
                    Cursor.visible = true;
                }
            }
        }
        public Vector2 CursorPosition    // Returns the actual position of the cursor in game
        {
            // In controller mode the anchored position is scaled from reference units to pixels,
            // so callers get the same space as Input.mousePosition.
            get { return IsControllerActive ? CursorToScreenPosition() : (Vector2)Input.mousePosition; }
        }

        void Awake()
        {
            // Only the first instance becomes the singleton. Every instance still replaces the
            // static action sets below.
            if (_instance == null)
            {
                _instance = this;
            }

            // Starts in mouse mode with the system pointer shown and the UI cursor hidden.
            Cursor.visible = true;
            _cursorEnabled = false;
            if (cursor != null)
            {
                cursor.gameObject.SetActive(false);
            }

            Actions = new DefaultActionSet();
            // All four sets share one handler, so a device switch seen by any of them changes the
            // mode.
            Actions.OnLastInputTypeChanged += OnInputTypeChanged;

            MapActions = new MapActionSet();
            MapActions.OnLastInputTypeChanged += OnInputTypeChanged;

            RoomActions = new RoomActionSet();
            RoomActions.OnLastInputTypeChanged += OnInputTypeChanged;

            InventoryActions = new InventoryActionSet();
            InventoryActions.OnLastInputTypeChanged += OnInputTypeChanged;
        }

        private void Start()
        {
            // If no UIManager exists when Start runs, no subscription is made and the map, room
            // and inventory sets are never switched by this instance.
            if (UIManager.HasInstance)
            {
                UIManager.Instance.OnStateChanged += OnUIStateChanged;
            }
        }

        void OnDestroy()
        {
            Actions.OnLastInputTypeChanged -= OnInputTypeChanged;
            MapActions.OnLastInputTypeChanged -= OnInputTypeChanged;
            RoomActions.OnLastInputTypeChanged -= OnInputTypeChanged;
            InventoryActions.OnLastInputTypeChanged -= OnInputTypeChanged;
            if (UIManager.HasInstance)
            {
                UIManager.Instance.OnStateChanged -= OnUIStateChanged;
            }
        }

        public void SetCursorEnabled(bool enable)
        {
            // Without a cursor the requested state is not even remembered.
            if (cursor == null) { return; }

            _cursorEnabled = enable;
            // The request is stored even in mouse mode, so a later switch to a controller shows
            // the cursor only if it was enabled here.
            cursor.gameObject.SetActive(IsControllerActive ? enable : false);
        }

        public void AddListener(PlayerAction action, System.Action callback)
        {
            ListenerPair listener = new ListenerPair();
            listener.action = action;
            listener.callback = callback;

            _callbacks.Add(listener);
        }

        public void RemoveListener(PlayerAction action, System.Action callback)
        {
            // Only the first matching pair is removed. Breaking right after Remove keeps the
            // enumeration from continuing over the modified list.
            foreach(ListenerPair callbacks in _callbacks)
            {
                if (callbacks.action == action && callbacks.callback == callback)
                {
                    _callbacks.Remove(callbacks);
                    break;
                }
            }
        }

        private void OnUIStateChanged(UIManager.UIState state)
        {
            // The Combat state and unlisted states leave the sets as they were, and the default
            // Actions set is never toggled here.
            switch (state)
            {
                case UIManager.UIState.Map:
                    MapActions.Enabled = true;
                    RoomActions.Enabled = false;
                    InventoryActions.Enabled = false;
                    break;
                case UIManager.UIState.Room:
                    MapActions.Enabled = false;
                    RoomActions.Enabled = true;
                    InventoryActions.Enabled = false;
                    break;
                case UIManager.UIState.CrewUI:
                    MapActions.Enabled = false;
                    RoomActions.Enabled = false;
                    InventoryActions.Enabled = true;
                    break;
                case UIManager.UIState.Combat:
                    break;
            }
        }

        // Automatically called when the value of Actions.LastInputType changes
        void OnInputTypeChanged(BindingSourceType type)
        {
            // If the type changed to controller  input
            if (type == BindingSourceType.DeviceBindingSource)
            {
                // If the controller was not active yet
                if (!IsControllerActive)
                {
                    // Entering controller mode only on the transition keeps repeated gamepad input
                    // from resetting the cursor each time.
                    IsControllerActive = true;

                    Cursor.visible = false;
                    if (cursor != null)
                    {
                        // Show controller cursor
                        if (_cursorEnabled)
                        {
                            cursor.gameObject.SetActive(true);
                        }
                        
                        // Get real position
                        Vector2 mousePos = MouseToCursorPosition();
                        // The cursor starts where the mouse was, converted to reference units. If
                        // the mouse lies outside that area it is centred instead: with a 1920x1080
                        // reference and a mouse at x of -50, the cursor goes to (960, 540).
                        Vector2 refRes = UIManager.ReferenceResolution;
                        // Rescale x from the aspect-based internal width to the reference width
                        mousePos.x = (mousePos.x / (refRes.y * Camera.main.aspect)) * refRes.x;

                        // Center the cursor if outside the reference resolution
                        if (mousePos.x < 0 || mousePos.x > refRes.x || mousePos.y < 0 || mousePos.y > refRes.y)
                        {
                            mousePos = new Vector2(refRes.x * 0.5f, refRes.y * 0.5f);
                        }

                        // Place cursor
                        cursor.anchoredPosition = mousePos;
                    }

                    // Fire callback
                    onControllerChanged.SafeInvoke(true);
                }
            }
            else
            {
                // If the controller was active
                if (IsControllerActive)
                {
                    // Mouse or keyboard input while already in mouse mode does nothing, so
                    // onControllerChanged fires only on actual switches.
                    IsControllerActive = false;
                    Cursor.visible = true;

                    if (cursor != null)
                    {
                        // Hide controller cursor
                        cursor.gameObject.SetActive(false);
                    }

                    // Fire callback
                    onControllerChanged.SafeInvoke(false);
                }
            }
        }

        // Converts internal cursor position to reference screen resolution
        private Vector2 CursorToScreenPosition()
        {
            // For example, anchored (960, 540) with a 1920x1080 reference on a 1280x720 screen
            // gives (640, 360).
            Vector2 pos = cursor.anchoredPosition;
            pos.x = (pos.x / UIManager.ReferenceResolution.x) * Screen.width;
            pos.y = (pos.y / UIManager.ReferenceResolution.y) * Screen.height;
            return pos;
        }

        // Converts mouse position to the relative position within the cursor area, optionally clamping
        private Vector2 MouseToCursorPosition(bool clamp = false)
        {
            // The internal width comes from the reference height times the camera aspect. A height
            // of 1080 at aspect 2.0 gives a range of 2160, which can exceed ReferenceResolution.x.
            // Camera.main must exist.
            Vector3 pos = Input.mousePosition;

            // Calculate internal screen width from aspect ratio
            float x = UIManager.ReferenceResolution.y * Camera.main.aspect;

            // Convert mouse position from screen space to internal
            pos.x = (pos.x / Screen.width) * x;
            pos.y = (pos.y / Screen.height) * UIManager.ReferenceResolution.y;

            // Clamping keeps the cursor inside the internal area when the mouse leaves the window.
            if (clamp)
            {
                // Clamp to screen size
                pos.x = Mathf.Clamp(pos.x, 0, x);
                pos.y = Mathf.Clamp(pos.y, 0, UIManager.ReferenceResolution.y);
            }

            return pos;
        }

        void Update()
        {
            // View log
            if (Input.GetKeyDown(KeyCode.F2)) { ScreenLogger.Instance.ShowLog = !ScreenLogger.Instance.ShowLog; }

            if (IsControllerActive)
            {
                // Move cursor using left thumb stick input
                if (_cursorEnabled && cursor != null)
                {
                    // The stick value is added once per frame. With a sensitivity of 10, full
                    // right tilt moves the cursor 10 units per frame, stopping at the reference
                    // edges.
                    Vector2 position = cursor.anchoredPosition;
                    position += cursorSensitivity * Actions.Move.Value;

                    Vector2 refRes = UIManager.ReferenceResolution;
                    position.x = Mathf.Clamp(position.x, 0, refRes.x);
                    position.y = Mathf.Clamp(position.y, 0, refRes.y);
                    cursor.anchoredPosition = position;
                }

                // Send events on controller button presses
                if (Actions.Select.WasPressed)
                {
                    onSelect.SafeInvoke();
                }
                // An indexed loop reads the list as it stands each frame. These listeners, like
                // onSelect, fire only in controller mode.
                for (int i = 0; i < _callbacks.Count; i++)
                {
                    ListenerPair listeners = _callbacks[i];
                    if (listeners.action.WasPressed)
                    {
                        listeners.callback();
                    }
                }

                // Navigation
                if (InventoryActions.Enabled)
                {
                    // Directional menu navigation runs only while the crew inventory set is
                    // enabled.
                    SendNavigationEvents();
                }
            }
            else if (UseSoftCursor)
            {
                // Move cursor with mouse
                cursor.anchoredPosition = MouseToCursorPosition(true);
            }

            // Send events on keyboard and mouse button presses
            if (Actions.Cancel.WasPressed)
            {
                // Cancel is checked outside the mode branches, so it fires for both controller and
                // keyboard or mouse.
                onCancel.SafeInvoke();
            }
        }

        private void SendNavigationEvents()
        {
            // New move events are sent only after the timer has run out, which spaces out repeats
            // while the stick is held.
            if (_dpadTimer <= 0)
            {
                AxisEventData eventData = new AxisEventData(EventSystem.current);
                // Directions are checked in a fixed order: right, then left, then up, then down. A
                // diagonal therefore resolves to the horizontal direction.
                eventData.moveDir = MoveDirection.None;

                // Get currently selected UI element
                GameObject target = EventSystem.current.currentSelectedGameObject;

                // Get movement direction
                if (Actions.Move.Right) { eventData.moveDir = MoveDirection.Right; }
                else if (Actions.Move.Left) { eventData.moveDir = MoveDirection.Left; }
                else if (Actions.Move.Up) { eventData.moveDir = MoveDirection.Up; }
                else if (Actions.Move.Down) { eventData.moveDir = MoveDirection.Down; }

                // Holding right sends one event at once and sets the timer to 0.3. While right is
                // still held, further events follow every 0.1 seconds.
                if (eventData.moveDir != MoveDirection.None)
                {
                    // Navigate UI element
                    ExecuteEvents.Execute(target, eventData, ExecuteEvents.moveHandler);

                    // Delay until next fake button press
                    _dpadTimer = _isRepeating ? _moveRepeatRate : _moveRepeatDelay;
                    _isRepeating = true;
                }
                else
                {
                    // Reaching the timer with no direction held resets repetition, so the next
                    // press waits the longer first delay again.
                    _isRepeating = false;
                }
            }

            // Tick down d pad event timer
            _dpadTimer -= Time.unscaledDeltaTime;
            // Releasing the stick clears the timer, so the next press navigates on that same
            // frame.
            if (Actions.Move.Value == Vector2.zero) { _dpadTimer = 0; }
        }
    }
}
