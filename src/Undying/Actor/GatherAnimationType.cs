/*
 * Animation kinds for gathering; each alias equals the member it follows, so Repair, CarWreckage
 * and BrokenCar all play the BendDown animation.
 */
namespace Undying.Actor
{
    public enum GatherAnimationType
    {
        BendDown,
        Repair = BendDown,
        CarWreckage = BendDown,
        BrokenCar = BendDown,
        GatherWater,
        Water = GatherWater,
        WaterSource = GatherWater,
        WaterGather = GatherWater,
        Plant,
        Mushroom = Plant,
        MushroomGather = Plant,
        Wood,
        PumpGasoline,
        Gasoline = PumpGasoline,
        Peel,
        Peeling = Peel,
        Mine,
        ElectricWire,
        RefillFuel,
    }
}
