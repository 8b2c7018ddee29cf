/*
 * Seventeen attribute change kinds numbered by order; the zero default is SymptomReduceHp, while
 * None is 6.
 */
namespace Undying
{
    public enum AttributeChangeType
    {
        SymptomReduceHp,
        Subtract,
        Permanent,
        Hurt,
        Food,
        AttackChange,
        None,
        Item,
        GM,
        Attack,
        Normal,
        TriggerFromBattleDamageEvent,
        CharacterSkill,
        ItemCost,
        Default,
        Recover,
        Temporary
    }
}
