using Undying.GameCharacter;
using Undying.GameCharacter.Player;

namespace Undying.Service
{
    /// <summary>
    /// The player characters, as the character service has them.
    /// </summary>
    public static class PlayerService
    {
        public static IMainPlayer GetMainPlayer()
        {
            return CharacterService.GetMainPlayer();
        }

        public static IPlayer GetAnling()
        {
            return CharacterService.GetAnling();
        }
    }
}
