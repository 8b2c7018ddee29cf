// NormalDungeonEvent.cs

using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Dungeon event asset whose only element is a hidden, serialized storage spot; Elements builds
    /// a new one-element array on each access.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Dungeon/Events/NormalDungeonEvent")]
    public class NormalDungeonEvent : DungeonEventBase
    {
        [HideInInspector]
        [SerializeField]
        private StorageSpotElement storageSpot;
        

        public override DungeonElement[] Elements => new DungeonElement[] { storageSpot };
    }
}
