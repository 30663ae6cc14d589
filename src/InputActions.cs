/*
 * Defines the InControl action sets for four input modes: gameplay, the inventory screen, the map
 * and a room view. Each constructor first creates its single actions, then combines them into axis
 * actions: the four directions into one two-axis action, and on the map each pair of zoom actions
 * into a one-axis action. It then calls SetDefaultBindings to attach gamepad, keyboard and mouse
 * defaults. The sets share no state, so one control, such as the left trigger, can mean different
 * things in different sets.
 */
using InControl;


namespace Derelicts
{
	// Actions available in interactive gameplay
	public class DefaultActionSet : PlayerActionSet
	{
		public PlayerAction MoveLeft;
		public PlayerAction MoveRight;
		public PlayerAction MoveUp;
		public PlayerAction MoveDown;
		/// <summary>
		/// Reads the four direction actions as one vector. With the argument order used below, left
		/// and down give negative X and Y, and right and up give positive values.
		/// </summary>
		public PlayerTwoAxisAction Move;
		public PlayerAction Select;
		public PlayerAction Cancel;
        public PlayerAction Inventory;
        public PlayerAction AlternativeAction;

        /// <summary>
        /// Each action must exist before it is combined into Move or bound. So the two-axis action
        /// is built after its four parts, and SetDefaultBindings runs last; calling it earlier
        /// would dereference unassigned fields.
        /// </summary>
        public DefaultActionSet()
		{
			/// Left/right/up/down
			MoveLeft = CreatePlayerAction ("Move Left");
			MoveRight = CreatePlayerAction ("Move Right");
			MoveUp = CreatePlayerAction ("Move Up");
			MoveDown = CreatePlayerAction ("Move Down");
			// Arguments go negative X, positive X, negative Y, positive Y, so pressing up reads as
			// positive Y. Swapping MoveDown and MoveUp would invert vertical movement.
			Move = CreateTwoAxisPlayerAction (MoveLeft, MoveRight, MoveDown, MoveUp);

            Select = CreatePlayerAction("Select");
			Cancel = CreatePlayerAction("Cancel");

            Inventory = CreatePlayerAction("Inventory");

            AlternativeAction = CreatePlayerAction ("AlternativeAction");

            SetDefaultBindings();
		}


		/// <summary>
		/// Several bindings feed each action, so stick, d-pad and mouse input all drive the same
		/// movement and the same Move vector.
		/// </summary>
		public void SetDefaultBindings()
		{
			// "Move Left"
			MoveLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
			MoveLeft.AddDefaultBinding(InputControlType.DPadLeft);
			// Mouse motion is bound alongside the stick, so moving the mouse left also counts as
			// Move Left and feeds the X axis of Move.
			MoveLeft.AddDefaultBinding(Mouse.NegativeX);

			// "Move Right"
			MoveRight.AddDefaultBinding(InputControlType.LeftStickRight);
			MoveRight.AddDefaultBinding(InputControlType.DPadRight);
			MoveRight.AddDefaultBinding(Mouse.PositiveX);

			// "Move Up"
			MoveUp.AddDefaultBinding(InputControlType.LeftStickUp);
			MoveUp.AddDefaultBinding(InputControlType.DPadUp);
			MoveUp.AddDefaultBinding(Mouse.PositiveY);

			// "Move Down"
			MoveDown.AddDefaultBinding(InputControlType.LeftStickDown);
			MoveDown.AddDefaultBinding(InputControlType.DPadDown);
			MoveDown.AddDefaultBinding(Mouse.NegativeY);

            // "Select"
            Select.AddDefaultBinding(InputControlType.Action1);
            // Select and Cancel each accept a gamepad face button plus a mouse button. Cancel also
            // takes Escape, which with Shift below are the only keyboard bindings in this set.
            Select.AddDefaultBinding(Mouse.LeftButton);

            // "Cancel"
            Cancel.AddDefaultBinding(InputControlType.Action2);
			Cancel.AddDefaultBinding(Key.Escape);
            Cancel.AddDefaultBinding(Mouse.RightButton);

            // "Inventory"
            Inventory.AddDefaultBinding(InputControlType.Options);
            Inventory.AddDefaultBinding(InputControlType.Start);
            Inventory.AddDefaultBinding(InputControlType.Menu);

            // multi-use key, for use for some things that'd normally use smth else in InControl
            AlternativeAction.AddDefaultBinding(Key.Shift);
            AlternativeAction.AddDefaultBinding(InputControlType.LeftTrigger);
		}
	}

