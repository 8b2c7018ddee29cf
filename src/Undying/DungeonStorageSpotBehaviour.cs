/*
 * Extends the storage spot behaviour with two inspector-assigned object references, a paper bag
 * and a junk object, and adds no logic.
 */
using UnityEngine;
using Undying.Service;
using Undying.Actor;

namespace Undying
{
    public class DungeonStorageSpotBehaviour : StorageSpotBehaviour
    {
        [SerializeField]
        private GameObject paperBag;

        [SerializeField]
        private GameObject Junk;
    }
}
