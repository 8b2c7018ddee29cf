/*
 * Poison fog provider with a fixed inspector-set answer, true by default, which SetHavePoisonFog
 * can change at runtime.
 */
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.Weather;
using UnityEngine;
namespace Undying
{
    public class OverrideLevelPoisonFogStateProvider : PoisonFogStateProvider
    {
        [SerializeField] private bool havePoisonFog = true;
        public override bool HavePoisonFog => havePoisonFog;

        public void SetHavePoisonFog(bool value)
        {
            havePoisonFog = value;
        }
    }
}
