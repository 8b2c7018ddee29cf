namespace Undying
{
    /// <summary>
    /// The hitting part of a weapon, on only during the active frames of an attack.
    /// </summary>
    public interface IHitBox
    {
        void EnableHitBox();

        void DisableHitBox();
    }
}
