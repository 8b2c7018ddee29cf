namespace Undying.GameCharacter
{
    /// <summary>
    /// The partner's stance, set from the AI wheel. The first commit names each stance several
    /// ways: the wheel sets Normal/Battle/Restrict/Follow, the partner reads Free/CombatNoMove/
    /// CombatAndMove/MoveOnly (attack: Free, CombatNoMove; stay: CombatNoMove, CombatAndMove), the
    /// language service reads Follow_Assist and the like, and the follow action runs only in the
    /// two following stances, None and Dead.
    /// </summary>
    public enum AIStateType
    {
        Free,
        CombatNoMove,
        CombatAndMove,
        MoveOnly,
        PullLeashing,
        None = Free,
        Normal = Free,
        Follow_Assist = Free,
        Battle = CombatNoMove,
        Stay_Assist = CombatNoMove,
        Restrict = CombatAndMove,
        Stay_NotAssist = CombatAndMove,
        Follow = MoveOnly,
        Follow_NotAssist = MoveOnly,
        Dead = MoveOnly
    }
}
