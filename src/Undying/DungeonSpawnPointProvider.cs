/*
 * Picks a default spawn point for a dungeon. It first looks for a SpawnPoint under the current
 * event director of a DungeonEventManager found in the scene, and otherwise takes the first object
 * tagged "SpawnPoint".
 */
using UnityAtomsCustom;
using UnityEngine;

namespace Undying 
{
    public class DungeonSpawnPointProvider : SpawnPointProvider
    {
        public override SpawnPoint GetDefaultSpawnPoint()
        {
            var sys = GameObject.FindObjectOfType<DungeonEventManager>();
            if (sys != null && sys.currentEventDirector != null)
            {
                var spawnPoint = sys.currentEventDirector.GetComponentInChildren<SpawnPoint>();
                if (spawnPoint != null)
                {
                    Debug.Log("SelectSpawnPoint:" + spawnPoint.name, spawnPoint.gameObject);
                    return spawnPoint;
                }
            }
            
            // This fallback runs when there is no manager, no current director, or no SpawnPoint
            // under the director.
            var nodes = AtomicTags.FindAllByTag("SpawnPoint");
            if (nodes == null)
                return null;
            
            if (nodes.Length > 0)
            {
                // Only the first tagged object is considered, in whatever order FindAllByTag
                // returns them.
                SpawnPoint spawnPoint = nodes[0].GetComponent<SpawnPoint>();
                Debug.Log("SelectSpawnPoint:" + spawnPoint.name, spawnPoint.gameObject);
                return spawnPoint;
            }
 
            return null;
        }
    }
}
