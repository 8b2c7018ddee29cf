namespace Undying.GameCharacter
{
    /// <summary>
    /// The night-madness cycle: the night-mad system computes Normal, Tired (the half hour before)
    /// and Mad; its readers name Tired and Mad in their own ways.
    /// </summary>
    public enum NightMadStateType
    {
        Normal,
        Tired,
        BeforeMad = Tired,
        Mad,
        NightMadLight = Mad,
        Able = Mad,
        nightMad = Mad,
        PotableAndNailEffected,
        Close
    }
}
