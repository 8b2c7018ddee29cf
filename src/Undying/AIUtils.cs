/*
 * Static geometry helpers for AI agents: a view-angle test, line-of-sight raycasts against the
 * obstacle layer, and searches for free spots near a target using overlap tests on the enemy
 * layer. Many methods flatten directions onto the XZ plane before using them. Raycast and overlap
 * results go into static buffers of 32 entries shared by all callers, so each call overwrites the
 * previous call's results and hits beyond 32 are dropped. GetEmptyPosInCircle and
 * ChecBlockEmptyPos build candidate points and test each one with CheckPosEmpty.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.Constants;
using Undying.Service;

namespace Undying
{
    public class AIUtils
    {
        private static List<SearchTarget> _temp = new ();
        
        /// <summary>
        /// Shared overlap buffer. CheckBlock, CheckPosEmpty and CheckPosEmptyBox all write into it,
        /// so its contents are valid only until the next of these calls.
        /// </summary>
        private static Collider[] _tempCollider = new Collider[32];
        
        /// <summary>
        /// Shared raycast buffer. It is cleared before each use so that slots the physics query
        /// leaves untouched read as empty hits.
        /// </summary>
        private static RaycastHit[] _tempRaycast = new RaycastHit[32];

        /// <summary>
        /// Tests only the angle between the user's forward axis and the direction to the target,
        /// compared against half of viewRange in degrees; the distance to the target is not
        /// compared with range. Example: viewRange 90 accepts targets up to 45 degrees either side
        /// of forward.
        /// </summary>
        public static bool InFanRange(Vector3 targetPos, Transform userTrans, float range, float viewRange)
        {
            var facingDir = userTrans.rotation * Vector3.forward * range;
            // A target at the user's exact position normalizes to a zero vector, which gives dot 0
            // and an angle of 90 degrees.
            var direction = targetPos - userTrans.position;
            var dot = Vector3.Dot(facingDir.normalized, direction.normalized);
            var angle = 0.0f;

            // Need to check since Vector3.dot might exceed 1 becase of precision errors
            if (dot < 1f)
            {
                angle = Mathf.Acos(Vector3.Dot(facingDir.normalized, direction.normalized)) * Mathf.Rad2Deg;
            }

            if (angle <= viewRange / 2)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns true when any obstacle-layer collider not tagged SeeThroughWall lies on the ray
        /// between the source and the target.
        /// </summary>
        public static bool CheckRaycastObstacle(Transform src, Vector3 target)
        {
            var ray = new Ray();

            var dir = (target - src.position);
            var len = dir.magnitude;

            // The ray starts 0.5 units above the source, but its length is the distance measured
            // from the unraised source position.
            ray.origin = src.position + new Vector3(0, 0.5f, 0);
            ray.direction = dir / len;

            // Clearing matters because the loop below walks the whole buffer rather than only the
            // hit count; cleared slots have a null transform and are skipped.
            System.Array.Clear(_tempRaycast, 0, _tempRaycast.Length);

            var cnt = Physics.RaycastNonAlloc(ray, _tempRaycast, len, GameConstants.OBSTACKE_LAYER_MASK);
            if (cnt <= 0)
            {
                return false;
            }

            for (int i = 0; i < _tempRaycast.Length; i++)
            {
                if (_tempRaycast[i].transform != null)
                {
                    if (!_tempRaycast[i].collider.CompareTag("SeeThroughWall"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same test, except that colliders tagged InteractSeeThroughWall block sight only while
        /// the given target's user is sneaking. Colliders tagged SeeThroughWall never block.
        /// </summary>
        public static bool CheckRaycastObstacle(Transform src, Vector3 target, SearchTarget humanTarget)
        {
            var ray = new Ray();

            var dir = (target - src.position);
            var len = dir.magnitude;

            ray.origin = src.position + new Vector3(0, 0.5f, 0);
            ray.direction = dir / len;

            System.Array.Clear(_tempRaycast, 0, _tempRaycast.Length);

            var cnt = Physics.RaycastNonAlloc(ray, _tempRaycast, len, GameConstants.OBSTACKE_LAYER_MASK);
            if (cnt <= 0)
            {
                return false;
            }

            for (int i = 0; i < _tempRaycast.Length; i++)
            {
                if (_tempRaycast[i].transform != null && _tempRaycast[i].collider.CompareTag("InteractSeeThroughWall"))
                {
                    if (CharacterService.GetTargetIsSneaking(humanTarget.GetSearchTargetUser.GetTransform()))
                    {
                        return true;
                    }
                }
                if (_tempRaycast[i].transform != null && !_tempRaycast[i].collider.CompareTag("SeeThroughWall") && !_tempRaycast[i].collider.CompareTag("InteractSeeThroughWall"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Casts one horizontal ray, starting 0.2 units above the transform's position, over the XZ
        /// distance to targetPos. Returns the transform of the nearest enemy-layer collider it
        /// hits, or null.
        /// </summary>
        public static Transform FindFlock(Transform trans, Vector3 targetPos, bool rayCast = false)
        {
            _temp.Clear();

            var src = trans.position;
            var direction = targetPos - src;
            direction.y = 0;

            src.y += 0.2f;

            var magnitude = direction.magnitude;

            Ray ray = new Ray();
            ray.origin = src;
            ray.direction = direction;

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, magnitude, GameConstants.ENEMY_LAYER_MASK))
            {
                return hit.collider.transform;
            }

            return null;
        }

        public static Transform CheckBlock(Transform user, Vector3 targetPos, float dis, float radius)
        {
            _temp.Clear();
            var src = user.position;
            var direction = targetPos - src;
            direction.y = 0;
            direction = direction.normalized;
            
            // The probe sphere sits dis units along the flattened direction to the target. For
            // example, user at the origin, target at (4,0,3) and dis 2 put its centre at
            // (1.6,0,1.2).
            var hitCount = Physics.OverlapSphereNonAlloc(src + (direction * dis), radius, _tempCollider, GameConstants.ENEMY_LAYER_MASK);

            Transform hitTrans = null;
            for (int i = 0; i < hitCount; i++)
            {
                var enemyTrans = _tempCollider[i].transform;
                // The user's own collider is skipped so an agent never reports itself as the
                // blocker; the first other collider returned wins.
                if (enemyTrans == user) continue;
                
                hitTrans = enemyTrans;
                break;
            }

            return hitTrans;
        }

        public static Vector3? GetEmptyPosInCircle(
            Transform user, Vector3 target, 
            float dis, float size, 
            float maxOffsetRad = Mathf.PI * 75.0f / 180)
        {
            // The step angle places neighbouring candidates roughly size apart on the circle. For
            // example, size 1 and dis 2 give about 0.464 rad, or 26.6 degrees.
            var deltaRad = Mathf.Atan2(size, dis);
            return GetEmptyPosInCircle(user, target, dis, deltaRad, size, maxOffsetRad);
        }

        /// <summary>
        /// Searches the circle of radius dis around target. It starts at the point facing the user
        /// and fans out alternately to both sides in steps of deltaRad, returning the first point
        /// where CheckPosEmpty passes, or null.
        /// </summary>
        public static Vector3? GetEmptyPosInCircle(
            Transform user, Vector3 target, 
            float dis, float deltaRad, float size, 
            float maxOffsetRad = Mathf.PI * 75.0f / 180)
        {
            // Get rad based on directional vector between user and target
            var vec = user.position - target;
            var curRad = Mathf.Atan2(vec.z, vec.x);

            // Compute dist including radius circle radius, and the target center is (0, 0).
            var offsetCircle = 0.0f;
            var newPos = GetCirclePos(target, dis, curRad);
            if (CheckPosEmpty(user, newPos, size))
            {
                return newPos;
            }

            int iterCount = 100;
            // The bound is checked before stepping, so the last offset tried may pass
            // maxOffsetRad. With a step of 0.464 and the 75 degree default (1.309 rad), offsets
            // 0.464, 0.927 and 1.391 are tried.
            while (offsetCircle < maxOffsetRad)
            {
                offsetCircle += deltaRad;

                newPos = GetCirclePos(target, dis, curRad + offsetCircle);
                if (CheckPosEmpty(user, newPos, size))
                {
                    return newPos;
                }

                newPos = GetCirclePos(target, dis, curRad - offsetCircle);
                if (CheckPosEmpty(user, newPos, size))
                {
                    return newPos;
                }

                // Caps the loop at 100 rounds, which matters when deltaRad is zero or tiny and the
                // offset would never reach the bound.
                if (--iterCount <= 0)
                {
                    SLog.Error("AIUtils", "Count too much! check");
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Point on a horizontal circle around target. rad 0 lies along +X and rad pi/2 along +Z,
        /// and y stays at the target's height.
        /// </summary>
        public static Vector3 GetCirclePos(Vector3 target, float dis, float rad)
        {
            var newPos = target;
            newPos.x += dis * Mathf.Cos(rad);
            newPos.z += dis * Mathf.Sin(rad);

            return newPos;
        }

        /// <summary>
        /// layer is a layer mask, and any negative value selects the enemy mask. A spot is empty
        /// when no collider overlaps, or when exactly one does and it belongs to target or target's
        /// parent. Two or more overlaps always count as occupied.
        /// </summary>
        public static bool CheckPosEmpty(Transform target, Vector3 pos, float radius, int layer = -1)
        {
            if (layer < 0)
            {
                layer = GameConstants.ENEMY_LAYER_MASK;
            }

            var cnt = Physics.OverlapSphereNonAlloc(pos, radius, _tempCollider, layer);

            if (cnt <= 0)
            {
                return true;
            }

            if (cnt == 1)
            {
                var npcTrans = _tempCollider[0].transform;
                // Note: Temporary solution. For current AI, the human is in the 
                // root position of the zombie.
                if (npcTrans == target || npcTrans == target.parent)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests an axis-aligned cube of side 2*halfSize resting on pos, so its bottom face is at
        /// pos.y. Trigger colliders are ignored, and any other collider not on target itself makes
        /// the spot occupied; a parent transform is not accepted here.
        /// </summary>
        public static bool CheckPosEmptyBox(Transform target, Vector3 pos, float halfSize, int layer = -1)
        {
            if (layer < 0)
            {
                layer = GameConstants.ENEMY_LAYER_MASK;
            }

            var cnt = Physics.OverlapBoxNonAlloc(pos + new Vector3(0, halfSize, 0), new Vector3(halfSize, halfSize, halfSize), _tempCollider, Quaternion.identity, layer);

            if (cnt <= 0)
            {
                return true;
            }

            for (var i = 0; i < cnt; i++)
            {
                if (_tempCollider[i].isTrigger)
                {
                    continue;
                }

                // Note: Temporary solution. For current AI, the human is in the 
                // root position of the zombie.
                var npcTrans = _tempCollider[i].transform;
                if (npcTrans != target)
                {
                    return false;
                }
            }

            return true;
        }

        static public Vector3? CheckBlockRangeSide(Transform user, Vector3 target, float dis, float deltaDeg, int iterCount)
        {
            var vec = target - user.position;
            vec.y = 0;
            vec = vec.normalized;

            var left = Quaternion.AngleAxis(deltaDeg, new Vector3(0, 1, 0));
            var right = Quaternion.AngleAxis(-deltaDeg, new Vector3(0, 1, 0));

            var newVecLeft = vec;
            var newVecRight = vec;

            Vector3? res = null;
            
            for (int i = 0; i < iterCount; i++)
            {
                newVecLeft = left * newVecLeft;
                newVecRight = right * newVecRight;
            }

            return res;
        }

        /// <summary>
        /// Casts a flat ray, 0.2 units up, over the XZ distance to target and returns the position
        /// of the first buffered hit that is neither src nor tagged npc. RaycastNonAlloc does not
        /// sort hits by distance, so this need not be the nearest one.
        /// </summary>
        public static Vector3? CheckRaycastEnemy(Transform src, Vector3 target)
        {
            var ray = new Ray();

            var dir = (target - src.position);
            dir.y = 0;
            var len = dir.magnitude;

            ray.origin = src.position + new Vector3(0, 0.2f, 0);
            ray.direction = dir / len;

            System.Array.Clear(_tempRaycast, 0, _tempRaycast.Length);

            var cnt = Physics.RaycastNonAlloc(ray, _tempRaycast, len, GameConstants.ENEMY_LAYER_MASK);
            if (cnt <= 0)
            {
                return null;
            }
            
            for (int i = 0; i < cnt; i++)
            {
                if (_tempRaycast[i].transform != src &&
                    _tempRaycast[i].transform.tag != "npc")
                {
                    return _tempRaycast[i].transform.position;
                }
            }

            return null;
        }

        /// <summary>
        /// Probes the point dis ahead toward target, then probes points sideways across that
        /// heading, stepping one diameter (2*radius) each round and trying one side before the
        /// other. lastPos holds the last candidate tried and is set even when false is returned.
        /// Example: radius 0.5 and iterCount 2 try offsets of 1 and 2 units on each side.
        /// </summary>
        public static bool ChecBlockEmptyPos(Transform user, Vector3 target, float dis, float radius, int iterCount, out Vector3 lastPos)
        {
            var vec = target - user.position;
            vec.y = 0;
            vec = vec.normalized;

            var middle = user.position + (vec * dis);
            lastPos = middle;
            // Check middle pos first
            if (CheckPosEmpty(user, middle, radius))
            {
                return true;
            }
            
            // Rotating the flat heading 90 degrees about the up axis gives the sideways axis, and
            // right is its opposite.
            var left = Quaternion.AngleAxis(90, new Vector3(0, 1, 0)) * vec;
            var right = -left;

            for (int i = 1; i <= iterCount; i++)
            {
                lastPos = middle + (left * radius * 2 * i);
                // Check one side first
                if (CheckPosEmpty(user, lastPos, radius))
                {
                    return true;
                }
                
                lastPos = middle + (right * radius * 2 * i);
                // Then check the opposite side
                if (CheckPosEmpty(user, lastPos, radius))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a zero vector when both transforms share the same X and Z.
        /// </summary>
        public static Vector3 GetDirectXZNormalized(Transform user, Transform target)
        {
            var to = target.position - user.position;
            to.y = 0;
            return to.normalized;
        }

        /// <summary>
        /// Returns the point dis from the user at the XZ angle toward target plus deltaRad; with
        /// deltaRad 0 it lies straight toward target.
        /// </summary>
        public static Vector3? GetEmptyPosRaycastCircle(
            Transform user, Vector3 target, float dis, float deltaRad, 
            float maxOffsetRad = Mathf.PI * 120.0f / 180)
        {
            // Get rad based on directional vector between user and target
            var vec = target - user.position;
            var curRad = Mathf.Atan2(vec.z, vec.x);

            var newPos = GetCirclePos(user.position, dis, curRad + deltaRad);

            return newPos;
        }
    }
}
