namespace Undying.GameCharacter
{
    public enum NightMadStateType
    {
        PotableAndNailEffected,
        NightMadLight,
        Normal,
        Mad,
        Tired,
        BeforeMad,
        Able,
        nightMad,
        Close
    }
}
