namespace Undying
{
    /// <summary>
    /// The game's characters. Several names stand for the same one: the first commit means Anling
    /// by MainHero/Player/MainPlayer/Mother, Cody by Undying/Undead/Character1, and "nobody" by
    /// None/Invalid/Unknow, which its callers test as (MemberType)(-1). A value prints as the name
    /// declared first for it (track names, event and text ids read "Anling"/"Cody") only while the
    /// members stand in the order the runtime sorts them, as unsigned numbers: -1 comes last.
    /// </summary>
    public enum MemberType
    {
        Anling = 0,
        MainHero = Anling,
        Player = Anling,
        MainPlayer = Anling,
        Mother = Anling,
        Profi = Anling,
        MainPlayerSiye = Anling,
        ANLING = Anling,
        AnLing = Anling,
        Antling = Anling,
        安邻 = Anling,
        Cody = 1,
        Undying = Cody,
        Undead = Cody,
        Character1 = Cody,
        MainPlayerCody = Cody,
        CODY = Cody,
        科迪 = Cody,
        MainRole = 2,
        Amy,
        Zombie,
        All,
        CodyZombie,
        XiaoMei,
        None = -1,
        Invalid = None,
        Unknow = None
    }
}
