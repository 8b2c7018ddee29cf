/*
 * Finds a nearby animal that can still be taken. FindAnimal overlaps a sphere around this object
 * against the animal layers. It returns the first hit whose IAnimal is neither in its nest nor
 * dead, or null if there is none.
 */
using Undying.Animal;
using UnityEngine;

namespace Undying
{
    public class AnimalSensor : MonoBehaviour
    {
        [SerializeField] private LayerMask animalLayerMask;
        [SerializeField] private float animalSearchRadius = 5f;
        Collider[] _queryResult;

        private void Awake()
        {
            // This is the fixed buffer for the non-allocating overlap, so at most 16 colliders are
            // examined per query. Any further hits are dropped, and results come in the order
            // Physics returns them, not nearest first.
            _queryResult = new Collider[16];
        }
        
        public IAnimal FindAnimal()
        {
            var count = Physics.OverlapSphereNonAlloc(transform.position, animalSearchRadius, _queryResult, animalLayerMask);
            for (int i = 0; i < count; i++)
            {
                IAnimal animal;
                if (_queryResult[i].TryGetComponent(out animal))
                {
                    if (!animal.InNest && !animal.Dead)
                    {
                        return animal;
                    }
                }
            }
            return null;
        }
    }
}
