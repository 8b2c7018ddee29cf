/*
 * Animation kinds for crafting; each alias, such as cook or UseMachine, equals its main member's
 * value.
 */
namespace Undying.Actor
{
    public enum CraftAnimationType
    {
        Tool,
        Food,
        Cook = Food,
        cook = Food,
        Medicine,
        medicine = Medicine,
        Medcine = Medicine,
        Machine,
        UseMachine = Machine,
    }
}
