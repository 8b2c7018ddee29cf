/*
 * Plays a weak-point particle effect while the owner reports a weak point and, if the owner has a
 * life, is not dead. Start caches the owner's IWeakPointOwner component, so the owner object must
 * carry one. FixedUpdate then compares the wanted state with the particle system and calls Play or
 * Stop only when they differ.
 */
using Undying;
using UnityEngine;

namespace Undying
{
    public class WeakPointController : MonoBehaviour
    {
        [SerializeField]
        GameObject owner;

        [SerializeField]
        ParticleSystem weakPointVFX;

        IWeakPointOwner _weakPointOwner;

        private void Start()
        {
            _weakPointOwner = owner.GetComponent<IWeakPointOwner>();
        }

        private void FixedUpdate()
        {
            var showWeakPoint = _weakPointOwner.WithWeakPoint;
            if(showWeakPoint)
            {
                var life = _weakPointOwner as ILife;
                // Owners that do not implement ILife are never treated as dead.
                if(life is not null && life.Dead)
                {
                    showWeakPoint = false;
                }
            }

            if(showWeakPoint && !weakPointVFX.isPlaying)
            {
                weakPointVFX.Play();
            }
            else if(!showWeakPoint && weakPointVFX.isPlaying)
            {
                weakPointVFX.Stop();
            }
        }
    }
}
