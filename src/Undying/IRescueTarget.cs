namespace Undying
{
    /// <summary>
    /// A character that can be rescued.
    /// </summary>
    public interface IRescueTarget
    {
        bool NeedBeRescued { get; }
        bool BeRescuing { get; }
        void OnRescueEnd();
        void UpdateRescueProgress(float progress);
        void OnRescueStart(IRescueContext context);
    }
}
