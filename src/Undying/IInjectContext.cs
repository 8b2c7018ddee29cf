using Undying.GameCharacter.Player;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// An injection of an item given by one player to another, from start to finish or cancel.
    /// </summary>
    public interface IInjectContext
    {
        bool Finished { get; set; }

        ItemInfo Item { get; set; }

        IPlayer InjectorPlayer { get; set; }

        IPlayer BeInjectedPlayer { get; set; }

        void InjectStart();

        void InjectFinish();

        void InjectCancel();
    }
}
