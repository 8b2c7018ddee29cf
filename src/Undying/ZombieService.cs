/*
 * Answers zombie-related queries: physics overlap searches around a point on the enemy or
 * character layers, herd presence for the current level, and combat multipliers for the current
 * day and difficulty. EnsureInit must run before any overlap query, because every query fills the
 * single collider buffer it allocates, and FindAroundZombies and FindAroundAttackTarget also use
 * its layer masks. Because that 16-slot buffer is shared, each query sees at most 16 hits and
 * overwrites the previous query's results. Multipliers come from per-day config when an entry
 * exists, and otherwise fall back to optional delegates or a neutral 1.
 */
using Undying.Service;
using UnityEngine;
using Undying.UI;
using System.Collections.Generic;
using Undying.Constants;

namespace Undying
{
    /// <summary>
    /// 控制僵尸行为相关的系统
    /// </summary>
    public static class ZombieService
    {
        /// <summary>
        /// A HashSet, so registering the same generator twice counts once; nothing in this class
        /// removes entries.
        /// </summary>
        public static HashSet<GameObject> herdGens = new();

        private static bool _inited;

        private static LayerMask _enemyLayerMask;

        private static LayerMask _playerLayerMask;

        private static LayerMask _playerAndEnemyLayerMask;

        private static Collider[] _overlapResults;

        public static void EnsureInit()
        {
            // Repeated calls return early and keep the existing masks and buffer.
            if (_inited)
            {
                return;
            }

            _enemyLayerMask = LayerMask.GetMask("Enemy");
            _playerLayerMask = LayerMask.GetMask("Character");
            _playerAndEnemyLayerMask = LayerMask.GetMask("Enemy", "Character");
            // The NonAlloc queries write at most 16 colliders into this buffer. For example, 20
            // enemies inside the radius still give a count of 16, and the other 4 are not seen.
            _overlapResults = new Collider[16];
            _inited = true;
        }

        /// <summary>
        /// 寻找指定位置附近的僵尸
        /// </summary>
        public static void FindAroundZombies(Vector3 center, float radius, List<IAttackTarget> list)
        {
            // Only the first hitColliders entries are valid; later slots may still hold colliders
            // from an earlier query.
            var hitColliders = Physics.OverlapSphereNonAlloc(center, radius, _overlapResults, _enemyLayerMask);

            // The caller's list is cleared even when nothing is hit, so one list can be reused
            // across calls without allocating.
            list.Clear();
            for (int i = 0; i < hitColliders; i++)
            {
                // Targets whose IsExist is false are skipped. FindAroundAttackTarget does not
                // apply this filter.
                if (_overlapResults[i].TryGetComponent(out IAttackTarget attackTarget) && attackTarget.IsExist())
                {
                    list.Add(attackTarget);
                }
            }
        }

        /// <summary>
        /// 寻找指定位置附近的可攻击物体
        /// </summary>
        public static IAttackTarget[] FindAroundAttackTarget(Vector3 center, float radius)
        {
            // This also matches the Character layer, and it allocates a new list and array on
            // every call.
            var hitColliders = Physics.OverlapSphereNonAlloc(center, radius, _overlapResults, _playerAndEnemyLayerMask);

            List<IAttackTarget> list = new List<IAttackTarget>();
            for (int i = 0; i < hitColliders; i++)
            {
                if (_overlapResults[i].TryGetComponent(out IAttackTarget attackTarget))
                {
                    list.Add(attackTarget);
                }
            }

            return list.ToArray();
        }
        

        public static bool CheckLocationHasHerd(string levelId)
        {
            // An unassigned delegate means no level has a herd.
            return CheckLocationHasHerdImpl != null && CheckLocationHasHerdImpl(levelId);
        }
        
        public static void RegistHerdGenerator(GameObject herdGenerator)
        {
            herdGens.Add(herdGenerator);
        }
        
        public static bool CheckCurrentLevelHaveHerd()
        {
            // The level id is mapped to a location id before the lookup. The result is true only
            // when that location has a herd and at least one generator is registered.
            var isCurrentLevelHaveHerd = CheckLocationHasHerd(GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId()));
            return isCurrentLevelHaveHerd && herdGens.Count > 0;
        }

        public static void TryRegistMegaPhoneTower(GameObject tower, bool regist)
        {
            if (TryRegistMegaPhoneTowerImpl != null)
            {
                TryRegistMegaPhoneTowerImpl(tower, regist);
            }
        }

        public static float GetEnemyDayChangeHp()
        {
            if (GetEnemyDayHpImpl != null)
            {
                return GetEnemyDayHpImpl();
            }

            // 1 is the neutral multiplier when no daily HP hook is assigned.
            return 1f;
        }

        /// <summary>
        /// 检查是否有僵尸
        /// </summary>
        private static bool CheckResultsContainZombie(int count, Collider[] results)
        {
            for (var i = 0; i < count; i++)
            {
                // Colliders without an IZombie component, and dead zombies, are ignored; the first
                // live zombie ends the scan.
                if (results[i].TryGetComponent(out IZombie zombie) && !zombie.Dead)
                {
                    return true;
                }
            }

            return false;
        }
        