    /// <summary>
    /// Inventory-screen controls: movement comes from the d-pad only, leaving the bumpers to step
    /// between characters and the triggers to step between pages. The actions share names with
    /// those in DefaultActionSet but are separate objects in a separate set.
    /// </summary>
    public class InventoryActionSet : PlayerActionSet
    {
        public PlayerAction MoveLeft;
        public PlayerAction MoveRight;
        public PlayerAction MoveUp;
        public PlayerAction MoveDown;
        public PlayerTwoAxisAction Move;

        public PlayerAction NextCharacter;
        public PlayerAction PreviousCharacter;
        public PlayerAction NextPage;
        public PlayerAction PreviousPage;

        public InventoryActionSet()
        {
            /// Left/right/up/down
            MoveLeft = CreatePlayerAction("Move Left");
            MoveRight = CreatePlayerAction("Move Right");
            MoveUp = CreatePlayerAction("Move Up");
            MoveDown = CreatePlayerAction("Move Down");
            Move = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, MoveDown, MoveUp);

            NextCharacter = CreatePlayerAction("Next Character");
            PreviousCharacter = CreatePlayerAction("Previous Character");
            NextPage = CreatePlayerAction("Next Page");
            PreviousPage = CreatePlayerAction("Previous Page");

            SetDefaultBindings();
        }


