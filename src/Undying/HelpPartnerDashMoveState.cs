/*
 * Abstract dash move at speed 5 whose Setup stores a knife flag for subclasses alongside the base
 * target position.
 */
using UnityEngine;

namespace Undying
{
    public abstract class HelpPartnerDashMoveState : MoveState
    {
        protected bool _useKnife;
        
        protected override float GetSpeed()
        {
            return 5f;
        }

        public void Setup(Vector3 enemyPosition, bool useKnife)
        {
            Setup(enemyPosition);
            _useKnife = useKnife;
        }
    }
}
