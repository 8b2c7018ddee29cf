using UnityEngine;

namespace Undying.Animal
{
    /// <summary>
    /// What a nest holds: how many animals at most, how many days one takes to come back, how far
    /// from the nest they appear, and the animal's prefab.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Animal/NestConfig")]
    public class NestConfig : ScriptableObject
    {
        public uint maxCount = 3;
        public uint generateRate = 1;
        public float radius = 2f;
        public GameObject animalPrefab;
    }
}
