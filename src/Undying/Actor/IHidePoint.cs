using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A place a character hides in, entered from its anchor.
    /// </summary>
    public interface IHidePoint
    {
        Transform EnterAnchor { get; }

        void PlayerEnter(IWorker player);

        void PlayerExit();
    }

    /// <summary>
    /// A bed to sleep in until morning.
    /// </summary>
    public interface IBed
    {
        float CalculateSleepTimeInMinutes();
    }

    /// <summary>
    /// A heater, switched with the first action button.
    /// </summary>
    public interface IHeater
    {
    }

    /// <summary>
    /// An exhibit the player can look at.
    /// </summary>
    public interface IExhibit
    {
    }

    /// <summary>
    /// A resource point of a level, counted in the level's resource information unless left out.
    /// </summary>
    public interface IResourcePoint
    {
        bool IncludedInResourceInfo { get; }
    }

    /// <summary>
    /// Saved state of a fixable door, window or other defense.
    /// </summary>
    public interface IFixableActor
    {
        FixableObjectType FixableObjectType { get; }

        bool Breakable { get; }

        bool Fine { get; }
    }
}
