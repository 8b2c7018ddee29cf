/*
 * Pairs an enemy weapon with a selection weight that defaults to 1.
 */
using System;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class EnemyAttackDef
    {
        public EnemyWeaponData _enemyWeapon;
        public float _weight = 1;
    }
}
