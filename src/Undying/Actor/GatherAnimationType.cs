namespace Undying.Actor
{
    public enum GatherAnimationType
    {
        BendDown,
        GatherWater,
        Water,
        Plant,
        Wood,
        PumpGasoline,
        Repair,
        Peel,
        Mine,
        WaterSource,
        Gasoline,
        ElectricWire,
        CarWreckage,
        Mushroom,
        Peeling,
        WaterGather,
        MushroomGather,
        BrokenCar,
        RefillFuel,
    }
}
