/*
 * Picks an enemy near Cody. TryGetEnemyAroundCody searches within the configured radius, keeping
 * live characters that are not friendly NPCs, and splits them into those that have detected Cody
 * and the rest. It returns the closest of the first group if there is one, otherwise the closest
 * of the second, and false when both are empty. The split lives in two static lists that each call
 * overwrites.
 */
using System.Collections.Generic;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public static class HelpCodyUtils
    {
        /// <summary>
        /// Reused on every call, so their contents stay valid only until the next call.
        /// </summary>
        private static List<Transform> _targetCody = new List<Transform>();
        private static List<Transform> _targetOther = new List<Transform>();

        public static bool TryGetEnemyAroundCody(GameObject codyGo, out Transform enemy)
        {
            enemy = null;
            // 范围
            float radius = SingletonData.PlayerConfig.HelpCody_CheckCodyRadius;

            // 1.检查范围内的敌人
            if (SF.AIHelper.FindAllTargetCondition(codyGo, radius, filter_enemy))
            {
                // The split runs only when the search itself returns true.
                filter_targetCody(SF.AIHelper.GetResults());

                // 检查对Cody是有仇恨的
                if (_targetCody.Count > 0)
                {
                    // Characters that have detected Cody take priority, even when another enemy is
                    // closer.
                    enemy = SF.AIHelper.GetClosest(codyGo.transform.position, _targetCody, out var dist);
                    return true;
                }
                // 检查没有仇恨的
                else if (_targetOther.Count > 0)
                {
                    enemy = SF.AIHelper.GetClosest(codyGo.transform.position, _targetOther, out var dist);
                    return true;
                }
            }

            return false;

            static bool filter_enemy(Collider c)
            {
                // Colliders without this component are rejected, as are dead characters and NPCs
                // that NPCService marks as friends.
                if (c.TryGetComponent(out LegacyZombieAndNPCCharacter zn))
                {
                    if (zn.Dead)
                    {
                        return false;
                    }
                    if (zn is NPCController nh && NPCService.CheckIsFriendNpc(nh))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }

            static void filter_targetCody(List<Transform> list)
            {
                _targetCody.Clear();
                _targetOther.Clear();

                var cody = CharacterService.GetCody();

                for (var i = 0; i < list.Count; i++)
                {
                    var t = list[i];
                    // The component is looked up in the result's children, and its own transform,
                    // not the result's, goes into the lists.
                    var c = t.GetComponentInChildren<LegacyZombieAndNPCCharacter>();

                    if (c != null)
                    {
                        // 对Cody有仇恨
                        if (c.CheckTargetIsDetected(cody.GetTransform().gameObject))
                        {
                            _targetCody.Add(c.transform);
                        }
                        else
                        {
                            _targetOther.Add(c.transform);
                        }
                    }
                }
            }
        }
    }
}
