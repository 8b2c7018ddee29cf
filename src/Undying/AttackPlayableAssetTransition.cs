/*
 * A playable asset transition whose Key is the owning AttackUnit. Animancer therefore keys the
 * created state by unit, and each unit gets its own state even when two units use the same
 * timeline.
 */
using Animancer;

namespace Undying
{
    public class AttackPlayableAssetTransition : PlayableAssetTransition
    {
        private readonly AttackUnit _unit;
        public override object Key => _unit;

        public AttackPlayableAssetTransition(AttackUnit unit)
        {
            _unit = unit;
        }
    }
}
