namespace Undying
{
    /// <summary>
    /// Why a game ended; stored and passed on by name.
    /// </summary>
    public enum GameOverReason
    {
        MaxTalentCount,
        DieOfStarve,
        DieOfThirsty,
        DieOfHurt,
        TogetherDie,
        DieOfPoison,
        Killed,
        Battle,
        Sick,
        Infection,
        Food,
        Water,
        Symptom,
        Timing,
        None,
        AnlingWeakTimeOut,
        Combat,
        Fog,
        NoFood,
        NoWater,
        LateNight,
        SickSymptom,
    }
}
