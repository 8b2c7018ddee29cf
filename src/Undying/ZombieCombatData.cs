/*
 * Holds one row of zombie combat tuning keyed by a day count. Each row has health, attack and
 * toughness multipliers for the easy, normal and hard difficulties, plus a merchant price. The
 * properties read and write the serialized fields. The three lookup methods pick the value for a
 * DifficultyType and throw for any value other than the three handled.
 */
using System;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class ZombieCombatData
    {
        /// <summary>
        /// ZombieCombatDatabase uses this as the dictionary key, so each row in a collection needs
        /// a distinct value.
        /// </summary>
        [SerializeField] private int days;
        [SerializeField] private float easyHp;
        [SerializeField] private float normalHp;
        [SerializeField] private float hardHp;
        [SerializeField] private float easyAttack;
        [SerializeField] private float normalAttack;
        [SerializeField] private float hardAttack;
        [SerializeField] private float easyTough;
        [SerializeField] private float normalTough;
        [SerializeField] private float hardTough;
        [SerializeField] private float merchantPrice;

        public int Days
        {
            get { return days; }
            set { days = value; }
        }

        public float EasyHp
        {
            get { return easyHp; }
            set { easyHp = value; }
        }

        public float NormalHp
        {
            get { return normalHp; }
            set { normalHp = value; }
        }

        public float HardHp
        {
            get { return hardHp; }
            set { hardHp = value; }
        }

        public float EasyAttack
        {
            get { return easyAttack; }
            set { easyAttack = value; }
        }

        public float NormalAttack
        {
            get { return normalAttack; }
            set { normalAttack = value; }
        }

        public float HardAttack
        {
            get { return hardAttack; }
            set { hardAttack = value; }
        }

        public float EasyTough
        {
            get { return easyTough; }
            set { easyTough = value; }
        }

        public float NormalTough
        {
            get { return normalTough; }
            set { normalTough = value; }
        }

        public float HardTough
        {
            get { return hardTough; }
            set { hardTough = value; }
        }

        public float MerchantPrice
        {
            get { return merchantPrice; }
            set { merchantPrice = value; }
        }

        /// <summary>
        /// Example: Normal returns NormalHp; any value other than Easy, Normal or Hard throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public float GetHpMultiplier(DifficultyType difficultyType)
        {
            switch (difficultyType)
            {
                case DifficultyType.Easy:
                    return EasyHp;
                case DifficultyType.Normal:
                    return NormalHp;
                case DifficultyType.Hard:
                    return HardHp;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reads the attack fields directly, which hold the same values as the Attack properties.
        /// </summary>
        public float GetDamageMultiplier(DifficultyType difficultyType)
        {
            switch (difficultyType)
            {
                case DifficultyType.Easy:
                    return easyAttack;
                case DifficultyType.Normal:
                    return normalAttack;
                case DifficultyType.Hard:
                    return hardAttack;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same selection for toughness; an unknown difficulty throws here as well.
        /// </summary>
        public float GetToughMultiplier(DifficultyType difficultyType)
        {
            switch (difficultyType)
            {
                case DifficultyType.Easy:
                    return easyTough;
                case DifficultyType.Normal:
                    return normalTough;
                case DifficultyType.Hard:
                    return hardTough;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
