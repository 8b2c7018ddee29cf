namespace Undying
{
    /// <summary>
    /// Cody's three abilities, each with its own exp and skill tree. The first commit names each
    /// several ways (Craft/Crafting/CraftAbility/INT, Survival/DEX, Combat/CombatAbility/Strength/
    /// STR and the like), so those names share one value. A value prints as the name declared first
    /// for it (effect ids such as Enlightenment_Combat_2) only while they stand in value order.
    /// </summary>
    public enum BasicAbilityType
    {
        Craft,
        Crafting = Craft,
        CraftAbility = Craft,
        Technique = Craft,
        Research = Craft,
        INT = Craft,
        Survival,
        TamingAbility = Survival,
        Wild = Survival,
        Search = Survival,
        DEX = Survival,
        Combat,
        CombatAbility = Combat,
        Strength = Combat,
        Death = Combat,
        Supervise = Combat,
        STR = Combat
    }
}