        public void SetDefaultBindings()
        {
            // "Move Left"
            MoveLeft.AddDefaultBinding(InputControlType.DPadLeft);

            // "Move Right"
            MoveRight.AddDefaultBinding(InputControlType.DPadRight);

            // "Move Up"
            MoveUp.AddDefaultBinding(InputControlType.DPadUp);

            // "Move Down"
            MoveDown.AddDefaultBinding(InputControlType.DPadDown);

            // Next/prev character
            NextCharacter.AddDefaultBinding(InputControlType.RightBumper);
            PreviousCharacter.AddDefaultBinding(InputControlType.LeftBumper);

            // The triggers page through the inventory here. In MapActionSet the same triggers
            // zoom, and in DefaultActionSet the left trigger is AlternativeAction.
            NextPage.AddDefaultBinding(InputControlType.RightTrigger);
            PreviousPage.AddDefaultBinding(InputControlType.LeftTrigger);
        }
    }

    // Actions available in map mode
    public class MapActionSet : PlayerActionSet
	{
		public PlayerAction LookLeft;
		public PlayerAction LookRight;
		public PlayerAction LookUp;
		public PlayerAction LookDown;
		/// <summary>
		/// Driven by the right stick only, so looking around the map is separate from the
		/// left-stick movement in DefaultActionSet.
		/// </summary>
		public PlayerTwoAxisAction Look;

		public PlayerAction EnterRoom;
		public PlayerAction ScrollMap;
        public PlayerAction Scan;
        
        public PlayerAction ZoomIn;
		public PlayerAction ZoomOut;
		/// <summary>
		/// Holding the right trigger (ZoomIn) reads positive and holding the left (ZoomOut) reads
		/// negative.
		/// </summary>
		public PlayerOneAxisAction Zoom;

		public PlayerAction ZoomWheelIn;
		public PlayerAction ZoomWheelOut;
		/// <summary>
		/// A separate axis, so code can treat scroll-wheel zoom apart from trigger zoom.
		/// </summary>
		public PlayerOneAxisAction ZoomWheel;

        public MapActionSet()
		{
			/// Left/right/up/down
			LookLeft = CreatePlayerAction ("Look Left");
			LookRight = CreatePlayerAction ("Look Right");
			LookUp = CreatePlayerAction ("Look Up");
			LookDown = CreatePlayerAction ("Look Down");
			Look = CreateTwoAxisPlayerAction (LookLeft, LookRight, LookDown, LookUp);

			// UI stuff
			EnterRoom = CreatePlayerAction("Enter Room");
			ScrollMap = CreatePlayerAction("Scroll Map");
            Scan = CreatePlayerAction("Scan");

            ZoomIn = CreatePlayerAction("Zoom In");
			ZoomOut = CreatePlayerAction("Zoom Out");
			// CreateOneAxisPlayerAction takes the negative action first, then the positive one, so
			// zooming in is the positive direction.
			Zoom = CreateOneAxisPlayerAction(ZoomOut, ZoomIn);

			ZoomWheelIn = CreatePlayerAction("Wheel Zoom In");
			ZoomWheelOut = CreatePlayerAction("Wheel Zoom Out");
			ZoomWheel = CreateOneAxisPlayerAction(ZoomWheelOut, ZoomWheelIn);

            SetDefaultBindings();
		}


		public void SetDefaultBindings()
		{
			// "Look Left"
			LookLeft.AddDefaultBinding(InputControlType.RightStickLeft);

            // "Look Right"
            LookRight.AddDefaultBinding(InputControlType.RightStickRight);

            // "Look Up"
            LookUp.AddDefaultBinding(InputControlType.RightStickUp);

            // "Look Down"
            LookDown.AddDefaultBinding(InputControlType.RightStickDown);

            // UI Stuff
            EnterRoom.AddDefaultBinding(InputControlType.Action4);
			// The only mouse binding in this set apart from the scroll wheel below.
			ScrollMap.AddDefaultBinding(Mouse.MiddleButton);
            Scan.AddDefaultBinding(InputControlType.Action3);

            // Zoom actions
            ZoomIn.AddDefaultBinding(InputControlType.RightTrigger);
			ZoomOut.AddDefaultBinding(InputControlType.LeftTrigger);

			// The wheel's positive direction zooms in, matching the sign of the trigger axis Zoom.
			ZoomWheelIn.AddDefaultBinding(Mouse.PositiveScrollWheel);
			ZoomWheelOut.AddDefaultBinding(Mouse.NegativeScrollWheel);
		}
    }
    
    // Actions available in Room mode
    public class RoomActionSet : PlayerActionSet
    {
        public PlayerAction MoveLeft;
        public PlayerAction MoveRight;
        public PlayerAction MoveUp;
        public PlayerAction MoveDown;
        public PlayerTwoAxisAction Move;


        /// <summary>
        /// Bound to Action4, the same face button as EnterRoom in MapActionSet. The name it is
        /// created with covers both directions.
        /// </summary>
        public PlayerAction ExitRoom;

        public PlayerAction Select;
        public PlayerAction Cancel;


        /// <summary>
        /// Creates and binds only movement and ExitRoom. Movement here, as in the inventory set,
        /// uses the d-pad alone.
        /// </summary>
        public RoomActionSet()
        {
            /// Left/right/up/down
            MoveLeft = CreatePlayerAction("Move Left");
            MoveRight = CreatePlayerAction("Move Right");
            MoveUp = CreatePlayerAction("Move Up");
            MoveDown = CreatePlayerAction("Move Down");
            Move = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, MoveDown, MoveUp);

            // UI stuff
            ExitRoom = CreatePlayerAction("Enter/Exit Room");

            SetDefaultBindings();
        }

        public void SetDefaultBindings()
        {
            // "Move Left"
            MoveLeft.AddDefaultBinding(InputControlType.DPadLeft);

            // "Move Right"
            MoveRight.AddDefaultBinding(InputControlType.DPadRight);

            // "Move Up"
            MoveUp.AddDefaultBinding(InputControlType.DPadUp);

            // "Move Down"
            MoveDown.AddDefaultBinding(InputControlType.DPadDown);

            // UI Stuff
            ExitRoom.AddDefaultBinding(InputControlType.Action4);
        }
    }
}
