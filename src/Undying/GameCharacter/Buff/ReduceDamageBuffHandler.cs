/*
 * Asset-creatable handler for ReduceDamageBuff that keeps the base's no-op typed update.
 */
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + nameof(ReduceDamageBuffHandler))]
    public class ReduceDamageBuffHandler : BuffHandlerBase<ReduceDamageBuff>
    {
        
    }
}
