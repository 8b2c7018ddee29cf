using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// The player characters, as the character service has them.
    /// </summary>
    public static class CharService
    {
        public static IMainPlayer GetMainPlayer()
        {
            return CharacterService.GetMainPlayer();
        }

        public static IPartner GetPartnerPlayer()
        {
            return CharacterService.GetPartnerPlayer();
        }
    }
}
