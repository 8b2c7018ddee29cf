using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Passes the physics messages of its object on to whoever listens, so a parent can react to a
    /// child collider.
    /// </summary>
    public class PhysicListener : MonoBehaviour
    {
        public event Action<Collision> CollisionEnterEvent;
        public event Action<Collider> TriggerEnterEvent;

        private void OnCollisionEnter(Collision collision)
        {
            CollisionEnterEvent?.Invoke(collision);
        }

        private void OnTriggerEnter(Collider other)
        {
            TriggerEnterEvent?.Invoke(other);
        }
    }
}
