/*
 * Static formulas: weapon stats read straight from WeaponData, and an enemy hurt score that weighs
 * push-back against weight and difficulty toughness.
 */
using Undying.Service;

namespace Undying
{
    public static class GameLogic_Formula
    {
        /// <summary>
        /// Each getter returns the base value unchanged.
        /// </summary>
        public static class Weapon
        {
            public static float GetInterval(global::WeaponData weaponData)
            {
                return weaponData.BaseInterval;
            }

            public static float GetDistance(global::WeaponData weaponData)
            {
                return weaponData.BaseDistance;
            }

            public static float GetEnduDown(global::WeaponData weaponData)
            {
                return weaponData.BaseEnduDown;
            }
        }

        public static class Enemy
        {
            /// <summary>
            /// The product damageRate × pushBackForce, minus (weight + modify) times the difficulty
            /// toughness scale, is cast to int, which truncates toward zero. Example: 2 × 10 − (5 +
            /// 1) × 1 = 14, and a result of −0.8 becomes 0.
            /// </summary>
            public static int CheckHurtResult(float damageRate, float pushBackForce, float weight, float modify)
            {
                float result = damageRate * pushBackForce - (weight + modify) * DifficultyService.GetToughValueScale();
                LogService.Log(string.Format("{0} - {1} - {2} = {3}", damageRate * pushBackForce, weight, modify, result), new LogLabelType[] { LogLabelType.Battle });
                return (int)result;
            }
        }
    }
}
