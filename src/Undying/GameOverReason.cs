namespace Undying
{
    /// <summary>
    /// Why a game ended; stored and passed on by name. The game over system, the game over dialog
    /// and the endless records name the same causes differently.
    /// </summary>
    public enum GameOverReason
    {
        MaxTalentCount,
        DieOfStarve,
        Food = DieOfStarve,
        NoFood = DieOfStarve,
        DieOfThirsty,
        Water = DieOfThirsty,
        NoWater = DieOfThirsty,
        DieOfHurt,
        Sick = DieOfHurt,
        TogetherDie,
        Battle = TogetherDie,
        Combat = TogetherDie,
        DieOfPoison,
        Killed,
        Infection,
        Symptom,
        SickSymptom = Symptom,
        Timing,
        LateNight = Timing,
        None,
        AnlingWeakTimeOut,
        Fog,
    }
}
