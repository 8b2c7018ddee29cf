namespace Undying.Actor
{
    /// <summary>
    /// Where home devices draw their power from.
    /// </summary>
    public interface IPowerSource
    {
        bool CanProvidePower { get; }

        float RemainingPower { get; }

        void CostPower(float value);
    }

    /// <summary>
    /// A powered device that spends power while it works.
    /// </summary>
    public interface IDevice
    {
        bool HasPower { get; }

        void CostPower(float power);
    }

    /// <summary>
    /// Saved state of a home device: the power it costs each tick.
    /// </summary>
    public interface IDeviceActor
    {
        float PowerCostPerTick { get; }
    }
}
