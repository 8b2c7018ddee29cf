/*
 * Asset holding shotgun spread settings: a spread angle, plus one damage and push-back multiplier
 * pair per ray. The number of pairs sets RayCount.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Weapons/ShotGunConfig")]
    public class ShotGunConfig : ScriptableObject
    {
        [Serializable]
        public struct RayConfig
        {
            public float damageMultiplier;
            /// <summary>
            /// Keeps data that was saved under the old field name.
            /// </summary>
            [FormerlySerializedAs("powerMultiplier")] public float pushBackForceMultiplier;
        }
        // 射击散布角度范围
        [SerializeField] int angleRange = 135;
        [SerializeField]
        private RayConfig[] rays;

        public int RayCount => rays.Length;
        public int AngleRange => angleRange;

        public RayConfig GetRayConfig(int index)
        {
            // Out-of-range indices fall back to the first ray; an empty array still throws.
            if (index < 0 || index >= rays.Length)
                return rays[0];
            return rays[index];
        }
    }
}
