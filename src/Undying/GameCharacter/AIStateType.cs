namespace Undying.GameCharacter
{
    public enum AIStateType
    {
        Follow_Assist,
        Stay_Assist,
        Follow_NotAssist,
        Stay_NotAssist,
        MoveOnly,
        Free,
        CombatAndMove,
        CombatNoMove,
        PullLeashing,
        Battle,
        Normal,
        Restrict,
        Follow,
        None,
        Dead
    }
}
