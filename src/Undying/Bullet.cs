/*
 * Fires instant hit-scan shots and sector sweeps for a detector user. Shot asks
 * Detector.RaycastDetect for at most one hit, filtering targets through IsFriendlyNpc, then plays
 * a pooled BulletTrail. The trail runs to the hit point when something is hit, or along a
 * fixed-length path on a miss. ShotSector only chooses a layer mask from the tag and hands the
 * sector to Detector.SectorDetect.
 */
using System;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using SF;
using Undying.GameCharacter.Enemy;

namespace Undying
{
    /// <summary>
    /// 子弹
    /// </summary>
    public class Bullet
    {
        private static RaycastHit[] _tempRaycaseRet = new RaycastHit[16];

        public const float DebugTime = 0.5f;

        public const string FX_TYPE_GUN = "type_gun";
        public const string FX_TYPE_SLINGSHOT = "type_slingshot";
        public const string FX_TYPE_GUN_CRITICAL = "type_gun_critical";

        /// <summary>
        /// Bitmask of the single PlayerDetect layer, built once when the class is first used;
        /// ShotSector uses it for enemy detectors.
        /// </summary>
        private static int LAYER_PLAYER_DETECT = LayerMask.GetMask(new string[] { "PlayerDetect" });
        
        /// <summary>
        /// 射线射击
        /// </summary>
        public static void Shot(DetectorUser user, string tag, Vector3 startPoint, Vector3 direct, float shotRange, string fxType)
        {
            var ray = new Ray();
            ray.origin = startPoint;
            ray.direction = direct;

            int layerMask = 177213440;

            // Enemy detectors exclude no tag; any other tag keeps player_detector objects out of
            // the ray.
            string excludeTag = tag == "enemy_detector" ? null : "player_detector";
            var playerConfig = SingletonData.PlayerConfig;

            // Unknown fx types map to null, which is passed unchanged to GetSimpleFX.
            var fxName = fxType switch
            {
                FX_TYPE_SLINGSHOT => "P_VFX_Slingshot",
                FX_TYPE_GUN => "P_VFX_BulletTrail",
                FX_TYPE_GUN_CRITICAL => "P_VFX_BulletTrail_Critical",
                _ => null
            };

            // The 1 limits the query to a single hit, and the global BulletLineDebug setting is
            // forwarded as the last argument.
            RaycastHit? raycastHit = Detector.RaycastDetect(user, tag, ray,
                shotRange, layerMask, IsFriendlyNpc, 1, excludeTag, SGlobalSingleton<Config>.Instance.BulletLineDebug);

            if (raycastHit.HasValue)
            {
                var hit = raycastHit.Value;
                // Layers 10 and 11 get no wood impact effect; any other layer gets one at the hit
                // point, facing the surface normal.
                if (hit.transform.gameObject.layer is not (10 or 11))
                {
                    FXService.CreateAttackFX(AttackEffectType.HitWood, AttackTargetType.Environment, hit.point,
                        hit.normal);
                }

                var distance = (hit.point - startPoint).magnitude;
                // Trail time scales with how far along the range the hit lies: with a standard
                // time of 0.2 s, a hit 5 units away on a 20-unit range flies for 0.2 × 5 / 20 =
                // 0.05 s.
                var flyTime = playerConfig.Bullet_Trail_Standard_Time * distance / shotRange;
                var endPoint = hit.point;
                // Only a main character whose charge has reached 1 retargets the trail; if the hit
                // object has an IEnemyController in its children, the trail ends 0.1 above that
                // enemy's head instead of at the hit point.
                if (user is AnlingMainCharacterController mainCharacterController &&
                    mainCharacterController.ChargeProgress >= 1)
                {
                    var enemy = hit.transform.gameObject.GetComponentInChildren<IEnemyController>();
                    if (enemy != null)
                    {
                        endPoint = enemy.GetTransform_Head().position + new Vector3(0f, 0.1f, 0f);
                    }
                }

                var simpleFx = GameSpawn.Instance.GetSimpleFX(fxName);
                var bulletTrail = simpleFx.GetComponent<BulletTrail>();
                bulletTrail.Play(startPoint, endPoint, flyTime, flyTime + playerConfig.Bullet_Trail_Standard_Time);
            }
            else
            {
                // On a miss the trail runs to full range but starts a configured distance along
                // direct from startPoint and a configured height above it, using the standard time
                // for both flight and keep.
                var endPoint = startPoint + direct * shotRange;
                var gunEndPoint = startPoint + direct * playerConfig.Bullet_Trail_Small_Gun_Dis +
                                  new Vector3(0, playerConfig.Bullet_Trail_Small_Gun_Height, 0);
                var simpleFx = GameSpawn.Instance.GetSimpleFX(fxName);
                var bulletTrail = simpleFx.GetComponent<BulletTrail>();
                bulletTrail.Play(gunEndPoint, endPoint, playerConfig.Bullet_Trail_Standard_Time,
                    playerConfig.Bullet_Trail_Standard_Time);
            }
        }

        /// <summary>
        /// Target filter for the raycast. It returns true only when a player fires at an object
        /// whose Enemy component is flagged as an NPC backed by an NPCController, that NPC is not
        /// the shooter's current lock-on target, and NPCService reports no friendly fire for its
        /// friendship level; it returns false in every other case.
        /// </summary>
        private static bool IsFriendlyNpc(Transform target, DetectorUser user)
        {
            if (user is IPlayer)
            {
                var enemy = target.GetComponent<Enemy>();
                if (enemy && enemy._isNPC)
                {
                    if (enemy.thisCharacter is NPCController npcC)
                    {
                        if (user is IFightable fightable && fightable.GetLockOnTarget().Entity != npcC.gameObject)
                        {
                            if (NPCService.NpcIsNoFriendlyFire(npcC.NpcSave._friendshipLv))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// 扇形检测进行命中
        /// </summary>
        public static void ShotSector(DetectorUser user, string tag, SectorInfo sectorInfo)
        {
            // Mask value 1 (bit 0) is the default; enemy detectors switch to the PlayerDetect
            // mask.
            int layer = 1;
            if (tag == "enemy_detector")
            {
                layer = LAYER_PLAYER_DETECT;
            }

            Detector.SectorDetect(user, tag, sectorInfo, layer, 1, SGlobalSingleton<Config>.Instance.BulletLineDebug);
        }
    }
}
