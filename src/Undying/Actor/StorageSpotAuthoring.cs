using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Set up on a storage spot's object: the child that shows its content.
    /// </summary>
    public class StorageSpotAuthoring : MonoBehaviour
    {
        [SerializeField] private GameObject contentObj;

        public GameObject ContentObj => contentObj;
    }
}