        public static bool CheckSphereAreaHasZombie(Vector3 pos, float radius)
        {
            // This uses the GameConstants mask rather than the one built in EnsureInit, but it
            // still writes into the shared buffer.
            var enemyMask = GameConstants.ENEMY_LAYER_MASK;
            var count = Physics.OverlapSphereNonAlloc(pos, radius, _overlapResults, enemyMask);
            return CheckResultsContainZombie(count, _overlapResults);
        }
        
        /// <summary>
        /// 检查指定圆形范围是否存在僵尸
        /// </summary>
        public static bool CheckSphereAreaHasZombie(SphereCollider collider)
        {
            // The transform's world position is the sphere centre and collider.radius is passed
            // through as the query radius.
            return CheckSphereAreaHasZombie(collider.transform.position, collider.radius);
        }

        public static bool CheckBoxAreaHasZombie(Vector3 pos, Vector3 size, Quaternion rotation)
        {
            var enemyMask = GameConstants.ENEMY_LAYER_MASK;
            var count = Physics.OverlapBoxNonAlloc(pos, size, _overlapResults, rotation, enemyMask);
            return CheckResultsContainZombie(count, _overlapResults);
        }
        
                
        public static bool CheckBoxAreaHasZombie(BoxCollider collider)
        {
            var colliderTransform = collider.transform;
            // OverlapBox takes half extents, so size is halved. For example, a box of size 4×2×6
            // becomes half extents 2×1×3.
            return CheckBoxAreaHasZombie(colliderTransform.position, collider.size / 2, colliderTransform.rotation);
        }
        
        /// <summary>
        /// 检查当前关卡是否有指定类型僵尸
        /// </summary>
        public static bool CheckHasEnemyInCurrentLevel(EnemyType enemyType)
        {
            // FindObjectsOfType scans the loaded scene on every call, so the cost grows with
            // object count; the loop returns at the first live controller of the requested type.
            var enemyControllers = Object.FindObjectsOfType<EnemyController>();
            foreach (var controller in enemyControllers)
            {
                if (controller.GetEnemyType == enemyType && !controller.Dead)
                {
                    return true;
                }
            }

            return false;
        }
        
        public static bool CheckBackyardHasZombie()
        {
            // No null check here, so CheckBackyardHasZombieImpl must be assigned before this is
            // called.
            return CheckBackyardHasZombieImpl();
        }

        public static void AddStoryZombieHerd(string locationId, int days)
        {
            AddStoryZombieHerdImpl(locationId, days);
        }
        
        public static float GetHpMultiplier()
        {
            // Per-day config scaled by the current difficulty wins. Otherwise GetEnemyDayChangeHp
            // gives the hook's value or 1.
            if (TryGetZombieCombatDataFromConfig(TimeService.GetCurrentDay(), out var zombieCombatData))
            {
                return zombieCombatData.GetHpMultiplier(DifficultyService.GetCurrentDifficulty());
            }

            return GetEnemyDayChangeHp();
        }

        public static float GetDamageMultiplier()
        {
            // Fallback order is day config, then the damage hook, then 1.
            if (TryGetZombieCombatDataFromConfig(TimeService.GetCurrentDay(), out ZombieCombatData zombieCombatData))
            {
                return zombieCombatData.GetDamageMultiplier(DifficultyService.GetCurrentDifficulty());
            }

            if (GetEnemyDamageMultiplierImpl != null)
            {
                return GetEnemyDamageMultiplierImpl();
            }

            return 1f;
        }

        private static float GetToughMultiplier()
        {
            if (TryGetZombieCombatDataFromConfig(TimeService.GetCurrentDay(), out ZombieCombatData zombieCombatData))
            {
                return zombieCombatData.GetToughMultiplier(DifficultyService.GetCurrentDifficulty());
            }
            //从天级配置中获取数据失败
            return DifficultyService.GetToughValueScale();
        }

        /// <summary>
        /// 从配置中获取僵尸数据
        /// </summary>
        /// <param name="day">天数</param>
        private static bool TryGetZombieCombatDataFromConfig(int day, out ZombieCombatData zombieCombatData)
        {
            // A null result means the day has no config entry; the out value is then null and
            // false is returned.
            var dayData = SingletonData.ZombieCombatDatabase.GetData(day);
            if (dayData != null)
            {
                zombieCombatData = dayData;
                return true;
            }
            zombieCombatData = null;
            return false;
        }

        #region Impls

        /// <summary>
        /// These hooks are assigned elsewhere. AddStoryZombieHerdImpl and
        /// CheckBackyardHasZombieImpl are called without null checks, while the other four are
        /// checked before use.
        /// </summary>
        public static System.Func<string, bool> CheckLocationHasHerdImpl;
        public static System.Action<string, int> AddStoryZombieHerdImpl;
        public static System.Action<GameObject, bool> TryRegistMegaPhoneTowerImpl;
        public static System.Func<float> GetEnemyDamageMultiplierImpl;
        public static System.Func<float> GetEnemyDayHpImpl;
        public static System.Func<bool> CheckBackyardHasZombieImpl;

        #endregion
    }
}
