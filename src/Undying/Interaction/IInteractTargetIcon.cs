namespace Undying.Interaction
{
    /// <summary>
    /// The icon shown over an interaction target.
    /// </summary>
    public interface IInteractTargetIcon
    {
        bool Enable { get; set; }

        void SetIcon(string newIconName);
    }

    /// <summary>
    /// The icon shown over an interaction point while it is in sight.
    /// </summary>
    public interface IInteractionPointIcon
    {
        string IconName { get; }

        void SetIconActive(bool value);
    }
}
