/*
 * Answers poison-fog questions and forwards fog-related registration and damage recording to
 * static delegate slots. The per-location check is null-safe and reads false when its slot is
 * unset, and the current-level check reads LevelBase.Instance directly. The drop, register,
 * unregister and damage calls invoke their slots without a null check, so those slots must be
 * assigned first.
 */
using System;
using Undying.Constants;
using Undying.Item;
using UnityEngine.Scripting;

namespace Undying
{
    public static class PoisonFogService
    {
        public static Func<string,bool> CheckLocationHasPoisonFogImpl;
        public static bool CheckLocationHasPoisonFog(string locationId)
        {
            return CheckLocationHasPoisonFogImpl != null && CheckLocationHasPoisonFogImpl(locationId);
        }
        
        /// <summary>
        /// [Preserve] keeps Unity's code stripping from removing this property, which returns the
        /// current-level result boxed through GameConstants.Wrap.
        /// </summary>
        [Preserve]
        public static object CurrentLevelHasPoisonFog_Box => GameConstants.Wrap(CheckCurrentLevelHasPoisonFog());
        
        public static bool CheckCurrentLevelHasPoisonFog()
        {
            // No loaded level counts as no fog.
            if (LevelBase.Instance == null)
                return false;
            
            return LevelBase.Instance.HavePoisonFog;
        }
        
        //检查是否有毒雾怪物的掉落
        public static Func<ItemInfo> GetZombieSpecialDropInFogImpl;
        public static ItemInfo GetZombieSpecialDropInFog()
        {
            return GetZombieSpecialDropInFogImpl();
        }

        public static Action<IPoisonable> RegisterPoisonableImpl;
        public static void RegisterPoisonable(IPoisonable poisonable)
        {
            RegisterPoisonableImpl(poisonable);
        }
        
        public static Action<IPoisonable> UnregisterPoisonableImpl;
        public static void UnregisterPoisonable(IPoisonable poisonable)
        {
            UnregisterPoisonableImpl(poisonable);
        }

        public static Action<float> RecordMainCharacterFogDamageImpl;
        public static void RecordMainCharacterFogDamage(float damage)
        {
            RecordMainCharacterFogDamageImpl(damage);
        }
    }
}
