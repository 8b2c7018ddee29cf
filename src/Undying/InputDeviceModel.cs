namespace Undying
{
    /// <summary>
    /// The kind of input device the player is using, which picks the button icons and texts.
    /// </summary>
    public enum InputDeviceModel
    {
        KeyboardAndMouse,
        XBox,
        PlayStation,
        Switch
    }
}
