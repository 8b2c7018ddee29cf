namespace Undying
{
    /// <summary>
    /// Anling's infection on one six-level scale, 0 to 5 (MotherStateService: 0 normal, 1 slight,
    /// 2 moderate, 3 moderate worse, 4 and 5 the last band). The mother's states and the HUD's
    /// virus colours name the same levels, and the HUD compares levels by number.
    /// </summary>
    public enum AnlingVirusState
    {
        Normal = 0,
        None = Normal,
        Healthy = Normal,
        Virus1 = Normal,
        SlightInfect = 1,
        Madness = SlightInfect,
        StartEffect = SlightInfect,
        ModerateInfect = 2,
        Weak = ModerateInfect,
        Virus2 = ModerateInfect,
        ModerateWorse = 3,
        Madness_WeakBody = ModerateWorse,
        PhaseChange = ModerateWorse,
        RehavilitationInfect = 4,
        Mom_NormalVision = RehavilitationInfect,
        Virus3 = RehavilitationInfect,
        RehavilitationWorse = 5,
        Mom_DeathVision = RehavilitationWorse,
        Virusing = RehavilitationWorse,
        NotUnlocked,
        LowMood
    }
}
