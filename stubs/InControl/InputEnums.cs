// Stand-in for InControl: the binding sources the game's action sets name.
namespace InControl
{
    public enum InputControlType
    {
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        LeftTrigger,
        RightTrigger,
        LeftBumper,
        RightBumper,
        Action1,
        Action2,
        Action3,
        Action4,
        Menu,
        Options,
        Start,
    }

    public enum Mouse
    {
        LeftButton,
        RightButton,
        MiddleButton,
        NegativeX,
        PositiveX,
        NegativeY,
        PositiveY,
        PositiveScrollWheel,
        NegativeScrollWheel,
    }

    /// <summary>
    /// InControl's Key covers the whole keyboard, but this stub has only Shift and Escape.
    /// </summary>
    public enum Key
    {
        Shift,
        Escape,
    }

    public enum BindingSourceType
    {
        DeviceBindingSource,
    }
}
