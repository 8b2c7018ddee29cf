/*
 * Adds no behaviour to StateBaseEnemy; it only gives this state its own type.
 */
using UnityEngine;

namespace Undying.EnemyNS
{
    public class Enemy_State_AI : StateBaseEnemy
    {
    }
}
