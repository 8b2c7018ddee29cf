/*
 * Asset-creatable handler for ConcealmentBuff that keeps the base's no-op typed update.
 */
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + nameof(ConcealmentBuffHandler))]
    public class ConcealmentBuffHandler : BuffHandlerBase<ConcealmentBuff>
    {
        
    }
}
