namespace Undying
{
    /// <summary>
    /// A powered device that can be switched on and off.
    /// </summary>
    public interface IToggleDevice
    {
        bool IsOn { get; }

        bool HasPower { get; }

        bool CanToggle { get; }

        string TurnOnInteractId { get; }

        string TurnOffInteractId { get; }

        void Toggle();
    }
}
