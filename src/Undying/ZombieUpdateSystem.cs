/*
 * Keeps every live enemy in a fixed 1000-slot array and uses a Unity CullingGroup, centred on the
 * main player, to decide which ones run. Each fixed step rebuilds one bounding sphere per zombie.
 * In the LvPlayer and HdPlayer states it runs LogicUpdate on at most maxUpdateCountPerFrame
 * in-range or AlwaysUpdate zombies, taking them round-robin. Update and LateUpdate run
 * presentation updates on every in-range zombie, but skip while dirty. AddZombie and RemoveZombie
 * set dirty until the next fixed step realigns the spheres. Every sixty ticks each zombie is
 * pointed at its nearest registered megaphone tower, and day-based damage and HP multipliers are
 * published through ZombieService delegates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.Rendering;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/ZombieUpdateSystem")]
    public class ZombieUpdateSystem : GameSystemBase
    {
        /// <summary>
        /// Set in OnLoad, so it is only valid after the system has loaded.
        /// </summary>
        public static ZombieUpdateSystem Instance;
        [SerializeField] bool drawGizmos;

        [SerializeField] float                  updateRadius             = 20f; // 刷新敌人的范围半径
        [SerializeField] int                    maxUpdateCountPerFrame   = 5; // 每帧每个时钟类型最大更新数量

        [SerializeField] DifficultySystem       difficultySystem;
        [SerializeField] EnemyConfig            enemyConfig;


        readonly HashSet<GameObject> hash_towers = new HashSet<GameObject>();
        [SerializeField] int TowerRange = 50;
        /// <summary>
        /// Live zombies occupy slots 0 to _zombieCount-1 with no gaps. Slot i always matches
        /// bounding sphere i and CullingGroup index i.
        /// </summary>
        EnemyController[]            _allZombies; // 全量管理列表
        List<EnemyController>        _activeZombies; // 每帧实际Update运行的对象
        int                          _zombieCount; // 场上的僵尸总数
        HashSet<EnemyController>     _surroundedZombies; // 中心点附近的僵尸
        CullingGroup                    _cullingGroup;
        float[]                         _boundingDistances;
        static BoundingSphere[]         _boundingSpheres; // 僵尸的包围球

        
        /// <summary>
        /// Where the next fixed step's round-robin scan starts.
        /// </summary>
        int _updateIndex; // 每次循环更新的起始位置值
        int currentIndex;
        /// <summary>
        /// Set by AddZombie and RemoveZombie and cleared in OnFixedUpdate once the spheres are
        /// rebuilt. While set, culling indices may not match the array, so Update and LateUpdate
        /// skip.
        /// </summary>
        bool dirty;
        int dayDelta;

        protected override void OnLoad()
        {
            Instance = this;
            ZombieService.EnsureInit();
            _zombieCount = 0;
            _cullingGroup          = new CullingGroup();
            _cullingGroup.targetCamera  = Camera.main;
            // A single boundary gives two distance bands: GetDistance returns 0 inside
            // updateRadius and 1 beyond it, which is what the "== 0" checks test.
            _boundingDistances     = new float[]{updateRadius }; // 设置几个距离分界
            _cullingGroup.SetBoundingDistances(_boundingDistances);
            _boundingSpheres = new BoundingSphere[1000];
            _cullingGroup.onStateChanged = OnCullingStateChanged; // 设置监听
            // Fire-and-forget: dayDelta stays 0 until a world instance exists and the calculation
            // completes.
            RefreshEnemyDayChange();
            _allZombies            = new EnemyController[1000];
            _surroundedZombies     = new HashSet<EnemyController>();
            _activeZombies         = new List<EnemyController>(maxUpdateCountPerFrame);
            // Hands this system's tower registration and multiplier functions to ZombieService, so
            // other code reaches them without referencing the system.
            ZombieService.TryRegistMegaPhoneTowerImpl = TryRegistPhoneTower;
            ZombieService.GetEnemyDamageMultiplierImpl = GetEnemyDamageMultiplier;
            ZombieService.GetEnemyDayHpImpl = GetEnemyHpMultiplier;
        }

        protected override void OnFixedUpdate()
        {
            // 确定包围球的位置
            var cody = CharacterService.GetMainPlayer();
            // When there is no main player, the reference point keeps its last position.
            if (cody != null)
            {
                _cullingGroup.SetDistanceReferencePoint(cody.GetTransform());  // 每帧调整对象为主角位置
            }
            for (int i = 0; i < _zombieCount; i++)
            {
                // Spheres are rebuilt from current positions in array order with radius 1, keeping
                // culling index i tied to _allZombies[i].
                _boundingSpheres[i] = new BoundingSphere(_allZombies[i].transform.position, 1);
            }
            _cullingGroup.SetBoundingSpheres(_boundingSpheres);  // 设置更新球
            _cullingGroup.SetBoundingSphereCount(_zombieCount);  // 设置僵尸数量
            dirty = false; // 已经进入循环状态

            var state = GameStateService.CurrentGameState;
            switch (state)
            {
                // Round-robin example: maxUpdateCountPerFrame 5, twelve zombies all in range,
                // _updateIndex 0. One step updates 0–4 and sets the index to 5. The next updates
                // 5–9 and sets it to 10. The next updates 10–11, collects fewer than 5, and resets
                // the index to 0. The scan runs from _updateIndex to the end and never wraps
                // within a step.
                case GameState.LvPlayer:
                case GameState.HdPlayer:
                    _activeZombies.Clear();  // 重设活跃僵尸
                    
                    // 刷新实际运行的僵尸列表
                    for (int i = _updateIndex; i < _zombieCount; i++)
                    {
                        if (_cullingGroup.GetDistance(i) == 0 || _allZombies[i].AlwaysUpdate)
                        {
                            if (_activeZombies.Count < maxUpdateCountPerFrame)
                            {
                                _activeZombies.Add(_allZombies[i]);
                                _updateIndex = i + 1; // 下一轮更新的起点
                            }
                        }
                    }
                    
                    // 更新活跃僵尸
                    foreach (var ac in _activeZombies)
                    {
                        ac.LogicUpdate();
                    }
                    // 重置下轮更新的起点
                    if (_updateIndex >= _zombieCount || _activeZombies.Count < maxUpdateCountPerFrame)
                    {
                        _updateIndex = 0;
                    }
                    break;
            }
        }
        
        protected override void OnUpdate()
        {
             // Every in-range or AlwaysUpdate zombie gets a presentation update each frame, unlike
             // the capped logic update.
             if (dirty)
                return;
            for (int i = 0; i < _zombieCount; i++)
            {
                if (_cullingGroup.GetDistance(i) == 0 || _allZombies[i].AlwaysUpdate)
                {
                    _allZombies[i].PresentationUpdate(Time.deltaTime);
                }
            }
        }

        protected override void OnLateUpdate()
        {
            if (_cullingGroup == null)
                return;
            if (dirty)
                return;
            for (int i = 0; i < _zombieCount; i++)
            {
                if (_cullingGroup.GetDistance(i) == 0 || _allZombies[i].AlwaysUpdate)
                {
                    _allZombies[i].PresentationLateUpdate(Time.deltaTime);
                }
            }
        }
        
        protected override void OnUpdatePerSixtyTick()
        {
            OnUpdate_Tower();
        }

        protected override void OnUnload()
        {
            // Releases the CullingGroup's native resources; a new one is created on the next
            // OnLoad.
            _cullingGroup.Dispose();
            _cullingGroup = null;
            for (int i = 0; i < _allZombies.Length; i++)
                _allZombies[i] = null;
            _zombieCount        = 0;
            hash_towers.Clear();
        }
        
        /// <summary>
        /// evt.index is a sphere index, which equals the slot in _allZombies. The set ensures
        /// OnAddToUpdateList and OnRemoveFromUpdateList each run once per crossing of updateRadius.
        /// </summary>
        void OnCullingStateChanged(CullingGroupEvent evt)
        {
            if (evt.currentDistance == 0) // 进入范围
            {
                if (!_surroundedZombies.Contains(_allZombies[evt.index]))
                {
                    _surroundedZombies.Add(_allZombies[evt.index]);
                    _allZombies[evt.index].OnAddToUpdateList();
                }
            }
            else if (evt.currentDistance != 0) // 离开范围
            {
                if (_surroundedZombies.Contains(_allZombies[evt.index])) // 包含在列表中
                {
                    _surroundedZombies.Remove(_allZombies[evt.index]);
                    _allZombies[evt.index].OnRemoveFromUpdateList();
                }
            }
        }

        /// <summary>
        /// Appends at the end of the live range with no duplicate or capacity check. The sphere
        /// appears at the next fixed step.
        /// </summary>
        public void AddZombie(EnemyController zombie)
        {
            _allZombies[_zombieCount] = zombie;
            _zombieCount++;
            dirty = true;
        }
        
        /// <summary>
        /// Swap-back removal mirrors CullingGroup.EraseSwapBack so array and culling indices stay
        /// aligned. Example: [A,B,C,D] removing B moves D into slot 1, clears slot 3 and leaves a
        /// count of 3. Removing the last entry only clears its slot.
        /// </summary>
        public void RemoveZombie(EnemyController zombie)
        {
            if (zombie != null)
            {
                var idx = Array.IndexOf(_allZombies, zombie);
                if (idx >= 0)
                {
                    var isLast = idx == _zombieCount - 1;
                    _cullingGroup.EraseSwapBack(idx);
                    // 交换位置
                    var last = _allZombies[_zombieCount - 1];
                    _allZombies[_zombieCount - 1] = null;
                    _zombieCount--;
                    if (!isLast)
                    {
                        _allZombies[idx] = last;
                    }
                    if (_surroundedZombies.Contains(zombie))
                    {
                        _surroundedZombies.Remove(zombie);
                        if (zombie != null)
                        {
                            zombie.OnRemoveFromUpdateList();
                        }
                    }
                }
            }
            // 设置dirty让刷新在后面执行
            dirty = true;
        }

        protected override void OnDrawGizmos()
        {
            if (drawGizmos)
            {
                var ready = CharacterService.GetMainPlayer();
                if (ready == null)
                {
                    return;
                }
                Gizmos.DrawWireSphere(ready.Position, updateRadius);
            }
        }

        /// <summary>
        /// Skips SigLargeSize enemies and picks the nearest registered tower within TowerRange. The
        /// "&lt;=" test means a tie goes to the later tower in iteration order. With no tower in
        /// range the result is null, which clears a previous assignment. SetMegaPhoneTower is only
        /// called when the choice changes.
        /// </summary>
        void OnUpdate_Tower()
        {
            for (int i = 0; i < _zombieCount; i++)
            {
                var ai = _allZombies[i];
                if(ai.GetEnemyType == EnemyType.SigLargeSize)
                    continue;
                var ready_world_pos = ai.Position;
                float ready_range = TowerRange;
                GameObject ready_tower = null;
                foreach (var tower in hash_towers)
                {
                    float ready_tempMagnitude = Vector3.Distance(tower.transform.position,ready_world_pos);
                    //距离小于警报塔范围
                    if (ready_tempMagnitude <= ready_range)
                    {
                        ready_range = ready_tempMagnitude;
                        ready_tower = tower;
                    }
                }
                
                //如果现在报警是这个塔的话，那就不用报了
                    if (ai.GetCurrentMegaPhoneTower == ready_tower)
                {
                    continue;
                }
                
                ai.SetMegaPhoneTower(ready_tower);
            }
        }

        /// <summary>
        /// Both branches are idempotent: registering twice or unregistering an unknown tower
        /// changes nothing.
        /// </summary>
        void TryRegistPhoneTower(GameObject tower, bool regist)
        {
            if (regist)
            {
                if (!hash_towers.Contains(tower))
                {
                    hash_towers.Add(tower);
                }
            }
            else
            {
                if (hash_towers.Contains(tower))
                {
                    hash_towers.Remove(tower);
                }
            }
        }

        /// <summary>
        /// Polls once per yield until a world exists. The day count divided by the interval is
        /// truncated to an int. Example: day 7 with interval 3 gives dayDelta 2. It runs only from
        /// OnLoad, so later day changes are not picked up here.
        /// </summary>
        async void RefreshEnemyDayChange()
        {
            while (GameWorldBase.Instance == null)
            {
                await Task.Yield();
            }
            int currentDay = TimeService.GetCurrentDay();
            float intervalDay = difficultySystem.GetEnemyUpgradeIntervalDay();
            dayDelta = (int)(currentDay / intervalDay);
        }
        
        /// <summary>
        /// Grows linearly with dayDelta and is capped. Example: dayDelta 2, damageDelta 0.1 and
        /// maxDamageMultiplier 1.5 give min(1.2, 1.5) = 1.2.
        /// </summary>
        private float GetEnemyDamageMultiplier()
        {
            return Mathf.Min(1 + dayDelta * enemyConfig.damageDelta, enemyConfig.maxDamageMultiplier);
        }
        
        /// <summary>
        /// The same formula applied to HP. Example: dayDelta 3, hpDelta 0.2 and maxHpMultiplier 1.5
        /// give min(1.6, 1.5) = 1.5.
        /// </summary>
        private float GetEnemyHpMultiplier()
        {
            return Mathf.Min(1 + dayDelta * enemyConfig.hpDelta, enemyConfig.maxHpMultiplier);
        }
    }
}
