/*
 * Makes an item instance a physics projectile: it makes sure the item has a non-kinematic
 * Rigidbody and sets that Rigidbody's starting velocity, changing the item in place.
 */
using UnityEngine;

namespace Undying.Projectile
{
    public static class ProjectileService
    {
        public static GameObject CreateItemPhysicProjectile(GameObject itemInstance, Vector3 initVelocity)
        {
            if (!itemInstance.TryGetComponent(out Rigidbody rigidBody))
            {
                rigidBody = itemInstance.AddComponent<Rigidbody>();
            }

            rigidBody.isKinematic = false;
            rigidBody.velocity = initVelocity;

            return null;
        }
    }
}
