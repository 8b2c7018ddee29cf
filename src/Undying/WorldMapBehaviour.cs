/*
 * Makes an object an interactable world map that reports a spawn point id and shows on the minimap
 * while active.
 */
using Undying;
using Undying.Interaction;
using UnityEngine;

namespace Undying
{
    public class WorldMapBehaviour : MonoBehaviour, IInteractTarget, IWorldMap, IMinimapActor
    {
        /// <summary>
        /// Uses activeSelf, so an inactive parent does not turn this off.
        /// </summary>
        public bool MinimapProxyActive => gameObject.activeSelf;
        
        [SerializeField]
        private SpawnPoint spawnPoint;
        
        public bool Available => true;
        public float InteractDistance { get; } = 10f;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Succeeds whenever this object is of type T, for example IWorldMap.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = default;

            var cast = this as T;
            if (cast != null)
            {
                target = cast;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Falls back to SpawnPoint_1 when no spawn point is assigned or it has been destroyed.
        /// </summary>
        public string SpawnPointId
        {
            get
            {
                if (!spawnPoint)
                {
                    return "SpawnPoint_1";
                }
                
                return spawnPoint.Id;
            }
        }
        
        public bool NeedCheckLeaveCondition => true;
    }
}
