/*
 * Walks a stored grid path one cell at a time as an IEnumerator of travel nodes. Each cell is
 * classified as a dungeon, a location or an empty cell. Index 0 is the starting cell and is never
 * yielded, because MoveNext advances before reading. Progress is kept in currentIndex, which also
 * drives HasReachFinalNode and GetRemainTime. Classification reads GameWorldBase.Instance and
 * MapSystem.Instance, so both must be set while enumerating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying.World
{
    public abstract class TravelNode
    {
        public Vector2Int Pos { get; private set; }

        public TravelNode(Vector2Int pos)
        {
            Pos = pos;
        }
    }
    
    public class EmptyNode : TravelNode
    {
        public EmptyNode(Vector2Int pos) : base(pos)
        {
        }
    }
    
    public class DungeonNode : TravelNode
    {
        public DungeonNode(Vector2Int pos) : base(pos)
        {
        }
    }
    
    public class LocationNode : TravelNode
    {
        public LocationNode(Vector2Int pos) : base(pos)
        {
        }
    }
    
    [Serializable]
    public class TravelEnumerator : IEnumerator<TravelNode>
    {
        public string fromLocationId;
        public int travelCostTimePerUnitDistance;
        public float timeCostInMinutes;
        public MemberType[] travelCharacters;
        /// <summary>
        /// The path is copied into an array once, in the constructor. Index 0 is the start cell and
        /// the last index is the destination.
        /// </summary>
        [SerializeField] private Vector2Int[] path;
        private int currentIndex = 0;
        private bool hasDownGraded = false;
        public bool HasDownGraded {get => hasDownGraded;set => hasDownGraded = value;}
        public int CurrentIndex => currentIndex;

        public Vector2Int[] Path => path;
        
        public TravelEnumerator(IEnumerable<Vector2Int> path)
        {
            this.path = path.ToArray();
        }

        /// <summary>
        /// Moves forward from currentIndex. Example: with a path of three cells and currentIndex 0,
        /// it yields path[1], then path[2], then returns false and sets Current to null.
        /// GetTravelNode never returns null, so the loop always ends on its first pass.
        /// </summary>
        public bool MoveNext()
        {
            var next = currentIndex;

            do
            {
                next++;
                if (next >= path.Length)
                {
                    Current = null;
                    return false;
                }

                var pos = path[next];
                var node = GetTravelNode(pos);
                if (node != null)
                {
                    currentIndex = next;
                    Current = node;
                    return true;
                }
            } while (next < path.Length);

            Current = null;
            return false;
        }

        

        /// <summary>
        /// Only rewinds the index; Current keeps whatever node was last yielded.
        /// </summary>
        public void Reset()
        {
            currentIndex = 0;
        }

        public TravelNode Current { get; private set; }

        object System.Collections.IEnumerator.Current => Current;
        public void Dispose()
        {
        }
        
        /// <summary>
        /// Dungeons are checked first, so a dungeon on a cell whose map string starts with
        /// "Location_" still becomes a DungeonNode.
        /// </summary>
        TravelNode GetTravelNode(Vector2Int pos)
        {
            if (GameWorldBase.Instance.CheckHasDungeon(pos.x,pos.y))
            {
                return new DungeonNode(pos);
            }
            
            var cellStr = MapSystem.Instance.CurrentMap.GetCell(pos.x, pos.y);
            if (cellStr!=null&&cellStr.StartsWith("Location_"))
            {
                return new LocationNode(pos);
            }
            
            return new EmptyNode(pos);
        }
        
        /// <summary>
        /// True once currentIndex sits on the last cell of the path.
        /// </summary>
        public bool HasReachFinalNode()
        {
            return currentIndex == path.Length - 1;
        }
        
        /// <summary>
        /// Remaining cells times the per-unit cost times 60. Example: path length 5, currentIndex
        /// 1, cost 2 gives 3 × 2 × 60 = 360.
        /// </summary>
        public int GetRemainTime()
        {
            int remainDistance = path.Length - 1 - currentIndex;
            return travelCostTimePerUnitDistance * 60 * remainDistance;
        }
    }
}
