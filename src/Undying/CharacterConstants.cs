namespace Undying
{
    /// <summary>
    /// Constants about the team's characters.
    /// </summary>
    public static class CharacterConstants
    {
        public const MemberType MEMBER_TYPE_CODY = MemberType.Cody;
    }
}
