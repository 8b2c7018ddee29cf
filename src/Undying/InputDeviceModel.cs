namespace Undying
{
    /// <summary>
    /// The kind of input device the player is using, which picks the button icons and texts. The
    /// readers name each kind in several ways; XBOX_360 is a pad the device system never reports.
    /// </summary>
    public enum InputDeviceModel
    {
        KeyboardAndMouse,
        Keyboard = KeyboardAndMouse,
        keyboard = KeyboardAndMouse,
        KeyboardMouse = KeyboardAndMouse,
        MouseKeyboard = KeyboardAndMouse,
        KeyBoardMouse = KeyboardAndMouse,
        PC = KeyboardAndMouse,
        Mouse = KeyboardAndMouse,
        XBox,
        Xbox = XBox,
        xbox = XBox,
        XBOX_ONE = XBox,
        VCI = XBox,
        PlayStation,
        PS = PlayStation,
        Ps = PlayStation,
        ps = PlayStation,
        PS4 = PlayStation,
        PS5 = PlayStation,
        Switch,
        NS = Switch,
        Nintendo = Switch,
        SWITCH = Switch,
        XBOX_360
    }
}
