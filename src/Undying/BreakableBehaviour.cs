/*
 * Breaks a glass-like object the first time it hits something on a chosen layer while its parent
 * body is not kinematic. On that hit it plays an optional particle effect and a glass-break sound,
 * hides its mesh, and destroys the whole GameObject after a delay. Hits arrive through Unity's own
 * OnCollisionEnter message and also through a PhysicListener in the parents. Start subscribes to
 * that listener and OnDestroy unsubscribes.
 */
using System.Collections;
using UnityEngine;

namespace Undying
{
    public class BreakableBehaviour : MonoBehaviour
    {
        [SerializeField] private ParticleSystem breakEffect;

        [SerializeField] private CompHumanTarget soundTarget;

        [SerializeField] private LayerMask collisionlayer;

        [SerializeField] float destroyDelay = 10;
        /// <summary>
        /// Set once on the first qualifying hit, so a hit reported through both routes, or any
        /// later hit, does nothing.
        /// </summary>
        private bool breaked;
        private PhysicListener listener;

        void Start()
        {
            listener = GetComponentInParent<PhysicListener>();
            if (listener != null)
            {
                listener.CollisionEnterEvent += OnCollisionEnter;
            }
        }
        
        
        
        void OnCollisionEnter(Collision collision)
        {
            // Kinematic bodies never break, and they return before the hit is logged.
            if (GetComponentInParent<Rigidbody>().isKinematic)
            {
                return;
            }
            Debug.Log("[BreakableBehaviour]OnCollisionEnter,撞到的物体名为:"+collision.collider.name);
            if (breaked)
            {
                return;
            }
            // Layer test example: a collider on layer 9 gives bit 512, and that bit must be set in
            // collisionlayer.
            if (((1 << collision.collider.gameObject.layer) & collisionlayer) == 0)
            {
                return;
            }

            Debug.Log("[BreakableBehaviour]破碎");
            breaked = true;
            if(breakEffect != null)
            {
                breakEffect.Play();
            }
            SoundsManager.PlayGlassBreakSound(transform.position);
            GetComponent<MeshRenderer>().enabled = false;
            StartCoroutine(DelayDestory());
        }

        void OnDestroy()
        {
            if (listener != null)
            {
                listener.CollisionEnterEvent -= OnCollisionEnter;
            }
        }

        private IEnumerator DelayDestory()
        {
            yield return new WaitForSeconds(destroyDelay);
            DestroyImmediate(gameObject);
        }
    }
}
