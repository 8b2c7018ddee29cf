using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A cooking recipe of a cook platform level: what it makes from the items put in, and what
    /// time, power and fuel one craft costs.
    /// </summary>
    public abstract class CookRecipeBase : ScriptableObject
    {
        [SerializeField] private int timeCost;
        [SerializeField] private float powerCost;
        [SerializeField] private int fuelCount;

        /// <summary>
        /// Minutes one craft takes.
        /// </summary>
        public int TimeCost => timeCost;

        public float PowerCost => powerCost;

        /// <summary>
        /// Fuel items one unit of output burns.
        /// </summary>
        public int FuelCount => fuelCount;

        public abstract ItemInfo TargetOutput { get; }

        public abstract bool CheckCanCraft(ItemInfo[] craftArea, float materialCountRate);

        public abstract ItemInfo GetOutput(ItemInfo[] craftArea, float materialCountRate);

        public abstract ItemInfo GetBonusOutput(ItemInfo[] craftArea);
    }
}
