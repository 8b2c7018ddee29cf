namespace Undying
{
    /// <summary>
    /// Cody's three abilities, each with its own exp and skill tree. The first commit names each
    /// several ways (Craft/Crafting/CraftAbility/INT, Survival/DEX, Combat/CombatAbility/Strength/
    /// STR and the like), so those names share one value.
    /// </summary>
    public enum BasicAbilityType
    {
        Craft,
        Survival,
        Combat,
        Crafting = Craft,
        CraftAbility = Craft,
        Technique = Craft,
        Research = Craft,
        INT = Craft,
        TamingAbility = Survival,
        Wild = Survival,
        Search = Survival,
        DEX = Survival,
        CombatAbility = Combat,
        Strength = Combat,
        Death = Combat,
        Supervise = Combat,
        STR = Combat
    }
}
