namespace Undying
{
    /// <summary>
    /// A character that rescues another.
    /// </summary>
    public interface IRescuer
    {
        void OnRescueEnd();
        void OnRescueStart(IRescueContext context);
        bool CanRescue { get; }
    }
}
