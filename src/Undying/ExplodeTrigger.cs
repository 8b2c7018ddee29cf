/*
 * Plays a serialized blood particle effect and then fires the linked explosion attack trigger each
 * time DoExplode is called.
 */
using DG.Tweening;
using Undying;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class ExplodeTrigger : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem bloodEffect_1;
        private ParticleSystem.MainModule mainModule;
        [SerializeField]
        private TriggerAtk_Explosion _trigger;

        public void DoExplode()
        {
            bloodEffect_1.Play();
            _trigger.TriggerAttack();
        }
    }
}
