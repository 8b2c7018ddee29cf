/*
 * Game system for lock-on and assist aiming; OnLoad hooks GetAssistAimingTarget into
 * PlayerLockOnService. The collider filters decide which targets qualify, using a viewport
 * visibility test and the aim, attack and character interfaces. The helpers pick the nearest
 * transform or measure the angle between an input direction and a target.
 */
using System.Collections.Generic;
using Undying.GameCharacter;
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/PlayerLockOnSystem")]
    public class PlayerLockOnSystem : GameSystemBase
    {
        #region Static Members

        private static PlayerLockOnSystem _instance;

        #endregion

        #region Fields

        /// <summary>
        /// Added to a collider's position before projecting it to the viewport. With the default
        /// (0,1,0), the point tested is one unit above the transform.
        /// </summary>
        [SerializeField] private Vector3 cameraRangeOffset = new Vector3(0,1,0);
        private readonly List<Transform> _list90 = new List<Transform>();
        private readonly List<Transform> _list45 = new List<Transform>();
        
        private GameObject _lockIconFX;
        private int _currentSelectIndex = 0;
        private bool _inputStickAvailable;
        private float _inputStickProtected;

        #endregion

        #region Implements of GameSystemBase

        protected override void OnLoad()
        {
            PlayerLockOnService.GetAssistAimingTargetImpl = GetAssistAimingTarget;
        }

        protected override void OnUnload()
        {
        }

        protected override void OnFixedUpdate()
        {
        }
        
        #endregion

        #region Non-Public Methods

        /// <summary>
        /// Returns the nearest transform by straight-line distance, or null for an empty list. On a
        /// tie the earlier entry stays, because only a strictly smaller distance replaces it.
        /// </summary>
        private static Transform GetClosestTarget(Vector3 userPos, List<Transform> targetList)
        {
            var closestDist = float.PositiveInfinity;
            Transform closestTarget = null;
            for (var i = 0; i < targetList.Count; i++)
            {
                var viewTarget = targetList[i];
                var dist = Vector3.Distance(userPos, viewTarget.position);
                if (!(dist < closestDist))
                    continue;
                closestDist = dist;
                closestTarget = viewTarget;
            }

            return closestTarget;
        }

        /// <summary>
        /// Accepts any collider whose GameObject has an IAimTarget that is Aimable, whether or not
        /// it is on screen.
        /// </summary>
        private bool filter_allTarget(Collider c)
        {
            IAimTarget aimTarget = c.GetComponent<IAimTarget>();

            if (aimTarget != null)
            {
                if (aimTarget.Aimable)
                {
                    return true;
                }
            }
            return false;
        }

        //角色有效视角返回
        private bool filter_noAnimal(Collider c)
        {
            // Accepts aimable, on-screen targets that also implement IAttackTarget and are not of
            // type Car.
            var characterPos = c.transform.position + cameraRangeOffset;
            var viewPoint = UIService.CameraCache.WorldToViewportPoint(characterPos);

            // For points behind the camera (z < 0), x and y are negated, so e.g. (0.3, 0.4)
            // becomes (-0.3, -0.4) and fails the bounds test below.
            if (viewPoint.z < 0)
            {
                viewPoint.x = -viewPoint.x;
                viewPoint.y = -viewPoint.y;
            }

            // Strict bounds, so a point exactly on the viewport edge counts as outside.
            if (viewPoint.x <= 0 || viewPoint.x >= 1 || viewPoint.y <= 0 || viewPoint.y >= 1)
            {
                return false;
            }
            
            IAimTarget aimTarget = c.GetComponent<IAimTarget>();

            if (aimTarget != null)
            {
                if (aimTarget.Aimable && aimTarget.Aimable)
                {
                    IAttackTarget attackTarget = aimTarget as IAttackTarget;
                    if (attackTarget != null)
                    {
                        if (attackTarget.AttackTargetType == AttackTargetType.Car)
                        {
                            return false;
                        }
                        return true;
                    }                    
                }
            }
            return false;
        }
        /// <summary>
        /// Runs the same viewport test, then requires an Aimable IAimTarget and an ICharacter of
        /// type ZombieEnemy on the collider or its children.
        /// </summary>
        private bool filter_enemyOnly(Collider c)
        {
            var characterPos = c.transform.position + cameraRangeOffset;
            var viewPoint = UIService.CameraCache.WorldToViewportPoint(characterPos);

            if (viewPoint.z < 0)
            {
                viewPoint.x = -viewPoint.x;
                viewPoint.y = -viewPoint.y;
            }

            if (viewPoint.x <= 0 || viewPoint.x >= 1 || viewPoint.y <= 0 || viewPoint.y >= 1)
            {
                return false;
            }
            
            IAimTarget aimTarget = c.GetComponent<IAimTarget>();
            if (aimTarget != null)
            {
                if (aimTarget.Aimable)
                { 
                    ICharacter abstractCharacter = c.GetComponentInChildren<ICharacter>();
                    if (abstractCharacter != null
                        && abstractCharacter.CharacterType == CharacterType.ZombieEnemy)
                    {                  
                        return true;
                    } 
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the unsigned angle in degrees between inputDir and the direction from baseTarget
        /// to newTarget; perpendicular vectors give a dot of 0 and an angle of 90. A dot of 1 or
        /// more returns 0, which keeps Acos within its domain. A zero inputDir normalizes to zero,
        /// giving a dot of 0 and an angle of 90.
        /// </summary>
        private static float GetAngleToTarget(Vector3 inputDir, Transform newTarget, Transform baseTarget)
        {
            var vectorOrigin = inputDir  ;
            var vectorToTarget = newTarget.position - baseTarget.position;
            
            var angleDot = Vector3.Dot(vectorOrigin.normalized, vectorToTarget.normalized);

            var angleInBetween = 0f;
            if (angleDot < 1f)
            {
                angleInBetween = Mathf.Acos(Vector3.Dot(vectorOrigin.normalized, vectorToTarget.normalized)) * Mathf.Rad2Deg;    
            }
            return angleInBetween;
        }

        #endregion

        private IAimTarget GetAssistAimingTarget()
        {
            var player = CharacterService.GetMainPlayer() as IPlayerControlledMainCharacter;
            // Returns null when the main player is not an IPlayerControlledMainCharacter.
            if (player == null)
            {
                return null;
            }

            var assistAimingRadius = player.AssistAimingRadius;
            return null;
        }

        /// <summary>
        /// Static form of the viewport test without the offset. It is true only when the projected
        /// point lies strictly inside 0..1 on both axes.
        /// </summary>
        public static bool CheckPositionInView(Vector3 position)
        {
            var viewPoint = UIService.CameraCache.WorldToViewportPoint(position);

            if (viewPoint.z < 0)
            {
                viewPoint.x = -viewPoint.x;
                viewPoint.y = -viewPoint.y;
            }

            return !(viewPoint.x <= 0 || viewPoint.x >= 1 || viewPoint.y <= 0 || viewPoint.y >= 1);
        }
    }
}
