/*
 * Gathers the storage spots on its direct children at Awake. On start it waits until a main player
 * exists, then asks LevelService whether the current level needs a herd refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Undying.Actor
{
    public class ZombieHerdStorageSpotRefreshBehaviour:MonoBehaviour
    {
        [SerializeField] private float randomTotalValue;

        [SerializeField] private ItemDescription[] items;
        
        private List<StorageSpotBehaviour> spots;

        private void Awake()
        {
            spots = new List<StorageSpotBehaviour>();
            // Only direct children are scanned; a child without the component adds a null entry.
            for (var i = 0; i < transform.childCount; i++)
            {
                spots.Add(transform.GetChild(i).GetComponent<StorageSpotBehaviour>());
            }
        }

        public async void Start()
        {
            // Yields each pass until the main player exists; async void, so nothing awaits it.
            while (CharacterService.GetMainPlayer() == null)
            {
                await Task.Yield();
            }
            Refresh();
        }

        void Refresh()
        {
            string levelId = LevelService.GetCurrentLevelId();
            // The key is the current level id prefixed with Level_.
            string levelKey = "Level_" + levelId;
            LevelService.CheckLevelShouldDoHerdRefresh(levelKey);
        }
    }
}
