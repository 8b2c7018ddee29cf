namespace Undying
{
    public enum BasicAbilityType
    {
        Search,
        Technique,
        Death,
        Wild,
        Craft,
        Survival,
        Combat,
        Crafting,
        CombatAbility,
        TamingAbility,
        CraftAbility,
        INT,
        DEX,
        STR,
        Strength,
        Research,
        Supervise
    }
}
