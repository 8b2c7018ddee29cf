/*
 * Saved state of a heater device. It draws powerCostPerTick only while isOn is true, and zero
 * otherwise.
 */
namespace Undying.Actor
{
    [System.Serializable]
    public class Heater : GameActor, IDeviceActor
    {
        public bool isOn;
        public float powerCostPerTick;

        public float PowerCostPerTick => isOn ? powerCostPerTick : 0;
    }
}
