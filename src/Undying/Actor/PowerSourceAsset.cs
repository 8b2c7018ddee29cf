/*
 * Provides power-source objects as assets. The base asset reports no power and ignores costs.
 * HomePowerSource reads and spends from the home electricity generator of the current
 * GameWorldBase. Inspector flags can force power to be available or unlimited without touching the
 * generator.
 */
using UnityEngine;

namespace Undying.Actor
{
    public class PowerSourceAsset : ScriptableObject, IPowerSource
    {
        /// <summary>
        /// Without an override this reports false and 0 with no cost taken, which acts as a dead
        /// source.
        /// </summary>
        public virtual bool CanProvidePower { get; }
        public virtual float RemainingPower { get; }
        public virtual void CostPower(float value)
        {
        }
    }
    
    [CreateAssetMenu(menuName = "Undying/Electricity/HomePowerSource")]
    public class HomePowerSource : PowerSourceAsset
    {
        [SerializeField]
        private bool forceProvidePower;

        public override bool CanProvidePower
        {
            get
            {
                // forceProvidePower affects only this check. RemainingPower and InfinitePower
                // still follow the generator.
                if (forceProvidePower)
                    return true;

                if (World.GameWorldBase.Instance == null)
                    return false;
                
                var generator = World.GameWorldBase.Instance.HomeElectricityGenerator;
                // Finite power needs both charge left and the generator switched on.
                return generator.InfinitePower || (generator.remainingPower > 0 && generator.IsOn);
            }
        }
        
        [SerializeField]
        private bool forceInfinitePower;

        public override float RemainingPower
        {
            get
            {
                if(World.GameWorldBase.Instance == null)
                    return 0f;
                
                var generator = World.GameWorldBase.Instance.HomeElectricityGenerator;
                if (generator != null && generator.InfinitePower)
                    return 10000f;
                
                return generator != null ? generator.remainingPower : 0f;
            }
        }

        public float MaxPower => World.GameWorldBase.Instance == null? 0 : World.GameWorldBase.Instance.HomeElectricityGenerator.MaxPower;

        public bool InfinitePower
        {
            get
            {
                if (forceInfinitePower)
                    return true;
                
                if(World.GameWorldBase.Instance == null)
                    return false;
                return World.GameWorldBase.Instance.HomeElectricityGenerator.InfinitePower;
            }
        }

        public override void CostPower(float value)
        {
            if (InfinitePower)
                return;

            var generator = World.GameWorldBase.Instance.HomeElectricityGenerator;
            // All or nothing: with 5 remaining, a cost of 8 takes nothing, and the result is
            // clamped to the range 0 to 100.
            if (generator.remainingPower >= value)
            {
                generator.remainingPower = Mathf.Clamp(generator.remainingPower - value, 0f, 100f);
            }
        }
        
        /// <summary>
        /// Takes what is available instead: 5 remaining minus 8 clamps to 0. Unlike CostPower it
        /// does not check InfinitePower and needs an existing world.
        /// </summary>
        public void CostPowerAsMuchAsPossible(float value)
        {
            var generator = World.GameWorldBase.Instance.HomeElectricityGenerator;
            generator.remainingPower = Mathf.Clamp(generator.remainingPower - value, 0f, 100f);
        }
    }
}
