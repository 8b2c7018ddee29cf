using Undying.GameCharacter;

namespace Undying
{
    /// <summary>
    /// Who ended the game and why.
    /// </summary>
    public struct GameOverInfo
    {
        public MemberType memberType;
        public GameOverReason reason;
        public GameOverReason secondReason;
        public string detail;
    }
}
