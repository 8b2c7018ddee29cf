using Undying.Inventory;
using UnityEngine;

namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        /// <summary>
        /// Cooks on the platform; each main character works it in its own way.
        /// </summary>
        public abstract (CraftResult, string) Cook(GameObject cookPlatformObj, bool usePower);

        /// <summary>
        /// Cleans water on the platform; each main character works it in its own way.
        /// </summary>
        public abstract (CraftResult, string) CleanWater(GameObject cookPlatformObj, bool usePower);

        /// <summary>
        /// Whether a stalking assault can start now; each main character decides by its own state.
        /// </summary>
        public abstract bool CanStalkingAssault(bool ignoreLockOn);

        /// <summary>
        /// Releases the carried cat; only a main character that carries cats has one to release.
        /// </summary>
        public virtual bool TryReleaseCat(ItemReference itemRef)
        {
            return false;
        }

        /// <summary>
        /// Coughs in poison fog; only a main character that suffers from the fog coughs.
        /// </summary>
        public virtual void TryFogCough()
        {
        }
    }
}
