namespace Undying
{
    /// <summary>
    /// Something that is told when it comes into and goes out of a character's sight.
    /// </summary>
    public interface ISightTarget
    {
        void EnterSight();

        void ExitSight();
    }
}
