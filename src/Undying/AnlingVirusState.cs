namespace Undying
{
    public enum AnlingVirusState
    {
        None,
        NotUnlocked,
        LowMood,
        Normal,
        SlightInfect,
        ModerateInfect,
        ModerateWorse,
        RehavilitationInfect,
        RehavilitationWorse,
        Madness,
        Weak,
        Madness_WeakBody,
        Mom_NormalVision,
        Mom_DeathVision,
        Virus1,
        StartEffect,
        Virus2,
        PhaseChange,
        Virus3,
        Virusing,
        Healthy
    }
}
