namespace Undying.Actor
{
    public enum CraftAnimationType
    {
        Tool,
        Medcine,
        Food,
        UseMachine,
        Cook,
        medicine,
        cook,
        Medicine,
        Machine,
    }
}
