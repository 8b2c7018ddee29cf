/*
 * Moves to syncTarget's position only on physics steps and pins itself back to that position in
 * every Update. Between physics steps the object therefore holds still, even if something else
 * moved it.
 */
using UnityEngine;

namespace Undying
{
    public class RigidbodyShadow : MonoBehaviour
    {
        [SerializeField] private Transform syncTarget;
        private Vector3 _lastFixedUpdatePosition;
        
        private void Start()
        {
            // Seeds the stored position so Updates before the first physics step keep the object
            // where it started.
            _lastFixedUpdatePosition = transform.position;
        }

        private void Update()
        {
            transform.position = _lastFixedUpdatePosition;
        }

        private void FixedUpdate()
        {
            if (syncTarget == null)
            {
                return;
            }
            
            var trans = transform;
            trans.position = syncTarget.position;
            _lastFixedUpdatePosition = trans.position;
        }
    }
}
