namespace Undying
{
    /// <summary>
    /// Told by InputDeviceSystem each time the player switches to another kind of input device.
    /// </summary>
    public interface IInputDeviceChangeListener
    {
        void OnSwitchInputDevice(InputDeviceModel deviceModel);
    }
}
