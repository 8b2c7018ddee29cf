/*
 * Reacts to being pushed by starting a move-back effect directed behind the character.
 */
using UnityEngine;

namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        public virtual void OnBePushedStart()
        {
            
        }
        
        public virtual void OnBePushed()
        {
            // With Position equal to the transform position, the result is the reverse of
            // GetTransform's forward; for example, facing +z gives a push toward -z.
            Vector3 direction = Position - GetTransform().forward * 1f - transform.position;
            direction = direction.normalized;
            _moveBackEffect = new MoveBackEffect(direction, 2, 1f);
        }
    }
}
